/*
 * Drives the game's main menu: it starts the title animations, shows or hides the menu through the
 * "Shown" and "Hidden" visual states, and routes each menu button to another page by relative URI
 * or to a popup. Music volume, license state and leaderboard calls come from the shared App
 * object. The page starts music only when it is first shown or when the recorded last page matches
 * the game page and nothing else is already playing, and it stops music when leaving for the game
 * page only if it started that music. Image sources are released in OnNavigatedFrom and reattached
 * in OnNavigatedTo, so the two lists must name the same elements. Classic play reads the saved
 * game from isolated storage and then starts the story, a new game, or a continue-or-new popup
 * whose result is handled in two stages, Popup_Closing and then Popup_Closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

using C = GartatiaTools;
using G1 = LightsUp.GameComponents;
using GL = LightsUp.GameLogics;
using XNAA = Microsoft.Xna.Framework.Audio;
using XNAC = Microsoft.Xna.Framework;
using XNAG = Microsoft.Xna.Framework.Graphics;
using XNAI = Microsoft.Xna.Framework.Input;
using XNAM = Microsoft.Xna.Framework.Media;
using X = OpenXLive;
using XLiveForms = OpenXLive.Silverlight;
using XFeatures = OpenXLive.Features;


namespace LightsUp
{
    public partial class MainPage : PhoneApplicationPage
    {
        #region Object Property

        /// <summary>
        /// Casts the current application to App on each access, giving the page the shared volume,
        /// license, navigation and leaderboard state.
        /// </summary>
        private App App { get { return Application.Current as App; } }
		
        private string MonsterBarkSoundPath = "Audio/MonsterBark4.wav";
        XNAA.SoundEffectInstance SEI_MonsterBark;

        private readonly string _MusicPath = "Audio/MonsterCrisisPre.mp3";

        /// <summary>
        /// Created once per page and reused by every classic-play popup; its DialogResult is reset
        /// before each show and read by both popup handlers.
        /// </summary>
        ContinueOrNew _ContinueOrNew = new ContinueOrNew();

        /// <summary>
        /// Shown by GameCenter_Click when there is no valid session.
        /// </summary>
        JasonMessageBox _GartatiaMessageBox = new JasonMessageBox("哎呀，連接不太順利耶！稍候片刻再试试看吧。");

        #endregion
        #region Lifecycle Event Handler

        public MainPage()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(MainPage_Loaded);

            // Runs in the constructor, so the buy button reflects the trial state App holds when
            // the page is built; a later UpdateLicense call does not change it here.
            SetBuyButtonVisibility();

            if (SEI_MonsterBark == null)
            {
                // The stream is disposed right after FromStream because the sound data has already
                // been read into the SoundEffect; only the instance is kept for the taps.
                var stream = XNAC.TitleContainer.OpenStream(MonsterBarkSoundPath);
                var effect = XNAA.SoundEffect.FromStream(stream);
                stream.Dispose();

                SEI_MonsterBark = effect.CreateInstance();
            }
        }

        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            MonsterStoryboard.Begin();
            SunshineStoryboard.Begin();
            PageTitleStoryboard.Begin();
            ShowMenu();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            loadingTitle.Visibility = System.Windows.Visibility.Collapsed;
            
            // Music is reconsidered only when no page has been recorded yet (empty string) or when
            // the recorded last page matches "LightsUp.GamePage" ignoring case; every other return
            // leaves playback alone.
            if (App.NavigationLastPage == string.Empty || App.NavigationLastPage.ToLower() == "LightsUp.GamePage".ToLower())
            {
                // If music is already playing, the page leaves it running and marks it as not its
                // own, so OnNavigatedFrom will not stop it.
                if ((XNAM.MediaPlayer.State == XNAM.MediaState.Playing) == true)
                {
                    App.MusicIsMine = false;
                }
                else
                {
                    App.MusicIsMine = true;
                    StartMusic();
                }
            }

            // Restores the image sources that ReleaseImageCache dropped when the page was last
            // left.
            ReattachImages();

            // Always execute this call to the base class implementation last.
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Records this page's source string so the next OnNavigatedTo can see where navigation
            // came from.
            App.NavigationLastPage = NavigationService.Source.OriginalString;

            // Always execute this call to the base class implementation last.
            base.OnNavigatingFrom(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            GestureHelper.DumpGestures();

            // Compares the full type name of the page being opened, ignoring case; music keeps
            // playing for every other destination.
            if (e.Content != null && e.Content.GetType().ToString().ToLower() == "LightsUp.GamePage".ToLower())
            {
                if (App.MusicIsMine == true)
                {
                    StopMusic();
                }
            }

            // Frees image memory while the page is off screen; ReattachImages undoes this on
            // return.
            ReleaseImageCache();

            // Always execute this call to the base class implementation last.
            base.OnNavigatedFrom(e);
        }

        #endregion

        #region Music Function

        private void StartMusic()
        {
            // Update the XNA framework internals.
            XNAC.FrameworkDispatcher.Update();

            // Load the song, using a relative URI.
            XNAM.Song _song = XNAM.Song.FromUri("mainpage music", new Uri(_MusicPath, UriKind.Relative));

            // Play the song.
            XNAM.MediaPlayer.Volume = App.MusicVolume;
            // Repeats the song until StopMusic; the volume is read from App only at this point.
            XNAM.MediaPlayer.IsRepeating = true;
            XNAM.MediaPlayer.Play(_song);
        }

        private void StopMusic()
        {
            XNAM.MediaPlayer.Stop();
            // Clearing MusicIsMine means only a later StartMusic from OnNavigatedTo claims
            // playback again.
            App.MusicIsMine = false;
        }

        #endregion

        #region Menu items' Event Handler

        private void ClassicPlay(object sender, System.Windows.RoutedEventArgs e)
        {
			// GameData holds whatever was saved under "ClassicGameData"; Popup_Closed reads it
			// again after the popup closes.
			GameData = C.IsolatedStorageHelper.GetSetting("ClassicGameData");
			// The branches run in order: the story when the tutorial has not been shown, a new
			// game when there is no saved game or the saved level hit the trial boundary, and
			// otherwise the continue-or-new popup.
			if (App.ClassicGameTutorialShown == false)
			{
				ShowStory();
			}
			else if (GameData == null)
			{
				ClassicNew();
			}
			else if (((GL.GameLevel)GameData).TrialBoundaryHit == true)
			{
				ClassicNew();
			}
			else
			{
				HideMenu(false);
				// The container is built on first use only, so the closing and closed handlers are
				// attached exactly once however often the popup is shown.
				if (_ClassicPopupContainer == null)
				{
					_ClassicPopupContainer = new C.PopupContainer(this);
					_ClassicPopupContainer.OnClosing += Popup_Closing;
					_ClassicPopupContainer.OnClosed += Popup_Closed;
				}
				_ContinueOrNew.ResetDialogResult();
    			_ClassicPopupContainer.Show(_ContinueOrNew);
			}
        }

        private void Popup_Closing(object sender, EventArgs e)
        {
            // Closing fires before Closed: for New or Continue it shows the loading title at once,
            // while Hide brings the menu back because the player chose neither.
            switch (_ContinueOrNew.DialogResult)
            {
                case ContinueOrNewResult.New:
					loadingTitle.Visibility = System.Windows.Visibility.Visible;
                    break;
                case ContinueOrNewResult.Continue:
					loadingTitle.Visibility = System.Windows.Visibility.Visible;
                    break;
                case ContinueOrNewResult.Hide:
                    ShowMenu();
                    break;
                default:
                    break;
            }
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            switch (_ContinueOrNew.DialogResult)
            {
                case ContinueOrNewResult.New:
                    // Before the saved game is replaced, its score goes to App.SubmitLeaderboard,
                    // which also updates the local high score and ignores a score of zero.
                    GL.GameLevel _GameLevel = GameData as GL.GameLevel;
                    if (_GameLevel != null)
                        App.SubmitLeaderboard(_GameLevel.Score);
                    ClassicNew();
                    break;
                case ContinueOrNewResult.Continue:
                    ClassicContinue();
                    break;
                case ContinueOrNewResult.Hide:
                    break;
                default:
                    break;
            }
        }

        private void ClassicContinue()
        {
            // The activation type travels as the enum name in the query string, for example
            // "GameActivationType=Continue".
            string targetUri = string.Format("/Pages/GamePage.xaml?GameActivationType={0}", G1.GameActivationType.Continue.ToString());
            NavigationService.Navigate(new Uri(targetUri, UriKind.Relative));
        }

        private void ClassicNew()
        {
            // Hides the menu without transitions since the page is left at once.
            HideMenu(true);
			loadingTitle.Visibility = System.Windows.Visibility.Visible;
            string targetUri = string.Format("/Pages/GamePage.xaml?GameActivationType={0}", G1.GameActivationType.New.ToString());
            NavigationService.Navigate(new Uri(targetUri, UriKind.Relative));
        }

        private void ShowStory()
        {
            HideMenu(true);
			loadingTitle.Visibility = System.Windows.Visibility.Visible;
            // Passes ContinueToPlay=YES to the story page.
            string targetUri = string.Format("/Pages/StoryPage.xaml?ContinueToPlay={0}", "YES");
            NavigationService.Navigate(new Uri(targetUri, UriKind.Relative));
        }

        private void Strategy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void StrategyContinue()
        {
        }

        private void StrategyNew()
        {
        }

        private void GameCenter_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The game center needs an open, valid session; otherwise the message box popup is
            // shown, its container built on first use.
            if (X.XLiveGameManager.CurrentSession != null && X.XLiveGameManager.CurrentSession.IsValid)
            {
                HideMenu(false);
                // Show the game center form.
                XLiveForms.XLiveSLFormManager.ShowGameCenter(this);
            }
            else
            {
                if (_MessageBoxPopupContainer == null)
                {
                    _MessageBoxPopupContainer = new C.PopupContainer(this);
                }
                _MessageBoxPopupContainer.Show(_GartatiaMessageBox);
            }
        }

        private void Options_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            HideMenu(false);
            var targetUri = "/Pages/OptionsPage.xaml";
            NavigationService.Navigate(new Uri(targetUri, UriKind.Relative));
        }

        private void Credits_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            HideMenu(false);
            var targetUri = "/Pages/CreditsPage.xaml";
            NavigationService.Navigate(new Uri(targetUri, UriKind.Relative));
        }

        private void Help_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            HideMenu(false);
            var targetUri = "/Pages/HelpPage.xaml";
            NavigationService.Navigate(new Uri(targetUri, UriKind.Relative));
        }

        private void SetBuyButtonVisibility()
        {
            if (App.IsTrialMode == true)
            {
                buyButton.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                buyButton.Visibility = System.Windows.Visibility.Collapsed;
                // With the buy button collapsed, the game center button is moved by a fixed
                // translate of 290, 460.
                gameCenterButtonTransform.TranslateX = 290;
                gameCenterButtonTransform.TranslateY = 460;
            }
        }

        private void Buy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(Microsoft.Xna.Framework.PlayerIndex.One);
        }

        #endregion

        #region Page Animation Helpers

        private void ShowMenu()
        {
            loadingTitle.Visibility = System.Windows.Visibility.Collapsed;
            VisualStateManager.GoToState(this, "Shown", true);
        }

        private void ShowMenu_Completed(object sender, EventArgs e)
        {
            monster_b_1.Opacity = 1.0;
            monster_b_2.Opacity = 1.0;
            monster_b_3.Opacity = 1.0;
            monster_b_4.Opacity = 1.0;
            monster_b_5.Opacity = 1.0;
        }

        private void HideMenu(bool immediately = false)
        {
            // Zeroes the five back monster images at once; ShowMenu_Completed sets them back to
            // full opacity.
            monster_b_1.Opacity = 0.0;
            monster_b_2.Opacity = 0.0;
            monster_b_3.Opacity = 0.0;
            monster_b_4.Opacity = 0.0;
            monster_b_5.Opacity = 0.0;

            // The transition flag is the inverse of immediately, so HideMenu(true) jumps to
            // "Hidden" without animation.
            VisualStateManager.GoToState(this, "Hidden", !immediately);
        }

        private void HideMenu_Completed(object sender, EventArgs e)
        {
        }

        private void monster_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Reads App's sound effect volume on each tap, so an option change applies to the next
            // bark.
            SEI_MonsterBark.Volume = App.SoundEffectVolume;
            SEI_MonsterBark.Play();

            // Jumps the monster animation to 0.2 s before the next even second. TimeSpan.Seconds
            // is the seconds component only and the division is integer: at 5.3 s, Seconds is 5,
            // destTime is 2 and the seek goes to 2 × 3 − 0.2 = 5.8 s; at 3.9 s it goes to 3.8 s.
            var currentTime = MonsterStoryboard.GetCurrentTime();
            var destTime = currentTime.Seconds / 2;
            MonsterStoryboard.SeekAlignedToLastTick(TimeSpan.FromSeconds(2 * (destTime + 1) - 0.2));
        }


        private void ReleaseImageCache()
        {
            C.ImageExtension.ReleaseCache(pageBackground);
            C.ImageExtension.ReleaseCache(sunshine);
            C.ImageExtension.ReleaseCache(pageTitle);
            C.ImageExtension.ReleaseCache(pageTitle2);
			
			C.ImageExtension.ReleaseCache(monster_b_1);
			C.ImageExtension.ReleaseCache(monster_b_2);
			C.ImageExtension.ReleaseCache(monster_b_3);
			C.ImageExtension.ReleaseCache(monster_b_4);
			C.ImageExtension.ReleaseCache(monster_b_5);
			
			C.ImageExtension.ReleaseCache(monster_f_1);
			C.ImageExtension.ReleaseCache(monster_f_2);
			C.ImageExtension.ReleaseCache(monster_f_3);
			C.ImageExtension.ReleaseCache(monster_f_4);
			C.ImageExtension.ReleaseCache(monster_f_5);
			
			C.ImageExtension.ReleaseCache(loadingTitle);
			
			// The buttons and the two popup contents release their images through their own
			// methods rather than ImageExtension.
			playButton.ReleaseCache();
            helpButton.ReleaseCache();
            optionsButton.ReleaseCache();
            creditsButton.ReleaseCache();
            gameCenterButton.ReleaseCache();
            buyButton.ReleaseCache();


            _ContinueOrNew.ReleaseImageCache();
            _GartatiaMessageBox.ReleaseImageCache();
        }

        private void ReattachImages()
        {
            C.ImageExtension.ReattachSource(pageBackground);
            C.ImageExtension.ReattachSource(sunshine);
            C.ImageExtension.ReattachSource(pageTitle);
            C.ImageExtension.ReattachSource(pageTitle2);

            C.ImageExtension.ReattachSource(monster_b_1);
            C.ImageExtension.ReattachSource(monster_b_2);
            C.ImageExtension.ReattachSource(monster_b_3);
            C.ImageExtension.ReattachSource(monster_b_4);
            C.ImageExtension.ReattachSource(monster_b_5);

            C.ImageExtension.ReattachSource(monster_f_1);
            C.ImageExtension.ReattachSource(monster_f_2);
            C.ImageExtension.ReattachSource(monster_f_3);
            C.ImageExtension.ReattachSource(monster_f_4);
            C.ImageExtension.ReattachSource(monster_f_5);

			C.ImageExtension.ReattachSource(loadingTitle);
			
            playButton.ReattachSource();
            helpButton.ReattachSource();
            optionsButton.ReattachSource();
            creditsButton.ReattachSource();
            gameCenterButton.ReattachSource();
            buyButton.ReattachSource();

            _ContinueOrNew.ReattachImages();
            _GartatiaMessageBox.ReattachImages();
        }

        #endregion

        private C.PopupContainer _ClassicPopupContainer;
		
        /// <summary>
        /// Set on each classic play; typed as object because the stored setting is untyped, and
        /// cast to GL.GameLevel where used.
        /// </summary>
        private object GameData;

        private C.PopupContainer _MessageBoxPopupContainer;
    }
}
