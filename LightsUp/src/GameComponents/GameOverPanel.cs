/*
 * Runs the game-over screen. A page mask fades in, a tilted clapperboard slides down from above to
 * show the level, the score and the local high score, and three buttons slide in from the sides.
 * Show submits the score, reads the level results and adds the panel and its buttons to the page's
 * NonStopComponentsPost list. Hide switches the buttons off and starts a clap. Once the clap
 * duration passes, Update_ClapperBoard calls ContinueHiding, which slides everything out, removes
 * each piece as its animation ends and then runs the onHide callback. HideImmediately removes
 * everything without animation.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

using GameInfrastructure;
using GameComponent = GameInfrastructure.GameComponent;

namespace LightsUp.GameComponents
{
    public class GameOverPanel : MovableGameComponent
    {
        #region Fields
        /// <summary>
        /// True from the end of Show until ContinueHiding starts the slide-out or HideImmediately
        /// runs; it stays true during the clap.
        /// </summary>
        public bool IsShown;

        /// <summary>
        /// The clapperboard pieces are never added to the page's list, so this panel updates and
        /// draws them itself.
        /// </summary>
        MovableGameComponent ClapperBoard;
        MovableGameComponent ClapperBoardForeground;

        // Button Fields
        Texture2D ButtonTexture;
        Button LeaderboardButton;
        Button RestartButton;
        Button QuitButton;

        /// <summary>
        /// Minus 3 degrees in radians, about -0.052. Both board pieces and all three text lines use
        /// it, so the text tilts with the board.
        /// </summary>
        float InitialRotation = -3 * (float)Math.PI / 180;
        Vector2 ComponentOrigin = Vector2.Zero;

        SpriteFont LargeFont;
        SpriteFont MediumFont;

        string LevelText = "Level XXX";
        /// <summary>
        /// The text offsets are relative to ClapperBoard.Position, so the labels move with the
        /// board as it slides.
        /// </summary>
        Vector2 LevelOffset = new Vector2(-50, 0);

        Color LabelColor = Color.White;
        Color ScoreColor = Color.Orange;

        long NewScore;
        Vector2 NewScoreOffset = new Vector2(35, 80);
        long HighScore;
        Vector2 HighScoreOffset = new Vector2(35, 120);

        /// <summary>
        /// Stored by Hide and run only once the panel's fade-out in ContinueHiding has finished.
        /// </summary>
        Action OnHide;

        #region Clapping Fields
        /// <summary>
        /// Set by Clap; while it is true, Update_ClapperBoard counts up to the clap duration before
        /// the slide-out begins.
        /// </summary>
        bool Clapping;
        TimeSpan ClapperBoardClappingTime = TimeSpan.Zero;
        #endregion

        #region App Property
        App App
        {
            get { return Application.Current as App; }
        }
        #endregion

        #endregion
        #region Constructors
        public GameOverPanel(IGamePage gamePage, Action<object> onLeaderBoardClick, Action<object> onRestartButtonClick, Action<object> onQuitButtonClick)
            : base(gamePage)
        {
            this.LoadBaseTexture("PageMask");
            this.DrawOrder = Global.LEVEL_END_DRAW_ORDER;

            ClapperBoard = new MovableGameComponent(this.GamePage);
            // Clap sets SourceRectangle.X to 480 for the clapped image, and Update_ClapperBoard
            // sets it back to 0 afterwards.
            ClapperBoard.LoadSpriteSheet("ClapperBoard", 480, 500, 240, 250);
            ClapperBoard.Rotation = this.InitialRotation;

            ClapperBoardForeground = new MovableGameComponent(this.GamePage);
            ClapperBoardForeground.LoadBaseTexture("GameOverForeground");
            ClapperBoardForeground.Rotation = this.InitialRotation;

            LargeFont = this.GamePage.ContentManager.Load<SpriteFont>("Fonts/OrangeLET_large");
            MediumFont = this.GamePage.ContentManager.Load<SpriteFont>("Fonts/OrangeLET");

            if (ButtonTexture == null)
                ButtonTexture = this.GamePage.ContentManager.Load<Texture2D>("Buttons");

            // LeaderboardButton
            LeaderboardButton = new Button(this.GamePage, ButtonTexture, 480, 120, 0 * 480, 4 * 120, onLeaderBoardClick);

            // RestartButton
            RestartButton = new Button(this.GamePage, ButtonTexture, 480, 120, 0 * 480, 1 * 120, onRestartButtonClick);

            // QuitButton
            QuitButton = new Button(this.GamePage, ButtonTexture, 480, 120, 0 * 480, 3 * 120, onQuitButtonClick);
        }
        #endregion

        public void Show()
        {
            // The score is submitted before any text is set, and it is read from CurrentGameLevel
            // at the moment Show is called.
            App.SubmitLeaderboard(GameLogics.CoreLogic.CurrentGameLevel.Score);

            LevelText = "Level " + GameLogics.CoreLogic.CurrentGameLevel.Level;
            NewScore = GameLogics.CoreLogic.CurrentGameLevel.Score;
            HighScore = App.ClassicLocalHighScore;

            // The panel removes itself from this list in the fade-out callback of ContinueHiding,
            // or at once in HideImmediately.
            this.GamePage.NonStopComponentsPost.Add(this);
            // The mask is centred on the screen and fades from 0 to 255 over the same duration as
            // the slides.
            this.SetPosition((float)GamePage.ScreenWidth / 2, (float)GamePage.ScreenHeight / 2);
            this.Fade(0, 255, Global.PausePanelMovementDuration, false);

            // The board starts half a screen height above the top and moves to y = 220; on a 480
            // by 800 screen that is from (240, -400) to (240, 220).
            ClapperBoard.SetPosition((float)GamePage.ScreenWidth / 2, -(float)GamePage.ScreenHeight / 2);
            ClapperBoard.MoveTo((float)GamePage.ScreenWidth / 2, 220, Global.PausePanelMovementDuration);
            ClapperBoardForeground.SetPosition((float)GamePage.ScreenWidth / 2, -(float)GamePage.ScreenHeight / 2);
            ClapperBoardForeground.MoveTo((float)GamePage.ScreenWidth / 2, 220, Global.PausePanelMovementDuration);

            this.GamePage.NonStopComponentsPost.Add(LeaderboardButton);
            // Leaderboard and Quit start half a screen width to the left and move right by one
            // width, while Restart starts at 1.5 widths and moves left. All three end centred, in
            // rows at y = 480, 600 and 720.
            LeaderboardButton.SetPosition(-(float)GamePage.ScreenWidth / 2, 4 * 120);
            LeaderboardButton.MoveBy((float)GamePage.ScreenWidth, 0, Global.PausePanelMovementDuration,
            delegate(object sender)
            {
                // Each button starts listening only when its own slide-in completes.
                LeaderboardButton.StartListening();
            }
            );

            this.GamePage.NonStopComponentsPost.Add(RestartButton);
            RestartButton.SetPosition((float)GamePage.ScreenWidth * 3 / 2, 5 * 120);
            RestartButton.MoveBy(-(float)GamePage.ScreenWidth, 0, Global.PausePanelMovementDuration,
            delegate(object sender)
            {
                RestartButton.StartListening();
            }
            );

            this.GamePage.NonStopComponentsPost.Add(QuitButton);
            QuitButton.SetPosition(-(float)GamePage.ScreenWidth / 2, 6 * 120);
            QuitButton.MoveBy((float)GamePage.ScreenWidth, 0, Global.PausePanelMovementDuration,
            delegate(object sender)
            {
                QuitButton.StartListening();
            }
            );

            IsShown = true;
        }

        /// <summary>
        /// Hide moves nothing itself. ContinueHiding is reached from Update_ClapperBoard, so the
        /// panel must still be in the update list, where Show put it, for the hide to complete.
        /// </summary>
        public void Hide(Action onHide)
        {
            GestureHelper.DumpGestures();

            LeaderboardButton.StopListening();
            RestartButton.StopListening();
            QuitButton.StopListening();

            Clap();

            // Assigning OnHide after Clap works because ContinueHiding runs on a later Update, not
            // inside Clap.
            this.OnHide = onHide;
        }

        /// <summary>
        /// Reverses Show: the mask fades from 255 to 0, the board pieces move back above the
        /// screen, and each button slides out the way it came in.
        /// </summary>
        void ContinueHiding()
        {
            this.Fade(255, 0, Global.PausePanelMovementDuration, false,
            delegate(object sender)
            {
                // The panel removes itself before calling OnHide, so the callback runs after the
                // panel has left the list.
                this.GamePage.NonStopComponentsPost.Remove(this);
                if (OnHide != null)
                    OnHide();
            }
            );

            ClapperBoard.MoveTo((float)GamePage.ScreenWidth / 2, -(float)GamePage.ScreenHeight / 2, Global.PausePanelMovementDuration,
            delegate(object sender1)
            {
            }
            );
            ClapperBoardForeground.MoveTo((float)GamePage.ScreenWidth / 2, -(float)GamePage.ScreenHeight / 2, Global.PausePanelMovementDuration);

            LeaderboardButton.MoveBy(-(float)GamePage.ScreenWidth, 0, Global.PausePanelMovementDuration,
            delegate(object sender1)
            {
                // Each callback removes the button that finished moving, passed in as the sender,
                // from the page's list.
                var component = sender1 as GameComponent;
                this.GamePage.NonStopComponentsPost.Remove(component);
            }
            );

            RestartButton.MoveBy((float)GamePage.ScreenWidth, 0, Global.PausePanelMovementDuration,
            delegate(object sender1)
            {
                var component = sender1 as GameComponent;
                this.GamePage.NonStopComponentsPost.Remove(component);
            }
            );

            QuitButton.MoveBy(-(float)GamePage.ScreenWidth, 0, Global.PausePanelMovementDuration,
            delegate(object sender1)
            {
                var component = sender1 as GameComponent;
                this.GamePage.NonStopComponentsPost.Remove(component);
            }
            );

            // IsShown turns false as soon as the slide-out starts, not when it ends.
            IsShown = false;
        }

        /// <summary>
        /// Removes the panel and its buttons at once, with no animation and no clap, and never
        /// runs an onHide callback.
        /// </summary>
        public void HideImmediately()
        {
            GestureHelper.DumpGestures();
            this.GamePage.NonStopComponentsPost.Remove(this);

            LeaderboardButton.StopListening();
            this.GamePage.NonStopComponentsPost.Remove(LeaderboardButton);

            RestartButton.StopListening();
            this.GamePage.NonStopComponentsPost.Remove(RestartButton);

            QuitButton.StopListening();
            this.GamePage.NonStopComponentsPost.Remove(QuitButton);

            IsShown = false;
        }

        #region Public Methods
        public override void Update(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            // The board pieces are updated before the clap timer, which can start ContinueHiding
            // in this same frame.
            ClapperBoard.Update(elapsedTime, totalTime);
            ClapperBoardForeground.Update(elapsedTime, totalTime);

            Update_ClapperBoard(elapsedTime, totalTime);

            base.Update(elapsedTime, totalTime);
        }

        public override void Draw(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            // The base draws the page mask first, so the board and the text appear over it.
            base.Draw(elapsedTime, totalTime);

            ClapperBoard.Draw(elapsedTime, totalTime);
            ClapperBoardForeground.Draw(elapsedTime, totalTime);

            // With a zero origin, each string rotates around its top-left corner, placed at the
            // board position plus the offset.
            this.GamePage.SpriteBatch.DrawString(MediumFont, LevelText, (ClapperBoard.Position + LevelOffset), ScoreColor, InitialRotation, ComponentOrigin, 1, SpriteEffects.None, 0);

            this.GamePage.SpriteBatch.DrawString(MediumFont, NewScore.ToString(), (ClapperBoard.Position + NewScoreOffset), ScoreColor, InitialRotation, ComponentOrigin, 1, SpriteEffects.None, 0);
            this.GamePage.SpriteBatch.DrawString(MediumFont, HighScore.ToString(), (ClapperBoard.Position + HighScoreOffset), ScoreColor, InitialRotation, ComponentOrigin, 1, SpriteEffects.None, 0);
        }
        #endregion

        #region Clapping
        /// <summary>
        /// Switches to the clapped image, then tilts the board by 6 and back by -6, each step
        /// taking 0.1 s.
        /// </summary>
        void Clap()
        {
            this.Clapping = true;
            ClapperBoardClappingTime = TimeSpan.Zero;
            ClapperBoard.SourceRectangle.X = 480;

            ClapperBoard.Rotate(6, TimeSpan.FromSeconds(0.1), true,
            delegate(object sender1)
            {
                var component = sender1 as MovableGameComponent;
                component.Rotate(-6, TimeSpan.FromSeconds(0.1), true);
            }
            );
        }

        void Update_ClapperBoard(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            if (Clapping)
            {
                // The frame that reaches the duration adds no elapsed time; it restores the image,
                // clears the timer and starts ContinueHiding exactly once.
                if (ClapperBoardClappingTime < Global.ClapperBoardClappingDuration)
                {
                    ClapperBoardClappingTime += elapsedTime;
                }
                else
                {

                    ClapperBoard.SourceRectangle.X = 0;
                    Clapping = false;
                    ClapperBoardClappingTime = TimeSpan.Zero;
                    ContinueHiding();
                }
            }
        }
        #endregion
    }
}
