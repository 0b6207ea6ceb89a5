/*
 * Plays a five-scene story by chaining storyboards: as each one completes, its grid is hidden, the
 * next grid is shown and the next storyboard starts. The last one swaps skip for replay, plus OK
 * in continue-to-play mode. A query parameter picks that mode, which makes Skip and OK open a new
 * game instead of going back. Image caches are reattached on each arrival and released on each
 * departure, and PrepareStory resets buttons, storyboards and grids before every playback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Media;
using GartatiaTools;
using LightsUp.GameComponents;

namespace LightsUp {
    public partial class StoryPage : PhoneApplicationPage {
        /// <summary>
        /// Only this exact value turns continue-to-play on; the comparison is case-sensitive, so
        /// "yes" leaves it off.
        /// </summary>
        public const string Yes = "YES";
        public const string Param_ContinueToPlay = "ContinueToPlay";

        private App App
        {
            get { return Application.Current as App; }
        }

        /// <summary>
        /// Set again on every OnNavigatedTo; when true, Skip and OK both start a new game instead
        /// of going back.
        /// </summary>
        private bool ContinueToPlay;
        /// <summary>
        /// Set by Skip and OK before going to the game page; OnNavigatedFrom acts on it once and
        /// resets it.
        /// </summary>
        private bool PleaseRemoveBackEntry = false;

        public StoryPage() {
            InitializeComponent();

            // Storyboards 1 to 4 each hand off on completion: hide the finished scene's grid,
            // reveal the next grid and start its storyboard.
            Storyboard1.Completed += (object sender, EventArgs e) => {
                grid1.Opacity = 0;
                grid2.Opacity = 1;
                Storyboard2.Begin();
            };

            Storyboard2.Completed += (object sender, EventArgs e) =>
            {
                grid2.Opacity = 0;
                grid3.Opacity = 1;
                Storyboard3.Begin();
            };

            Storyboard3.Completed += (object sender, EventArgs e) =>
            {
                grid3.Opacity = 0;
                grid4.Opacity = 1;
                Storyboard4.Begin();
            };

            Storyboard4.Completed += (object sender, EventArgs e) =>
            {
                grid4.Opacity = 0;
                grid5.Opacity = 1;
                Storyboard5.Begin();
            };

            Storyboard5.Completed += Storyboard5_Completed;

            Loaded += StoryPage_Loaded;

            // Puts buttons, storyboards and grids into their starting state before the first
            // Loaded.
            PrepareStory();
        }

        /// <summary>
        /// Runs on every Loaded, so playback starts again from the first scene each time.
        /// </summary>
        private void StoryPage_Loaded(object sender, RoutedEventArgs e) {
            PlayStory();
        }

        #region Navigation

        protected override void OnNavigatedTo(NavigationEventArgs e) {
            string continueStr = string.Empty;

            // Without the parameter, continueStr stays empty, so ContinueToPlay is false and Skip
            // goes back.
            if (NavigationContext.QueryString.ContainsKey(Param_ContinueToPlay))
            {
                continueStr = NavigationContext.QueryString[Param_ContinueToPlay];
            }

            if(continueStr == Yes)
                ContinueToPlay = true;
            else
                ContinueToPlay = false;

            // Pairs with ReleaseImageCache in OnNavigatedFrom.
            ReattachImages();

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e) {
            // Records this page's URI as given, query string included.
            App.NavigationLastPage = NavigationService.Source.OriginalString;

            base.OnNavigatingFrom(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e) {
            // Removes the most recent back-stack entry, then clears the flag so later departures
            // remove nothing more.
            if (PleaseRemoveBackEntry) {
                NavigationService.RemoveBackEntry();
                PleaseRemoveBackEntry = false;
            }

            GestureHelper.DumpGestures();

            // Music stops only when the destination's type name matches the game page, compared
            // case-insensitively, and App.MusicIsMine is set.
            if (e.Content != null 
                && e.Content.GetType().ToString().ToLower() == "LightsUp.GamePage".ToLower() 
                && App.MusicIsMine) {
                StopMusic();
            }

            // Happens on every departure, back navigation included.
            ReleaseImageCache();
            
            base.OnNavigatedFrom(e);
        }

        #endregion

        void PlayStory() {
            // Resetting first stops any running storyboard and hides every grid, so a replay
            // starts from scene one with OK hidden again.
            PrepareStory();

            Storyboard1.Begin();
        }

        void PrepareStory() {
            replayButton.Visibility = Visibility.Collapsed;
            okButton.Visibility = Visibility.Collapsed;
            skipButton.Visibility = Visibility.Visible;

            Storyboard1.Stop();
            Storyboard2.Stop();
            Storyboard3.Stop();
            Storyboard4.Stop();
            Storyboard5.Stop();
            
            grid1.Opacity = 0;
            grid2.Opacity = 0;
            grid3.Opacity = 0;
            grid4.Opacity = 0;
            grid5.Opacity = 0;
        }

        void Storyboard5_Completed(object sender, EventArgs e) {
            skipButton.Visibility = Visibility.Collapsed;
            replayButton.Visibility = Visibility.Visible;

            // Without continue-to-play, replay is the only button left after scene 5.
            if(ContinueToPlay)
                okButton.Visibility = Visibility.Visible;
        }

        void StopMusic()
        {
            MediaPlayer.Stop();
            // After this, the check in OnNavigatedFrom fails until the flag is set again.
            App.MusicIsMine = false;
        }

        private void Skip_Click(object sender, RoutedEventArgs e) {
            // In continue-to-play mode this matches OK, building
            // "/Pages/GamePage.xaml?GameActivationType=New"; otherwise it returns to the previous
            // page.
            if (ContinueToPlay)
            {
                PleaseRemoveBackEntry = true;
                string uriString = string.Format("/Pages/GamePage.xaml?GameActivationType={0}",
                                                    GameActivationType.New.ToString());
                NavigationService.Navigate(new Uri(uriString, UriKind.Relative));                
            }
            else
            {
                NavigationService.GoBack();
            }
        }

        private void Replay_Click(object sender, RoutedEventArgs e) {
            // PlayStory runs PrepareStory, which already hides replay and OK and shows skip.
            PlayStory();
            replayButton.Visibility = Visibility.Collapsed;
        }

        private void OK_Click(object sender, RoutedEventArgs e) {
            // Makes OnNavigatedFrom drop one back-stack entry once the game page is reached.
            PleaseRemoveBackEntry = true;
            string uriString = string.Format("/Pages/GamePage.xaml?GameActivationType={0}",
                                                GameActivationType.New.ToString());
            NavigationService.Navigate(new Uri(uriString, UriKind.Relative));
        }

        #region Internal Methods
        private void ReleaseImageCache() {
            story1_background.ReleaseCache();
            story1_moon.ReleaseCache();
            story1_island.ReleaseCache();
            story2_moon.ReleaseCache();
            story2_zoo.ReleaseCache();
            story2_sign.ReleaseCache();
            story3_background.ReleaseCache();
            story3_moon.ReleaseCache();
            story3_tree2.ReleaseCache();
            story3_house.ReleaseCache();
            story3_tree1.ReleaseCache();
            story3_grass.ReleaseCache();
            story4.ReleaseCache();
            story5.ReleaseCache();

            skipButton.ReleaseCache();
            replayButton.ReleaseCache();
            okButton.ReleaseCache();
        }

        private void ReattachImages() {
            story1_background.ReattachSource();
            story1_moon.ReattachSource();
            story1_island.ReattachSource();
            story2_moon.ReattachSource();
            story2_zoo.ReattachSource();
            story2_sign.ReattachSource();
            story3_background.ReattachSource();
            story3_moon.ReattachSource();
            story3_tree2.ReattachSource();
            story3_house.ReattachSource();
            story3_tree1.ReattachSource();
            story3_grass.ReattachSource();
            story4.ReattachSource();
            story5.ReattachSource();

            skipButton.ReattachSource();
            replayButton.ReattachSource();
            okButton.ReattachSource();
        }
        #endregion Internal Methods
    }
}
