using System;
using System.IO;
using System.IO.IsolatedStorage;
using Host;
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
}
