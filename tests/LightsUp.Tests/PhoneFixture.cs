using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Host;
using LightsUp.GameComponents;
using LightsUp.GameLogics;
using Microsoft.Xna.Framework.GamerServices;
using OpenXLive;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LightsUp.Tests
{
    /// <summary>
    /// One phone screen (the host's MonoGame window) for the whole run: MonoGame's TouchPanel and
    /// the graphics device need it.
    /// </summary>
    public sealed class ScreenFixture : IDisposable
    {
        public HostGame Game { get; } = new HostGame();

        public ScreenFixture()
        {
            Game.RunOneFrame();
            Game.Phone.Frame.CloseApplication();
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition("phone")]
    public sealed class PhoneCollection : ICollectionFixture<ScreenFixture>
    {
    }

    /// <summary>
    /// Each test starts the game as the phone does, on empty storage, as a trial, with the game
    /// center server empty; the application is closed after the test.
    /// </summary>
    [Collection("phone")]
    public abstract class PhoneTest : IDisposable
    {
        protected readonly ScreenFixture Screen;
        protected Phone Phone { get; private set; }
        protected readonly string StorageFolder;

        protected PhoneTest(ScreenFixture screen)
        {
            Screen = screen;
            StorageFolder = Path.Combine(Path.GetTempPath(), "lightsup-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable(IsolatedStorageSettings.StorageVariable, StorageFolder);
            IsolatedStorageSettings.Reload();
            Guide.SimulateTrialMode = true;
            GameCenterServer.Reset();
            StartPhone();
        }

        /// <summary>Starts the application again, as a new run on the same storage.</summary>
        protected void StartPhone()
        {
            Phone = new Phone { Output = TextWriter.Null };
            Phone.Start(Screen.Game.GraphicsDevice);
        }

        /// <summary>Closes the application (settings saved) and starts it again from storage.</summary>
        protected void Restart()
        {
            Phone.Run("quit");
            IsolatedStorageSettings.Reload();
            StartPhone();
        }

        protected App App { get { return Phone.App; } }

        protected object CurrentPage { get { return Phone.Frame.Content; } }

        public void Dispose()
        {
            if (!Phone.IsClosed)
                Phone.Frame.CloseApplication();
            Guide.SimulateTrialMode = true;
            if (Directory.Exists(StorageFolder))
                Directory.Delete(StorageFolder, true);
        }
    }

    /// <summary>
    /// A test on the board: a game opened by a returning player (tutorials seen), laid out
    /// through CoreLogic's own members as it restores a saved game.
    /// </summary>
    public abstract class BoardTest : PhoneTest
    {
        protected BoardTest(ScreenFixture screen) : base(screen) { }

        protected static GamePage Page { get { return GamePage.Current; } }

        protected static GameLevel Level { get { return CoreLogic.CurrentGameLevel; } }

        protected static Bubble Cell(int x, int y) { return CoreLogic.Bubbles[y, x]; }

        protected static IEnumerable<Bubble> Cells() { return CoreLogic.Bubbles.Cast<Bubble>().Where(c => c != null); }

        /// <summary>Opens the board and waits for it to settle.</summary>
        protected void StartGame(string activation = "New")
        {
            App.ClassicGameTutorialShown = true;
            App.LightningTutorialShown = true;
            Phone.Frame.Navigate(new Uri("/Pages/GamePage.xaml?GameActivationType=" + activation, UriKind.Relative));
            Phone.Wait(TimeSpan.FromSeconds(1));
            WaitFor(() => CoreLogic.CurrentGameState == GameState.Idle);
        }

        /// <summary>Lets the phone run until the condition holds, ten seconds at most.</summary>
        protected void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 600 && !condition(); i++)
                Phone.Step(Phone.FrameTime);
            Assert.True(condition(), "the board is " + CoreLogic.CurrentGameState);
        }

        /// <summary>Waits for the board to leave Idle and come to rest again.</summary>
        protected void PlayedRound()
        {
            WaitFor(() => CoreLogic.CurrentGameState != GameState.Idle);
            WaitFor(() => CoreLogic.CurrentGameState == GameState.Idle);
        }

        /// <summary>Replaces a cell the way CoreLogic restores one.</summary>
        protected static Bubble PutCell(int x, int y, BubbleType type, int quarters)
        {
            Page.Components.Remove(Cell(x, y));
            CoreLogic.RemoveBubble(Cell(x, y));
            var cell = new Bubble(Page, type, quarters) { Board_X = x, Board_Y = y };
            CoreLogic.Bubbles[y, x] = cell;
            Page.Components.Add(cell);
            cell.SetPosition(cell.WhereItShouldBe);
            return cell;
        }

        /// <summary>Puts a bug on a cell the way CoreLogic restores one.</summary>
        protected static Bug PutBug(int x, int y, BugType type = BugType.Small)
        {
            var bug = new Bug(Page, type, Cell(x, y));
            CoreLogic.Bugs.Add(bug);
            bug.SetPosition(bug.WhereItShouldBe);
            return bug;
        }
    }
}
