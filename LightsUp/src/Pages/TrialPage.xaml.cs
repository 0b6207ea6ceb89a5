/*
 * Offers a purchase or a way out. The quit button stays disabled while a timer counts down, and
 * its label shows the remaining number. Buy opens the marketplace, and when the page is navigated
 * to again after that, it goes straight back.
 */
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using GartatiaTools;

namespace LightsUp
{
    public partial class TrialPage : PhoneApplicationPage
    {
        #region Constructor
        public TrialPage()
        {
            InitializeComponent();
            this.quitButton.IsEnabled = false;
        }
        #endregion

        #region Overrides

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            ReattachImages();

            base.OnNavigatedTo(e);
            ShowMenu();
            StartCountDown();

            // ComingBackFromMarketplace is set only in Buy_Click, so this back navigation happens
            // on the return from the marketplace; the menu and countdown are still started first.
            if (ComingBackFromMarketplace)
                this.NavigationService.GoBack();
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            HideMenu();
            this.App.NavigationLastPage = this.NavigationService.Source.OriginalString;
            base.OnNavigatingFrom(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            ReleaseImageCache();
            base.OnNavigatedFrom(e);
        }

        #endregion
        #region Event Handlers

        private void Buy_Click(object sender, RoutedEventArgs e)
        {
            Guide.ShowMarketplace(PlayerIndex.One);
            ComingBackFromMarketplace = true;
        }

        private void Quit_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }
        #endregion
        #region Methods

        private void StartCountDown()
        {
            // The timer and its handler are set up once and reused on later visits.
            if (_Timer == null)
            {
                _Timer = new GameTimer();
                _Timer.Update += _Timer_Update;
            }

            this.WaitingTime = TimeSpan.FromSeconds(CountDownNumber);

            _Timer.Start();
        }

        /// <summary>
        /// TimeSpan.Seconds is the truncated whole-second part. With CountDownNumber at 6 and
        /// WaitingTime at 6 s, the first tick (about 5.98 s) gives 5 &lt; 6 and the label becomes
        /// 5. Each later drop below a whole second lowers it again, at most once per tick, until it
        /// reaches 0 roughly five seconds after the start.
        /// </summary>
        void _Timer_Update(object sender, GameTimerEventArgs e)
        {
            WaitingTime -= e.ElapsedTime;

            if (WaitingTime.Seconds < CountDownNumber)
            {
                Countdown();
            }
        }

        private void StopCountDown()
        {
            // _Timer is non-null here because this is reached only from Countdown, which runs from
            // the timer's own tick.
            _Timer.Stop();
        }

        private void Countdown()
        {
            // At 0 the label loses its counter, the button is enabled and the timer stops;
            // otherwise the label shows NoThanks followed by the number in parentheses.
            CountDownNumber--;

            if (CountDownNumber == 0)
            {
                quitButton.Content = NoThanks;
                quitButton.IsEnabled = true;
                StopCountDown();
            }
            else
                quitButton.Content = NoThanks + "(" + CountDownNumber.ToString() + ")";
        }

        private void ShowMenu()
        {
            this.SunshineStoryboard.Begin();
            VisualStateManager.GoToState(this, "Shown", true);
        }

        private void HideMenu()
        {
            VisualStateManager.GoToState(this, "Hidden", true);
        }

        private void ReleaseImageCache()
        {
            pageBackground.ReleaseCache();
            sunshine.ReleaseCache();
            trialPanel.ReleaseCache();

            buyButton.ReleaseCache();
            quitButton.ReleaseCache();
        }
        private void ReattachImages()
        {
            pageBackground.ReattachSource();
            sunshine.ReattachSource();
            trialPanel.ReattachSource();

            buyButton.ReattachSource();
            quitButton.ReattachSource();
        }

        #endregion

        bool ComingBackFromMarketplace;
        TimeSpan WaitingTime = TimeSpan.FromSeconds(5);
        int CountDownNumber = 6;
        string NoThanks = "嗯，下次吧 ";
        private GameTimer _Timer;
        private App App { get { return Application.Current as App; } }
    }
}
