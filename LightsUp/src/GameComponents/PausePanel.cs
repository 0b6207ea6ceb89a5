/*
 * Runs the pause overlay: a fading page mask, a tilted clapper board that drops in from above the
 * screen, and Resume, Restart and Quit buttons that slide in from alternating sides. Show takes a
 * snapshot of the level, score and high score, then adds the panel and the buttons to
 * GamePage.NonStopComponentsPost. Hide stops the buttons and starts a clap animation.
 * Update_Clapping waits out Global.ClapperBoardClappingDuration and then calls ContinueHiding,
 * which animates everything out, removes the components in completion callbacks and finally calls
 * the stored onHide. HideImmediately removes everything at once with no animation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameInfrastructure;
using GameComponent = GameInfrastructure.GameComponent;
using LightsUp.GameLogics;

namespace LightsUp.GameComponents
{
    /// <summary>
    /// The clapper board and its foreground are never added to a page collection. They are updated
    /// and drawn only through this panel's Update and Draw.
    /// </summary>
    public class PausePanel : MovableGameComponent
    {
        private App App { get { return Application.Current as App; } }

        public bool IsShown;
        private MovableGameComponent ClapperBoard;
        private MovableGameComponent ClapperBoardForeground;

        private long NewScore;
        private long HighScore;

        /// <summary>
        /// This is -π/60 radians, a tilt of minus 3 degrees. The clapper board and all three text
        /// lines share it.
        /// </summary>
        private const float InitialRotation = -(float)Math.PI / 60;

        private Texture2D ButtonTexture;
        private Button ResumeButton;
        private Button RestartButton;
        private Button QuitButton;

        private SpriteFont LargeFont;
        private Vector2 ComponentOrigin = Vector2.Zero;
        private SpriteFont MediumFont;
        private string LevelText = "Level XXX";
        private readonly Vector2 LevelOffset = new Vector2(-50, 0);
        private Vector2 NewScoreOffset = new Vector2(35, 80);
        private Vector2 HighScoreOffset = new Vector2(35, 120);
        private Color LabelColor = Color.White;
        private Color ScoreColor = Color.Orange;

        private Action OnHide;

        public PausePanel(IGamePage gamePage, Action<object> onResumeButtonClick, Action<object> onRestartButtonClick, Action<object> onQuitButtonClick)
            : base(gamePage)
        {
            this.LoadBaseTexture("PageMask");
            this.DrawOrder = 11;

            this.ClapperBoard = new MovableGameComponent(this.GamePage);
            this.ClapperBoard.LoadSpriteSheet("ClapperBoard", 480, 500, 240, 250);
            this.ClapperBoard.Rotation = InitialRotation;

            this.ClapperBoardForeground = new MovableGameComponent(this.GamePage);
            this.ClapperBoardForeground.LoadBaseTexture("PauseForeground");
            this.ClapperBoardForeground.Rotation = InitialRotation;

            LargeFont = this.GamePage.ContentManager.Load<SpriteFont>("Fonts/OrangeLET_large");
            MediumFont = this.GamePage.ContentManager.Load<SpriteFont>("Fonts/OrangeLET");

            if (ButtonTexture == null)
            {
                ButtonTexture = this.GamePage.ContentManager.Load<Texture2D>("Buttons");
            }
            // All three buttons cut 480×120 regions from one texture, one below the next at Y
            // offsets 0, 120 and 240.
            this.ResumeButton = new Button(this.GamePage, ButtonTexture, 480, 120, 0 * 480, 0, onResumeButtonClick);
            this.RestartButton = new Button(this.GamePage, ButtonTexture, 480, 120, 0 * 480, 120, onRestartButtonClick);
            this.QuitButton = new Button(this.GamePage, ButtonTexture, 480, 120, 0 * 480, 240, onQuitButtonClick);
        }

        public void Show()
        {
            // The level, score and high score are captured once per Show, so the text does not
            // change while the panel stays open.
            this.LevelText = "Level " + CoreLogic.CurrentGameLevel.Level.ToString();
            this.NewScore = CoreLogic.CurrentGameLevel.Score;
            this.HighScore = this.App.ClassicLocalHighScore;
            this.GamePage.NonStopComponentsPost.Add(this);

            this.SetPosition((float)this.GamePage.ScreenWidth / 2f, (float)this.GamePage.ScreenHeight / 2f);
            // The mask fades in over the same duration as the board drop and the button slides, so
            // all of them finish together.
            this.Fade(0, Color.White.A, Global.PausePanelMovementDuration);

            this.ClapperBoard.Rotation = InitialRotation;
            // The board starts half a screen height above the top edge and drops to y = 220.
            this.ClapperBoard.SetPosition((float)this.GamePage.ScreenWidth / 2f, -(float)this.GamePage.ScreenHeight / 2f);
            this.ClapperBoard.MoveTo((float)this.GamePage.ScreenWidth / 2f, 220, Global.PausePanelMovementDuration);
            this.ClapperBoardForeground.SetPosition((float)this.GamePage.ScreenWidth / 2f, -(float)this.GamePage.ScreenHeight / 2f);
            this.ClapperBoardForeground.MoveTo((float)this.GamePage.ScreenWidth / 2f, 220, Global.PausePanelMovementDuration);

            this.GamePage.NonStopComponentsPost.Add(this.ResumeButton);
            // Resume and Quit start half a screen width to the left and Restart starts half a
            // width to the right, and each one moves a full width. With a width of 480, Resume
            // goes from x -240 to 240, the screen centre.
            this.ResumeButton.SetPosition(-(float)this.GamePage.ScreenWidth / 2, 480);
            // Each button starts listening only in its slide's completion callback, so it cannot
            // react while it is still moving in.
            this.ResumeButton.MoveBy((float)this.GamePage.ScreenWidth, 0, Global.PausePanelMovementDuration, (sender) => { this.ResumeButton.StartListening(); });
            this.GamePage.NonStopComponentsPost.Add(this.RestartButton);
            this.RestartButton.SetPosition((float)this.GamePage.ScreenWidth * 3 / 2, 600);
            this.RestartButton.MoveBy(-(float)this.GamePage.ScreenWidth, 0, Global.PausePanelMovementDuration, (sender) => { this.RestartButton.StartListening(); });
            this.GamePage.NonStopComponentsPost.Add(this.QuitButton);
            this.QuitButton.SetPosition(-(float)this.GamePage.ScreenWidth / 2, 720);
            this.QuitButton.MoveBy((float)this.GamePage.ScreenWidth, 0, Global.PausePanelMovementDuration, (sender) => { this.QuitButton.StartListening(); });

            this.IsShown = true;
        }

        /// <summary>
        /// Hiding is not finished when this returns: the clap plays first, and Update_Clapping
        /// later calls ContinueHiding, which uses the stored onHide.
        /// </summary>
        public void Hide(Action onHide)
        {
            GestureHelper.DumpGestures();
            this.ResumeButton.StopListening();
            this.RestartButton.StopListening();
            this.QuitButton.StopListening();

            // Clap only sets state, and ContinueHiding runs from a later Update, so storing onHide
            // after this call still comes before that callback can read it.
            this.Clap();

            this.OnHide = onHide;
        }

        private void ContinueHiding()
        {
            this.Fade(Color.White.A, 0, Global.PausePanelMovementDuration, false, (sender) =>
            {
                //before remove, all the children components should have finished transition. Otherwise they might not be removed
                this.GamePage.NonStopComponentsPost.Remove(this);
                if (this.OnHide != null)
                {
                    this.OnHide();
                }
            });
            // The board and foreground go back to where Show started them, half a screen above the
            // top.
            this.ClapperBoard.MoveTo((float)this.GamePage.ScreenWidth / 2f, -(float)this.GamePage.ScreenHeight / 2f, Global.PausePanelMovementDuration, (sender) => { });
            this.ClapperBoardForeground.MoveTo((float)this.GamePage.ScreenWidth / 2f, -(float)this.GamePage.ScreenHeight / 2f, Global.PausePanelMovementDuration);
            // Each button slides out the way it came in and removes itself from
            // NonStopComponentsPost when its move completes.
            this.ResumeButton.MoveBy(-(float)this.GamePage.ScreenWidth, 0, Global.PausePanelMovementDuration, (sender) => { var component = sender as GameComponent; this.GamePage.NonStopComponentsPost.Remove(component); });
            this.RestartButton.MoveBy((float)this.GamePage.ScreenWidth, 0, Global.PausePanelMovementDuration, (sender) => { var component = sender as GameComponent; this.GamePage.NonStopComponentsPost.Remove(component); });
            this.QuitButton.MoveBy(-(float)this.GamePage.ScreenWidth, 0, Global.PausePanelMovementDuration, (sender) => { var component = sender as GameComponent; this.GamePage.NonStopComponentsPost.Remove(component); });

            // Cleared as soon as the exit animation starts, not when it ends.
            this.IsShown = false;
        }

        /// <summary>
        /// No animation, and onHide is not called. The panel and its buttons are removed from
        /// NonStopComponentsPost.
        /// </summary>
        public void HideImmediately()
        {
            GestureHelper.DumpGestures();
            this.GamePage.NonStopComponentsPost.Remove(this);
            this.ResumeButton.StopListening();
            this.GamePage.NonStopComponentsPost.Remove(this.ResumeButton);
            this.RestartButton.StopListening();
            this.GamePage.NonStopComponentsPost.Remove(this.RestartButton);
            this.QuitButton.StopListening();
            this.GamePage.NonStopComponentsPost.Remove(this.QuitButton);

            // The board and foreground need no removal here because they live only inside this
            // panel.
            this.IsShown = false;
        }

        public override void Update(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            this.ClapperBoard.Update(elapsedTime, totalTime);
            this.ClapperBoardForeground.Update(elapsedTime, totalTime);

            // Runs after the board's own update, so an ongoing clap rotation has already advanced
            // for this frame.
            this.Update_Clapping(elapsedTime, totalTime);

            base.Update(elapsedTime, totalTime);
        }

        public override void Draw(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            // The base call draws the mask first, so the board, the foreground and then the text
            // are layered on top of it.
            base.Draw(elapsedTime, totalTime);
            this.ClapperBoard.Draw(elapsedTime, totalTime);
            this.ClapperBoardForeground.Draw(elapsedTime, totalTime);

            // Each text position is an offset from the board's current position, so the text
            // follows the board as it drops and rises. It uses the fixed InitialRotation, so the
            // text does not turn during the clap rotation.
            this.GamePage.SpriteBatch.DrawString(MediumFont, this.LevelText, this.ClapperBoard.Position + this.LevelOffset, this.ScoreColor, InitialRotation, this.ComponentOrigin, 1, SpriteEffects.None, 0);
            this.GamePage.SpriteBatch.DrawString(MediumFont, this.NewScore.ToString(), this.ClapperBoard.Position + this.NewScoreOffset, this.ScoreColor, InitialRotation, this.ComponentOrigin, 1, SpriteEffects.None, 0);
            this.GamePage.SpriteBatch.DrawString(MediumFont, this.HighScore.ToString(), this.ClapperBoard.Position + this.HighScoreOffset, this.ScoreColor, InitialRotation, this.ComponentOrigin, 1, SpriteEffects.None, 0);
        }
        #region Clapping
        private bool Clapping = false;
        private TimeSpan ClapperBoardClappingTime = TimeSpan.Zero;
        private void Clap()
        {
            this.Clapping = true;
            this.ClapperBoardClappingTime = TimeSpan.Zero;

            // Moves the board's source rectangle to X 480 for the clap; Update_Clapping resets it
            // to 0 when the clap ends.
            this.ClapperBoard.SourceRectangle.X = 480;
            // Rotates by 5 over 0.1 s, then by -5 over 0.2 s in the completion callback, for a
            // quick snap followed by a slower return.
            this.ClapperBoard.Rotate(5, TimeSpan.FromSeconds(0.1), true, (sender) =>
            {
                (sender as MovableGameComponent).Rotate(-5, TimeSpan.FromSeconds(0.2), true);
            });
        }

        /// <summary>
        /// Adds up elapsed time while clapping. The frame after the total reaches
        /// ClapperBoardClappingDuration resets the frame and state and then continues hiding, so
        /// ContinueHiding runs exactly once per clap.
        /// </summary>
        private void Update_Clapping(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            if (this.Clapping)//If state is Clapping
            {
                if (this.ClapperBoardClappingTime < Global.ClapperBoardClappingDuration)
                {
                    this.ClapperBoardClappingTime += elapsedTime;
                }
                else
                {
                    this.ClapperBoard.SourceRectangle.X = 0;
                    this.Clapping = false;
                    this.ClapperBoardClappingTime = TimeSpan.Zero;

                    this.ContinueHiding();
                }
            }
        }
        #endregion Clapping
    }
}
