using System;
using System.Collections.Generic;
using System.Linq;
using GameInfrastructure;
using GartatiaElectricEffect;
using GartatiaTools;
using LightsUp.GameComponents;
using LightsUp.GameLogics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using OpenXLive;
using Xunit;

namespace LightsUp.Tests
{
    /// <summary>
    /// The rules the board's jobs rest on, run through GamePage's frame loop: each test opens a
    /// game, lays out a board through CoreLogic's own members and lets the phone run.
    /// </summary>
    public class RulesTests : BoardTest
    {
        public RulesTests(ScreenFixture screen) : base(screen) { }

        [Fact]
        public void AChainFromBorderToBorderBurnsWithWhatIsOnIt()
        {
            StartGame();
            SetBoard(".....",
                     ".....",
                     "--?--",
                     ".....",
                     "..---",
                     "---..",
                     "....?",
                     "--R-T");
            Bug small = PutBug(1, 7, BugType.Small), large = PutBug(3, 7, BugType.Large);
            PutGift(0, 7, GiftType.One);
            Bubble[] chain = Row(7).Concat(new[] { Cell(2, 6) }).ToArray();
            Bubble unknown = Cell(4, 6);

            // Only column 0's left antenna and column 4's right one reach a border; an Unknown
            // cell is linked into but not through.
            Assert.All(Row(5).Take(3).Concat(Row(2).Take(2)), c => Assert.Equal(CellState.LeftBorderConnected, c.State));
            Assert.All(Row(4).Skip(2).Concat(Row(2).Skip(3)), c => Assert.Equal(CellState.RightBorderConnected, c.State));
            Assert.All(chain.Skip(2), c => Assert.Equal(CellState.RightBorderConnected, c.State));

            Tap(2, 7);
            WaitFor(() => CoreLogic.CurrentGameState == GameState.Burning);
            Assert.All(chain, c => Assert.True(c.IsBurning));
            Assert.False(Cell(2, 5).IsBurning);

            // The bolt runs from the left border to the right one through the cells' centres, each
            // node within its radius, the two border nodes pinned.
            ElectricFlow bolt = CoreLogic.BurningEffect.ElectricEffect.ElectricFlows[0];
            Phone.Wait(TimeSpan.FromSeconds(0.1));
            Assert.Equal(new Vector2(40, 740), bolt.ElectricNodes.First().ActualPoint);
            Assert.Equal(new Vector2(440, 740), bolt.ElectricNodes.Last().ActualPoint);
            Assert.Equal(new float[] { 80, 740, 20 }, new[] { bolt.ElectricNodes[1].FiducialPoint.X, bolt.ElectricNodes[1].FiducialPoint.Y, bolt.ElectricNodes[1].Radius });
            AssertNodesWithinTheirRadius(CoreLogic.BurningEffect.ElectricEffect.ElectricFlows.SelectMany(f => f.ElectricNodes));

            WaitFor(() => CoreLogic.CurrentGameState != GameState.Burning);
            Assert.Empty(CoreLogic.BurningEffect.ElectricEffect.ElectricFlows);
            Assert.Equal(new[] { large.AttachedToCell }, chain.Intersect(Cells()));
            Assert.Equal(CellState.Normal, large.AttachedToCell.State);
            Assert.Equal(1, large.Life);
            Assert.DoesNotContain(small, CoreLogic.Bugs);
            Assert.Equal(100, Level.Score);
            Assert.Equal(100, Level.Progress);
            Assert.Contains(unknown, Cells());

            WaitFor(() => CoreLogic.CurrentGameState == GameState.Idle);
            Assert.NotEqual(BubbleType.Unknown, unknown.BubbleType);
            Assert.Equal(1, Level.BatteryBalance);
        }

        [Fact]
        public void AfterTheBurnCellsDropBugsStepAndANewWaveComes()
        {
            StartGame();
            SetBoard(".....",
                     ".....",
                     ".....",
                     ".....",
                     ".....",
                     ".....",
                     ".....",
                     "--R--");
            Bubble[] above = Row(5).ToArray();
            PutBug(1, 7, BugType.Small);
            Bug large = PutBug(0, 7, BugType.Large), queen = PutBug(0, 4, BugType.Queen);
            Bug stepping = PutBug(0, 2, BugType.Small), riding = PutBug(1, 3, BugType.Small);
            Bubble ridden = riding.AttachedToCell;
            // A new level draws its own waves, not the old level's leftovers: level 20's is two Kings.
            Level.Level = 19;
            Level.LevelUp();

            Tap(2, 7);
            PlayedRound();

            // Each cell falls by the empty slots under it; the column whose bottom cell held the
            // large bug does not move. New cells fill the slots left at the top.
            Assert.Equal(above, new[] { Cell(0, 5), Cell(1, 6), Cell(2, 7), Cell(3, 6), Cell(4, 6) });
            Assert.Equal(40, Cells().Count());
            Assert.All(Cells(), c => Assert.Equal(c.WhereItShouldBe, c.Position));

            // Bugs step a row (queens up to two), a bug whose cell fell stays on it, one in the
            // bottom row escapes and costs a tolerance.
            Assert.Same(Cell(0, 6), queen.AttachedToCell);
            Assert.Same(Cell(0, 3), stepping.AttachedToCell);
            Assert.Same(ridden, riding.AttachedToCell);
            Assert.Equal(4, ridden.Board_Y);
            Assert.DoesNotContain(large, CoreLogic.Bugs);
            Assert.Equal(2, Level.Tolerance);
            Assert.Equal(new[] { BugType.King, BugType.King }, CoreLogic.Bugs.Where(b => b.Board_Y == 0).Select(b => b.BugType));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ACombinationGivesAGiftAndAChainGivesABombWhenPaid(bool trial)
        {
            if (!trial)
            {
                Guide.SimulateTrialMode = false;
                Restart();
            }
            StartGame();
            // Two bugs in one burn are a combination; the cells falling into row 6 then link it:
            // a chain.
            SetBoard(".....",
                     ".....",
                     ".....",
                     ".....",
                     "..-..",
                     "--.--",
                     ".....",
                     "--R--");
            PutBug(1, 7, BugType.Small);
            PutBug(3, 7, BugType.Small);

            Tap(2, 7);
            PlayedRound();

            Assert.Equal(trial ? new[] { GiftType.One } : new[] { GiftType.One, GiftType.Bomb }, CoreLogic.Gifts.Select(g => g.GiftType));
            Assert.Equal(trial ? 400 : 900, Level.Score);
            Assert.All(CoreLogic.Gifts, g => Assert.Same(g, g.AttachedToCell.AttachedGift));
        }

        [Fact]
        public void ABombBurnsItsRowAndColumnWhileItsExplosionShows()
        {
            StartGame();
            Texture2D fog = Page.ContentManager.Load<Texture2D>("UnknownForeground");
            int fogs = 0;
            Page.Components.ComponentAdded += (s, e) => { if ((e.GameComponent as MovableGameComponent)?.BaseTexture == fog) fogs++; };
            Page.Components.ComponentRemoved += (s, e) => { if ((e.GameComponent as MovableGameComponent)?.BaseTexture == fog) fogs--; };
            SetBoard("--|--",
                     ".....",
                     ".....",
                     "....?",
                     ".....",
                     ".....",
                     ".....",
                     ".....");
            PutGift(2, 3, GiftType.Bomb);
            Bug walker = PutBug(2, 2, BugType.Small), inRow = PutBug(0, 2, BugType.Small);
            Bug inColumn = PutBug(2, 5, BugType.Small), aside = PutBug(4, 5, BugType.Small);
            var explosions = new List<string>();
            Page.Components.ComponentAdded += (s, e) => { if (e.GameComponent is BombExplosion b) explosions.Add("shown at " + b.Position); };
            Page.Components.ComponentRemoved += (s, e) => { if (e.GameComponent is BombExplosion) explosions.Add("gone"); };

            // Row 0 burns; in the round after it the walker steps onto the bomb.
            Tap(2, 0);
            WaitFor(() => CoreLogic.CurrentGameState == GameState.Bombing);
            Bubble[] blasted = Row(3).Concat(Enumerable.Range(0, 8).Where(y => y != 3).Select(y => Cell(2, y))).ToArray();
            Assert.All(Cells(), c => Assert.Equal(blasted.Contains(c), c.IsBeingBombed));
            Assert.Equal(new[] { "shown at " + new Vector2(240, 420) }, explosions);

            PlayedRound();
            Assert.Empty(blasted.Intersect(Cells()));
            Assert.Equal(new[] { aside }, new[] { walker, inRow, inColumn, aside }.Intersect(CoreLogic.Bugs));
            Assert.Equal(new[] { "shown at " + new Vector2(240, 420), "gone" }, explosions);
            // Kills by a bomb are no combination: no gift comes. A blasted Unknown cell takes its
            // fog with it.
            Assert.Empty(CoreLogic.Gifts);
            Assert.Equal(0, fogs);
        }

        [Fact]
        public void ABugStepsOnlyOntoACellWithoutABug()
        {
            StartGame();
            SetBoard("--R--",
                     ".....",
                     ".....",
                     ".....",
                     ".....",
                     ".....",
                     ".....",
                     ".....");
            Bug medium = PutBug(0, 2, BugType.Medium), small = PutBug(1, 2, BugType.Small);

            // Columns are walked from the left: the medium bug steps down and aside first, onto
            // the cell the small one would step to, so the small one waits.
            Tap(2, 0);
            PlayedRound();
            Assert.Same(Cell(1, 3), medium.AttachedToCell);
            Assert.Same(medium, Cell(1, 3).AttachedBug);
            Assert.Same(Cell(1, 2), small.AttachedToCell);
        }

        [Fact]
        public void AFullBatteryCallsTheLightningOnABugWhenPaidElseTheTrialPage()
        {
            StartGame();
            CoreLogic.TopBar.Battery.Charge(3);
            Phone.Click(Global.BATTERY_POSITION.X, Global.BATTERY_POSITION.Y);
            Assert.IsType<TrialPage>(CurrentPage);
            Phone.Run("back");
            Phone.Wait(TimeSpan.FromSeconds(0.5));
            Assert.IsType<GamePage>(CurrentPage);
            Assert.Equal(3, Level.BatteryBalance);

            Guide.SimulateTrialMode = false;
            Restart();
            StartGame();
            SetBoard(".....",
                     ".....",
                     ".....",
                     ".....",
                     ".---.",
                     ".....",
                     ".....",
                     ".....");
            PutBug(1, 4, BugType.Small);
            PutBug(2, 4, BugType.Small);
            Bug other = PutBug(0, 1, BugType.Small);
            Bubble[] burnt = Row(4).Skip(1).Take(3).ToArray();
            CoreLogic.TopBar.Battery.Charge(3);

            // The bolt follows the finger from the battery; both its ends are pinned.
            Finger(TouchLocationState.Pressed, Global.BATTERY_POSITION);
            Finger(TouchLocationState.Moved, new Vector2(240, 300));
            Finger(TouchLocationState.Moved, new Vector2(240, 500));
            ElectricFlow bolt = Page.LightningEffect.ElectricEffect.ElectricFlows.Single();
            Assert.Equal(Global.BATTERY_POSITION, bolt.ElectricNodes.First().ActualPoint);
            Assert.InRange(Vector2.Distance(new Vector2(240, 500), bolt.ElectricNodes.Last().ActualPoint), 0, 0.01f);
            AssertNodesWithinTheirRadius(bolt.ElectricNodes);
            Finger(TouchLocationState.Released, new Vector2(240, 500));

            WaitFor(() => CoreLogic.CurrentGameState != GameState.Burning);
            Assert.Empty(burnt.Intersect(Cells()));
            Assert.Empty(Page.LightningEffect.ElectricEffect.ElectricFlows);
            Assert.Equal(0, Level.BatteryBalance);
            PlayedRound();
            // Bugs struck by lightning make no combination, and while bugs are left no wave comes
            // and none steps.
            Assert.Equal(new[] { other }, CoreLogic.Bugs);
            Assert.Equal(1, other.Board_Y);
            Assert.Equal(200, Level.Score);
            Assert.Empty(CoreLogic.Gifts);
        }

        [Fact]
        public void TheHighScoreIsKeptAndTheServerIsCaughtUpWhenItLagsBehind()
        {
            GameCenterServer.FailSubmissions = true;
            App.SubmitLeaderboard(800);
            App.SubmitLeaderboard(300);
            Assert.Empty(GameCenterServer.Scores(LeaderboardKey));
            Restart();
            Assert.Equal(800, App.ClassicLocalHighScore);

            // The next score the server takes is followed by the high score it missed.
            GameCenterServer.FailSubmissions = false;
            App.SubmitLeaderboard(300);
            Assert.Equal(new long[] { 300, 800 }, GameCenterServer.Scores(LeaderboardKey));
            Assert.Equal(800L, IsolatedStorageHelper.GetSetting("ClassicLastSubmittedHighScore"));
            App.SubmitLeaderboard(500);
            App.SubmitLeaderboard(0);
            Assert.Equal(new long[] { 300, 800, 500 }, GameCenterServer.Scores(LeaderboardKey));
        }

        #region Helpers

        private const string LeaderboardKey = "YOUR_LEADERBOARD_KEY";

        private static IEnumerable<Bubble> Row(int y) { return Enumerable.Range(0, 5).Select(x => Cell(x, y)); }

        private void Tap(int x, int y)
        {
            Phone.Click(x * 80 + 80, y * 80 + 180);
        }

        private static void AssertNodesWithinTheirRadius(IEnumerable<ElectricNode> nodes)
        {
            Assert.All(nodes, n => Assert.InRange(Vector2.Distance(n.ActualPoint, n.FiducialPoint), 0, n.Radius + 0.01f));
        }

        /// <summary>The finger on the board for one frame, as the host's click puts it.</summary>
        private void Finger(TouchLocationState state, Vector2 position)
        {
            Host.Phone.AddTouchPanelEvent(state, position);
            Phone.Step(Host.Phone.FrameTime);
            Phone.Step(Host.Phone.FrameTime);
        }

        /// <summary>
        /// Lays the board out row by row, top first, as CoreLogic restores cells, with the bugs
        /// gone: '-' an I across, '|' an I upright, '.' a Half open at the bottom (it links
        /// nothing), 'T' a T open left, right and top, 'R' a T open top, right and bottom (a tap
        /// turns it into 'T'), '?' an Unknown cell.
        /// </summary>
        private static void SetBoard(params string[] rows)
        {
            foreach (Bug bug in CoreLogic.Bugs.ToArray())
                bug.Die();
            Level.Score = Level.Progress = CoreLogic.CurrentRoundEnemyKill = 0;
            var types = new[] { BubbleType.I, BubbleType.I, BubbleType.Half, BubbleType.T, BubbleType.T, BubbleType.Unknown };
            var quarters = new[] { 1, 0, 0, 2, 1, 0 };
            Func<char, int> code = c => "-|.TR?".IndexOf(c);
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 5; x++)
                    PutCell(x, y, types[code(rows[y][x])], quarters[code(rows[y][x])]);
            CoreLogic.UpdateBoard();
        }

        private static Gift PutGift(int x, int y, GiftType type)
        {
            var gift = new Gift(Page, type, Cell(x, y));
            CoreLogic.Gifts.Add(gift);
            Page.Components.Add(gift);
            gift.SetPosition(gift.WhereItShouldBe);
            return gift;
        }

        #endregion
    }
}
