// The phone's screen for LightsUp on a desktop (the phone itself is not rebuilt here): a 480x800
// MonoGame window whose mouse is the finger. Each frame it hands the mouse to the Phone and, inside
// Draw, lets the Phone run the frame (the XNA page draws into this window through GameTimer).

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Host
{
    public class HostGame : Game
    {
        private readonly GraphicsDeviceManager _Graphics;

        public HostGame()
        {
            // As on the phone, the application runs from its install folder (relative file paths
            // such as Song.FromUri's are taken from there).
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            _Graphics = new GraphicsDeviceManager(this)
            {
                PreferredBackBufferWidth = 480,
                PreferredBackBufferHeight = 800,
            };
            IsMouseVisible = true;
            IsFixedTimeStep = true;
            TargetElapsedTime = Phone.FrameTime;
            Window.Title = "LightsUp";
        }

        /// <summary>The phone's part: tests drive it directly after RunOneFrame.</summary>
        public Phone Phone { get; } = new Phone();

        /// <summary>Set when an exception escaped the application (the phone would have ended it).</summary>
        public Exception Crash { get; private set; }

        protected override void Initialize()
        {
            TouchPanel.DisplayWidth = 480;
            TouchPanel.DisplayHeight = 800;
            TouchPanel.EnableMouseTouchPoint = true;
            TouchPanel.EnableMouseGestures = true;
            base.Initialize();
        }

        protected override void LoadContent()
        {
            Protect(() => Phone.Start(GraphicsDevice));
        }

        protected override void Update(GameTime gameTime)
        {
            if (IsActive)
            {
                MouseState mouse = Mouse.GetState();
                Phone.SetPointer(mouse.LeftButton == ButtonState.Pressed, mouse.X, mouse.Y);
            }
            if (Phone.IsClosed || Crash != null)
                Exit();
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            Protect(() => Phone.Step(gameTime.ElapsedGameTime));
            base.Draw(gameTime);
        }

        private void Protect(Action action)
        {
            if (Crash != null)
                return;
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Crash = ex;
                Console.Error.WriteLine("The application ended on an unhandled exception:");
                Console.Error.WriteLine(ex);
                Exit();
            }
        }
    }
}
