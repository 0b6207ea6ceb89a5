/*
 * Drives the Silverlight pages the way a player would, through Phone.Run commands such as "tap
 * name", "wait seconds", "back", "swipe panorama" and "slide name value", whose returned text
 * shows any launched task. Each test checks the resulting page type, the frame's source URI and
 * back stack, open popups, app settings or the game center server's scores. PhoneTest sets up
 * empty storage, trial mode and an empty server before each test, and Restart closes the app and
 * starts it again on the same storage so that saved state can be checked. Paid mode is tested by
 * clearing Guide.SimulateTrialMode and restarting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using GartatiaTools;
using LightsUp.GameLogics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using OpenXLive;
using OpenXLive.Silverlight;
using Xunit;

namespace LightsUp.Tests
{
    /// <summary>
    /// The Silverlight pages' jobs, used from the menu as a player would.
    /// </summary>
    public class PagesTests : PhoneTest
    {
        /// <summary>
        /// The key under which the server's submitted scores are read back.
        /// </summary>
        private const string LeaderboardKey = "YOUR_LEADERBOARD_KEY";
        /// <summary>
        /// HighlightedDot compares fills to this exact colour, so a change to the pages' highlight
        /// colour must be made here too.
        /// </summary>
        private static readonly Color SelectedDot = Color.FromArgb(255, 238, 189, 28);

        public PagesTests(ScreenFixture screen) : base(screen) { }

        /// <summary>
        /// OriginalString keeps the query part, so tests can compare the whole navigation URI,
        /// GameActivationType included.
        /// </summary>
        private string Source { get { return Phone.Frame.Source.OriginalString; } }

        private bool Shown(string name)
        {
            UIElement element = Phone.FindElement(name);
            // An element that cannot be found counts as not shown rather than failing the test.
            return element != null && Host.Phone.IsShown(element);
        }

        /// <summary>The highlighted dot of the page's PageIndices (there is exactly one).</summary>
        private int HighlightedDot()
        {
            // Every child of dotsPanel is cast to Ellipse and its fill to SolidColorBrush; any
            // other child or brush makes the cast throw.
            List<Color> fills = ((Panel)Phone.FindElement("dotsPanel")).Children
                .Cast<Ellipse>().Select(dot => ((SolidColorBrush)dot.Fill).Color).ToList();
            Assert.Single(fills, c => c.Equals(SelectedDot));
            // Single has already proved one match, so IndexOf gives that dot's zero-based place.
            return fills.IndexOf(SelectedDot);
        }

        [Fact]
        public void TheMenuPlaysMusicAndOffersTheStoreOnlyInTrial()
        {
            // Stopping the player first means the Playing state after the restart can only come
            // from the menu starting the music.
            MediaPlayer.Stop();
            Restart();
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            Assert.True(App.MusicIsMine);
            Assert.True(Shown("buyButton"));
            Assert.Contains("[store]", Phone.Run("tap buyButton"));

            // The monsters keep dancing; a tap barks and skips to the end of the monster's two seconds.
            var monsters = (Storyboard)((FrameworkElement)CurrentPage).FindName("MonsterStoryboard");
            Phone.Run("wait 11");
            Phone.Run("tap monster_f_1");
            // Precision 1 compares the storyboard's time rounded to one decimal place, so any time
            // that rounds to 1.8 passes.
            Assert.Equal(1.8, monsters.GetCurrentTime().TotalSeconds, 1);

            Guide.SimulateTrialMode = false;
            Restart();
            Assert.False(Shown("buyButton"));
            var transform = (CompositeTransform)((FrameworkElement)CurrentPage).FindName("gameCenterButtonTransform");
            // In paid mode the store button is hidden and the game center button sits at X 290
            // instead.
            Assert.Equal(290, transform.TranslateX);
        }

        [Fact]
        public void TheFirstPlayTellsTheStoryThenStartsANewGame()
        {
            Phone.Run("tap playButton");
            // With the tutorial flag unset, Play opens the story first and passes
            // ContinueToPlay=YES.
            Assert.Equal("/Pages/StoryPage.xaml?ContinueToPlay=YES", Source);
            Phone.Run("wait 1");
            Assert.True(Shown("grid1") && Shown("skipButton"));
            Assert.False(Shown("okButton"));

            // Sixteen seconds after opening, the story has reached its last grid, which swaps the
            // skip button for replay and OK.
            Phone.Run("wait 15");
            Assert.True(Shown("grid5") && Shown("replayButton") && Shown("okButton"));
            Assert.False(Shown("skipButton"));

            Phone.Run("tap replayButton");
            Phone.Run("wait 1");
            Assert.True(Shown("grid1") && Shown("skipButton"));
            // Replay starts the story again from grid1 and hides the end-of-story controls.
            Assert.False(Shown("grid5") || Shown("okButton"));

            Phone.Run("tap skipButton");
            // Skipping from a story opened by Play goes to a new game.
            Assert.IsType<GamePage>(CurrentPage);
            Assert.Equal("/Pages/GamePage.xaml?GameActivationType=New", Source);
            // The story left the back stack: Back from the game leads to the menu.
            Assert.Equal("/MainPage.xaml", Phone.Frame.BackStack.Single().Source.OriginalString);
        }

        [Fact]
        public void TheStoryOpenedWithoutContinueToPlayOffersNoGame()
        {
            // Opened without the query, so the story ends with no OK button and skip returns to
            // the menu.
            Phone.Frame.Navigate(new Uri("/Pages/StoryPage.xaml", UriKind.Relative));
            Phone.Run("wait 16");
            Assert.True(Shown("replayButton"));
            Assert.False(Shown("okButton"));

            Phone.Run("tap replayButton");
            Phone.Run("tap skipButton");
            Assert.IsType<MainPage>(CurrentPage);
            // Returning from the story leaves nothing on the back stack.
            Assert.Empty(Phone.Frame.BackStack);
        }

        [Fact]
        public void ASavedGameIsOfferedToContinueOrToStartAnew()
        {
            // With this flag set, Play skips the story and opens the game directly, as the next
            // assert shows.
            App.ClassicGameTutorialShown = true;
            Phone.Run("tap playButton");
            Assert.Equal("/Pages/GamePage.xaml?GameActivationType=New", Source);
            CoreLogic.CurrentGameLevel.Score = 250;
            Restart(); // the game is saved as it is left

            Phone.Run("tap playButton");
            Assert.IsType<ContinueOrNew>(Popup.OpenPopups.Single().Child);
            // The menu's monsters are hidden while the popup is open and come back once it closes.
            Assert.False(Shown("monster_b_1"));
            // Back closes the popup without a choice; the one-second wait lets the monsters
            // reappear before they are checked.
            Phone.Run("back");
            Phone.Run("wait 1");
            Assert.Empty(Popup.OpenPopups);
            Assert.IsType<MainPage>(CurrentPage);
            Assert.True(Shown("monster_b_1"));

            Phone.Run("tap playButton");
            Phone.Run("tap continueButton");
            Assert.Equal("/Pages/GamePage.xaml?GameActivationType=Continue", Source);
            Assert.Equal(250, CoreLogic.CurrentGameLevel.Score);
            Restart();

            Phone.Run("tap playButton");
            Phone.Run("tap newGameButton");
            Assert.Equal("/Pages/GamePage.xaml?GameActivationType=New", Source);
            Assert.Equal(0, CoreLogic.CurrentGameLevel.Score);
            // Starting anew submits the abandoned game's 250 to the server, which then holds only
            // that score.
            Assert.Equal(new long[] { 250 }, GameCenterServer.Scores(LeaderboardKey));

            // A trial game saved at the trial boundary is not offered: a new game starts.
            CoreLogic.CurrentGameLevel.Level = 6;
            Restart();
            // The local high score stays at the 250 submitted before the level-6 game was saved.
            Assert.Equal(250, App.ClassicLocalHighScore);
            Phone.Run("tap playButton");
            Assert.Empty(Popup.OpenPopups);
            Assert.Equal("/Pages/GamePage.xaml?GameActivationType=New", Source);
        }

        [Fact]
        public void APopupSaysItIsClosingBeforeItGoesAndBackClosesItWithoutAChoice()
        {
            var dialog = new ContinueOrNew();
            var container = new PopupContainer((MainPage)CurrentPage);
            var log = new List<string>();
            // Each event logs the dialog's result and how many popups are open: 1 while closing
            // and 0 once closed shows the order.
            container.OnClosing += (s, e) => log.Add("closing " + dialog.DialogResult + ", open " + Popup.OpenPopups.Count);
            container.OnClosed += (s, e) => log.Add("closed " + dialog.DialogResult + ", open " + Popup.OpenPopups.Count);

            container.Show(dialog);
            Phone.Run("tap continueButton");
            // The result is reset so the second showing starts without the first run's Continue.
            dialog.ResetDialogResult();
            container.Show(dialog);
            Phone.Run("back");

            // Back gives the result Hide, not Continue or New.
            Assert.Equal(new[] { "closing Continue, open 1", "closed Continue, open 0", "closing Hide, open 1", "closed Hide, open 0" }, log);
            Assert.IsType<MainPage>(CurrentPage);
            // Back is used up by the popup, so the application stays open.
            Assert.False(Phone.IsClosed);
        }

        [Fact]
        public void OptionsKeepTheVolumesAndResetOnlyWhenConfirmed()
        {
            Phone.Run("tap optionsButton");
            Assert.IsType<OptionsPage>(CurrentPage);
            // The sliders run in percent: 35 becomes a music volume of 0.35 and 20 a sound-effect
            // volume of 0.2.
            Phone.Run("slide musicVolumeSlider 35");
            Phone.Run("slide soundEffectVolumeSlider 20");
            Assert.Equal(0.2f, App.SoundEffectVolume); // taken as the finger lifts, with the preview
            Phone.Run("back");
            Phone.Run("wait 1");
            Assert.True(Shown("monster_b_1"));
            Restart();
            Assert.Equal(0.35f, App.MusicVolume);
            Assert.Equal(0.2f, App.SoundEffectVolume);

            App.ClassicGameTutorialShown = true;
            // A saved game is planted so that a confirmed reset has something to clear.
            IsolatedStorageHelper.SetSetting("ClassicGameData", new GameLevel());
            Phone.Run("tap optionsButton");
            Assert.Equal(35, ((Slider)Phone.FindElement("musicVolumeSlider")).Value, 3);
            Phone.Run("tap resetButton");
            Phone.Run("tap noButton");
            Phone.Run("tap resetButton");
            // Back closes the second confirmation without a choice, so, as with No, nothing is
            // reset.
            Phone.Run("back");
            Assert.IsType<OptionsPage>(CurrentPage);
            Assert.Empty(Popup.OpenPopups);
            Assert.True(App.ClassicGameTutorialShown);
            Assert.NotNull(IsolatedStorageHelper.GetSetting("ClassicGameData"));

            Phone.Run("tap resetButton");
            Phone.Run("tap yesButton");
            // Yes clears the tutorial flag and removes the saved game.
            Assert.False(App.ClassicGameTutorialShown);
            Assert.Null(IsolatedStorageHelper.GetSetting("ClassicGameData"));
        }

        [Fact]
        public void TheTrialPageLetsQuitOnlyAfterItsCountdown()
        {
            Phone.Frame.Navigate(new Uri("/Pages/TrialPage.xaml", UriKind.Relative));
            var quit = (ImageButton)Phone.FindElement("quitButton");
            Phone.Run("wait 0.1");
            // The quit button's text carries a countdown number in parentheses, and until the
            // countdown ends a tap on quit keeps the trial page.
            Assert.Equal("嗯，下次吧 (5)", quit.Content);
            Phone.Run("tap quitButton");
            Assert.IsType<TrialPage>(CurrentPage);
            Assert.Contains("[store]", Phone.Run("tap buyButton"));

            Phone.Run("wait 5.5");
            // Once the countdown ends the number is gone, the trailing space stays and the button
            // is enabled.
            Assert.Equal("嗯，下次吧 ", quit.Content);
            Assert.True(quit.IsEnabled);
            Phone.Run("tap quitButton");
            Assert.IsType<MainPage>(CurrentPage);
        }

        [Fact]
        public void CreditsDotsFollowThePanoramaAndItsButtonsOpenTheTasks()
        {
            Phone.Run("tap creditsButton");
            Assert.IsType<CreditsPage>(CurrentPage);
            Assert.Equal(0, HighlightedDot());
            Assert.Contains("marketplace detail page", Phone.Run("tap downloadButton"));
            // A swipe takes "next", "prev" or an item index; each one moves the highlighted dot to
            // match.
            Phone.Run("swipe panorama next");
            Assert.Equal(1, HighlightedDot());
            Assert.Contains("e-mail compose", Phone.Run("tap emailButton"));
            Phone.Run("swipe panorama 2");
            Assert.Equal(2, HighlightedDot());
            Assert.Contains("marketplace review page", Phone.Run("tap reviewButton"));

            Phone.Run("back");
            Assert.IsType<MainPage>(CurrentPage);
        }

        [Fact]
        public void HelpLeadsToTheTutorialAndMonsterPanoramasAndBack()
        {
            Phone.Run("tap helpButton");
            Assert.IsType<HelpPage>(CurrentPage);
            Phone.Run("tap tutorialButton");
            Assert.IsType<TutorialPage>(CurrentPage);
            Phone.Run("swipe panorama 5");
            Assert.Equal(5, HighlightedDot());
            Phone.Run("back");

            Phone.Run("tap monsterIntroButton");
            Assert.IsType<MonsterIntroPage>(CurrentPage);
            Phone.Run("swipe panorama prev");
            // Prev from the opening item lands on dot 4, so the panorama wraps round to its last
            // item.
            Assert.Equal(4, HighlightedDot());
            Phone.Run("back");
            Assert.IsType<HelpPage>(CurrentPage);
            Phone.Run("back");
            Assert.IsType<MainPage>(CurrentPage);
            // Backing out of every help page leaves the back stack empty.
            Assert.Empty(Phone.Frame.BackStack);
        }

        [Fact]
        public void GameCenterOpensWithAValidSessionElseTheMessageBoxShows()
        {
            Phone.Run("tap gameCenterButton");
            Assert.IsType<LobbyPage>(CurrentPage);
            Phone.Run("back");
            Assert.IsType<MainPage>(CurrentPage);

            XLiveGameManager.CurrentSession.Close(); // the game center cannot be reached
            Phone.Run("tap gameCenterButton");
            // With the session closed, the game center button shows this message box instead of
            // navigating.
            Assert.IsType<JasonMessageBox>(Popup.OpenPopups.Single().Child);
            Phone.Run("tap okButton");
            Assert.Empty(Popup.OpenPopups);
            Assert.IsType<MainPage>(CurrentPage);
        }
    }
}
