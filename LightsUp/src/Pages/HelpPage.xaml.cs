/*
 * Each button navigates to its page by a relative address, and every departure from this page
 * stores the page's own address in App.NavigationLastPage.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace LightsUp
{
    /// <summary>
    /// The help menu: leads to the tutorial and to the monsters' introduction.
    /// </summary>
    public partial class HelpPage : PhoneApplicationPage
    {
        App App { get { return Application.Current as App; } }

        public HelpPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Stored on every way out, the buttons and the Back key alike, before the base handler
            // runs.
            App.NavigationLastPage = NavigationService.Source.OriginalString;
            base.OnNavigatingFrom(e);
        }

        private void Tutorial_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/TutorialPage.xaml", UriKind.Relative));
        }

        private void MonsterIntro_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/MonsterIntroPage.xaml", UriKind.Relative));
        }
    }
}
