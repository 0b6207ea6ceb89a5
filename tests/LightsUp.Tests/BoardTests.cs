using System;
using System.Collections.Generic;
using System.Linq;
using GartatiaTools;
using LightsUp.GameComponents;
using LightsUp.GameLogics;
using Microsoft.Xna.Framework.GamerServices;
using OpenXLive;
using OpenXLive.Silverlight;
using Xunit;

namespace LightsUp.Tests
{
    /// <summary>
    /// The board: GamePage's frame loop over CoreLogic, run from the start of the application.
    /// The tests lay a wire across row 6 through the game's own members and tap its one break.
    /// </summary>
    public class BoardTests : BoardTest
    {
        private const int WireRow = 6;

        public BoardTests(ScreenFixture screen) : base(screen) { }

        [Fact]
        public void ANewGameFillsTheBoardAndWaitsForTheFinger()
        {
            StartGame();

            Assert.IsType<GamePage>(CurrentPage);
            Assert.Equal(40, Cells().Count());
            Assert.All(Cells(), cell => Assert.Equal(cell.WhereItShouldBe, cell.Position));
            Assert.Equal(0, Assert.Single(CoreLogic.Bugs).Board_Y);
            Assert.Equal(new[] { 1L, 3L, 0L, 0L }, new[] { (long)Level.Level, Level.Tolerance, Level.Score, Level.Progress });

            // A refill never draws a cell that links the borders by itself: the gap at row 6,
            // column 2 has wires from the left border on its left and below, from the right one
            // above and on its right. With no more I or Half to draw (the board holds their
            // share), only an L turned to two wires of one border fits: the redraw tries each
            // turn of each type.
            for (int i = 0; i < 27; i++)
                PutCell(i % 5, i / 5, i < 25 ? BubbleType.I : BubbleType.Half, 0);
            PutCell(0, 6, BubbleType.I, 1);
            PutCell(1, 6, BubbleType.I, 1);
            PutCell(2, 5, BubbleType.L, 3);
            PutCell(3, 5, BubbleType.I, 1);
            PutCell(4, 5, BubbleType.I, 1);
            PutCell(3, 6, BubbleType.I, 1);
            PutCell(4, 6, BubbleType.I, 1);
            PutCell(0, 7, BubbleType.I, 1);
            PutCell(1, 7, BubbleType.I, 1);
            PutCell(2, 7, BubbleType.L, 1);
            Bubble gap = PutCell(2, 6, BubbleType.Half, 0);
            for (int i = 0; i < 20; i++)
            {
                GamePage.Current.Components.Remove(gap);
                CoreLogic.RemoveBubble(gap);
                gap = Assert.Single(CoreLogic.PopulateBubbles(GamePage.Current));
                Assert.False(LinksBothBorders(gap), gap.BubbleType + "/" + gap.RotationQuarterCount);
            }
        }

        [Fact]
        public void ATapTurnsTheCellUnderItButNotACellCarryingABug()
        {
            StartGame();
            Bubble cell = CoreLogic.Bubbles[4, 2];
            int quarters = cell.RotationQuarterCount;
            Bubble bugCell = CoreLogic.Bugs[0].AttachedToCell;
            int bugCellQuarters = bugCell.RotationQuarterCount;

            Phone.Click(cell.Position.X, cell.Position.Y);
            Phone.Click(bugCell.Position.X, bugCell.Position.Y);
            Phone.Wait(TimeSpan.FromSeconds(0.5));

            Assert.Equal((quarters + 1) % 4, cell.RotationQuarterCount);
            Assert.Equal(bugCellQuarters, bugCell.RotationQuarterCount);
        }

        [Fact]
        public void ReachingTheGoalLevelsUp()
        {
            StartGame();
            Level.Progress = Level.Goal - 100;
            LayWire();
            PutBug(1, WireRow);

            PlayRound();
            Assert.Equal(GameState.LevelEnded, CoreLogic.CurrentGameState);
            Assert.Equal(2, Level.Level);
            Assert.Equal(1500, Level.Goal);
            Assert.Equal(0, Level.Progress);

            Phone.Wait(TimeSpan.FromSeconds(2));
            Assert.Equal(GameState.Idle, CoreLogic.CurrentGameState);
        }

        [Fact]
        public void RunningOutOfToleranceEndsTheGameWithRestartLeaderboardAndQuit()
        {
            StartGame();
            EndGame();
            Assert.Equal(Level.Score, App.ClassicLocalHighScore);

            // Without a game-center session the leaderboard button does nothing: the panel stays.
            XLiveGameManager.CurrentSession.Close();
            Phone.Click(240, 480);
            Assert.IsType<GamePage>(CurrentPage);
            Phone.Click(240, 600);
            Phone.Wait(TimeSpan.FromSeconds(3));
            Assert.Equal(GameState.Idle, CoreLogic.CurrentGameState);
            Assert.Equal(40, Cells().Count());
            Assert.Equal(new[] { 1L, 3L, 0L }, new[] { (long)Level.Level, Level.Tolerance, Level.Score });

            EndGame();
            List<object> left = Leaving();
            Phone.Run("back");
            Assert.IsType<MainPage>(CurrentPage);
            Assert.Contains(left, c => c is GameOverPanel);
            Assert.Null(IsolatedStorageHelper.GetSetting("ClassicGameData"));

            XLiveGameManager.CurrentSession.Open();
            StartGame();
            EndGame();
            // The leaderboard opens in place of the finished game: Back from it leads to the menu.
            Phone.Click(240, 480);
            Assert.IsType<LobbyPage>(CurrentPage);
            Phone.Run("back");
            Assert.IsType<MainPage>(CurrentPage);
        }

        [Fact]
        public void AFirstGameTeachesThreeTapsAtTheArrow()
        {
            Phone.Run("tap playButton");
            Phone.Run("tap skipButton");
            Phone.Run("tap okButton");
            Phone.Wait(TimeSpan.FromSeconds(3));
            Assert.IsType<GamePage>(CurrentPage);
            Assert.Equal(3, Assert.Single(CoreLogic.Bugs).Board_X);

            // A tap away from the arrow neither proceeds nor turns the cell under it.
            Bubble elsewhere = CellAt(Global.TUTORIAL_TAP_POSITION_2);
            int quarters = elsewhere.RotationQuarterCount;
            Phone.Click(Global.TUTORIAL_TAP_POSITION_2.X, Global.TUTORIAL_TAP_POSITION_2.Y);
            Phone.Wait(TimeSpan.FromSeconds(1));
            Assert.Equal(quarters, elsewhere.RotationQuarterCount);

            Phone.Click(Global.TUTORIAL_TAP_POSITION_1.X, Global.TUTORIAL_TAP_POSITION_1.Y);
            Phone.Wait(TimeSpan.FromSeconds(2));
            Assert.Equal(GameState.Idle, CoreLogic.CurrentGameState);

            Phone.Click(Global.TUTORIAL_TAP_POSITION_2.X, Global.TUTORIAL_TAP_POSITION_2.Y);
            PlayedRound();
            Assert.False(CoreLogic.UsePresets);
            Assert.False(App.ClassicGameTutorialShown);
            Assert.Equal(0, Level.Score);

            Phone.Click(Global.TUTORIAL_TAP_POSITION_3.X, Global.TUTORIAL_TAP_POSITION_3.Y);
            PlayedRound();
            Assert.True(App.ClassicGameTutorialShown);
            Assert.True(Level.Score >= 100);
        }

        [Fact]
        public void BackPausesAndThePausePanelResumesRestartsAndQuits()
        {
            StartGame();
            Bubble cell = CoreLogic.Bubbles[0, 2];
            int quarters = cell.RotationQuarterCount;

            // A tap on the paused board is dropped; Back again resumes.
            Pause();
            Phone.Click(cell.Position.X, cell.Position.Y);
            Phone.Run("back");
            Phone.Wait(TimeSpan.FromSeconds(1));
            Assert.False(CoreLogic.GamePaused);
            Assert.Equal(quarters, cell.RotationQuarterCount);

            Pause();
            Phone.Click(240, 480);
            Phone.Wait(TimeSpan.FromSeconds(1));
            Assert.False(CoreLogic.GamePaused);

            // A restart while cells are still falling starts the new game's own rounds.
            LayWire();
            Bubble gap = CoreLogic.Bubbles[WireRow, 2];
            Phone.Click(gap.Position.X, gap.Position.Y);
            WaitFor(() => CoreLogic.CurrentGameState == GameState.Dropping);
            Pause();
            Level.Score = 700;
            Phone.Click(240, 600);
            Phone.Wait(TimeSpan.FromSeconds(1));
            WaitFor(() => CoreLogic.CurrentGameState == GameState.Idle);
            Assert.False(CoreLogic.GamePaused);
            Assert.DoesNotContain(cell, Cells());
            Assert.Equal(40, Cells().Count());
            Assert.Equal(0, Level.Score);
            Assert.Equal(700, App.ClassicLocalHighScore);

            Pause();
            List<object> left = Leaving();
            Phone.Click(240, 720);
            Assert.IsType<MainPage>(CurrentPage);
            Assert.Contains(left, c => c is PausePanel);
            Assert.Same(Level, IsolatedStorageHelper.GetSetting("ClassicGameData"));
        }

        [Fact]
        public void ContinueRestoresTheSavedBoardBugsAndGifts()
        {
            StartGame();
            var gift = new Gift(GamePage.Current, GiftType.Bomb, Cells().First(c => c.AttachedBug == null));
            CoreLogic.Gifts.Add(gift);
            GamePage.Current.Components.Add(gift);
            Level.Score = 300;
            string game = Describe();

            Restart();
            Phone.Run("tap playButton");
            Phone.Run("tap continueButton");
            Phone.Wait(TimeSpan.FromSeconds(2));

            Assert.IsType<GamePage>(CurrentPage);
            Assert.Equal(GameState.Idle, CoreLogic.CurrentGameState);
            Assert.Equal(game, Describe());
            Assert.All(Cells(), cell => Assert.Equal(cell.WhereItShouldBe, cell.Position));
        }

        [Fact]
        public void ATrialGameEndsAtLevelSixButAPaidOneGoesOn()
        {
            StartGame();
            ReachLevelSix();
            Assert.IsType<TrialPage>(CurrentPage);
            Assert.DoesNotContain(Phone.Frame.BackStack, entry => entry.Source.OriginalString.Contains("GamePage"));

            // The menu does not offer to continue a game saved at the boundary.
            Restart();
            Phone.Run("tap playButton");
            Assert.EndsWith("GameActivationType=New", Phone.Frame.Source.OriginalString);

            Guide.SimulateTrialMode = false;
            Restart();
            StartGame();
            ReachLevelSix();
            Assert.IsType<GamePage>(CurrentPage);
            Phone.Wait(TimeSpan.FromSeconds(2));
            Assert.Equal(GameState.Idle, CoreLogic.CurrentGameState);
            Assert.Equal(6, Level.Level);
        }

        #region Helpers

        private static Bubble CellAt(Microsoft.Xna.Framework.Vector2 position)
        {
            return Cells().Single(cell => cell.WhereItShouldBe == position);
        }

        private static bool LinksBothBorders(Bubble cell)
        {
            var tree = new List<Bubble>();
            bool left = false, right = false;
            CoreLogic.GetConnectionTree(cell, ref tree, ref left, ref right);
            return left && right;
        }

        /// <summary>What leaves the board's panels layer from now on.</summary>
        private static List<object> Leaving()
        {
            var left = new List<object>();
            Page.NonStopComponentsPost.ComponentRemoved += (s, e) => left.Add(e.GameComponent);
            return left;
        }

        private void Pause()
        {
            Phone.Run("back");
            Phone.Wait(TimeSpan.FromSeconds(0.5));
            Assert.True(CoreLogic.GamePaused);
        }

        /// <summary>
        /// Horizontal I cells across the wire row, broken at column 2 by an upright one whose
        /// neighbours above and below are half cells facing away: nothing links before the tap.
        /// </summary>
        private static List<Bubble> LayWire()
        {
            var wire = new List<Bubble>();
            for (int x = 0; x < 5; x++)
                wire.Add(PutCell(x, WireRow, BubbleType.I, x == 2 ? 0 : 1));
            PutCell(2, WireRow - 1, BubbleType.Half, 2);
            PutCell(2, WireRow + 1, BubbleType.Half, 0);
            return wire;
        }

        /// <summary>Taps the break in the wire and lets the round run to its end.</summary>
        private void PlayRound()
        {
            Bubble gap = CoreLogic.Bubbles[WireRow, 2];
            Phone.Click(gap.Position.X, gap.Position.Y);
            WaitFor(() => CoreLogic.CurrentGameState != GameState.Idle);
            WaitFor(() => CoreLogic.CurrentGameState == GameState.Idle || CoreLogic.CurrentGameState == GameState.LevelEnded);
        }

        /// <summary>
        /// With one tolerance left, a bug on the half cell under the wire (which nothing can
        /// burn) escapes from the bottom row; the game-over panel is then given time to slide in.
        /// </summary>
        private void EndGame()
        {
            Level.Tolerance = 1;
            LayWire();
            PutBug(2, WireRow + 1);
            PlayRound();
            Assert.Equal(GameState.LevelEnded, CoreLogic.CurrentGameState);
            Assert.Equal(0, Level.Tolerance);
            Phone.Wait(TimeSpan.FromSeconds(0.5));
        }

        private void ReachLevelSix()
        {
            Level.Level = 5;
            Level.Progress = Level.Goal - 100;
            LayWire();
            PutBug(1, WireRow);
            PlayRound();
            Assert.Equal(6, Level.Level);
        }

        /// <summary>The board, bugs, gifts and level as text, to compare a game before and after.</summary>
        private static string Describe()
        {
            var parts = Cells().OrderBy(c => c.Board_Y).ThenBy(c => c.Board_X)
                .Select(c => c.BubbleType + "/" + c.RotationQuarterCount).ToList();
            parts.AddRange(CoreLogic.Bugs.OrderBy(b => b.Board_Y).ThenBy(b => b.Board_X)
                .Select(b => b.BugType + "@" + b.Board_X + "," + b.Board_Y + " life " + b.Life + " on " + (b.AttachedToCell == CoreLogic.Bubbles[b.Board_Y, b.Board_X])));
            parts.AddRange(CoreLogic.Gifts.Select(g => g.GiftType + "@" + g.Board_X + "," + g.Board_Y + " on " + (g.AttachedToCell == CoreLogic.Bubbles[g.Board_Y, g.Board_X])));
            parts.Add("level " + Level.Level + " score " + Level.Score + " tolerance " + Level.Tolerance);
            return string.Join(" ", parts);
        }

        #endregion
    }
}
