/*
 * Plays a level-up interstitial: a full-screen mask fades in while a clapper board and its
 * foreground slide down from above the screen to y = 220, with the new level number drawn on the
 * board. When the board stops it stretches vertically, then claps (a sprite-frame switch plus a
 * short rotate-and-return). After the clapping time elapses, everything fades out and slides back
 * up. The panel updates and draws both board parts itself, and the callback given to Show runs
 * once the fade-out ends and the panel has left the page's non-stop component list.
 */
using System;
using System.Windows;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameInfrastructure;
using LightsUp.GameLogics;

namespace LightsUp.GameComponents
{
    public class LevelUpPanel : MovableGameComponent
    {
        /// <summary>
        /// Shared tilt for both board parts and the level text, -π/60 radians (-3°), so the three
        /// stay aligned.
        /// </summary>
        float InitialRotation = -MathHelper.Pi / 60;
        Vector2 ComponentOrigin = new Vector2(0, 0);
        public bool IsShown = false;
        string LevelText = "Level XXX";
        /// <summary>
        /// Offset of the level text from the clapper board's position; it is added in every Draw,
        /// so the text follows the board as it slides.
        /// </summary>
        Vector2 LevelOffset = new Vector2(-85, 40);

        Color LabelColor = Color.White;
        Color ScoreColor = Color.Orange;

        MovableGameComponent ClapperBoard = null;
        MovableGameComponent ClapperBoardForeground = null;

        SpriteFont LargeFont, MediumFont;
        TimeSpan ClapperBoardClappingTime = TimeSpan.Zero;

        /// <summary>
        /// Callback passed to Show; invoked from the fade-out completion in ContinueHiding.
        /// </summary>
        Action OnHidden = null;

        /// <summary>
        /// Set by Clap and cleared by Update_Clapping once the clapping time has elapsed; while it
        /// is set, the timer grows each frame.
        /// </summary>
        bool Clapping = false;

        public LevelUpPanel(IGamePage gamePage)
            : base(gamePage)
        {
            LoadBaseTexture("PageMask");
            DrawOrder = Global.LEVEL_END_DRAW_ORDER;

            ClapperBoard = new MovableGameComponent(GamePage);
            ClapperBoard.LoadSpriteSheet("ClapperBoard", 480, 500, 240, 250);
            ClapperBoard.Rotation = InitialRotation;

            ClapperBoardForeground = new MovableGameComponent(GamePage);
            ClapperBoardForeground.LoadBaseTexture("LevelUpForeground");
            ClapperBoardForeground.Rotation = InitialRotation;

            LargeFont = GamePage.ContentManager.Load<SpriteFont>("Fonts/OrangeLET_large");
            MediumFont = GamePage.ContentManager.Load<SpriteFont>("Fonts/OrangeLET");
        }

        /// <summary>
        /// Starts the sequence; the rest is chained through completion callbacks: board stops,
        /// height stretch, Clap, timer in Update_Clapping, then ContinueHiding. Only the clapper
        /// board's move carries the callback; the foreground moves with the same duration so both
        /// arrive together.
        /// </summary>
        public void Show(Action complete)
        {
            OnHidden = complete;
            LevelText = "Level " + CoreLogic.CurrentGameLevel.Level;

            // Registering here is what gets the panel updated and drawn; ContinueHiding removes it
            // again.
            GamePage.NonStopComponentsPost.Add(this);
            SetPosition((float)GamePage.ScreenWidth / 2f, (float)GamePage.ScreenHeight / 2f);
            Fade(0, 255, Global.PausePanelMovementDuration);

            // Both parts start half a screen above the top edge, out of view, and drop to y = 220.
            ClapperBoard.SetPosition((float)GamePage.ScreenWidth / 2f, -(float)GamePage.ScreenHeight / 2f);
            ClapperBoard.MoveTo((float)GamePage.ScreenWidth / 2f, 220f, Global.PausePanelMovementDuration,
               ClapperBoard_MovingStopped);

            ClapperBoardForeground.SetPosition((float)GamePage.ScreenWidth / 2f, -(float)GamePage.ScreenHeight / 2f);
            ClapperBoardForeground.MoveTo((float)GamePage.ScreenWidth / 2f, 220f, Global.PausePanelMovementDuration);

            IsShown = true;
        }

        void ClapperBoard_MovingStopped(object sender)
        {
            ClapperBoard.ScaleTransform(1f, 1.1f, Global.LevelUpPanelHaltDuration, true, Clapper_GrowHeightCompleted);
        }

        void Clapper_GrowHeightCompleted(object sender)
        {
            Hide();
        }

        /// <summary>
        /// Hiding begins with the clap; the fade and slide-out wait until Update_Clapping finishes
        /// the clapping time.
        /// </summary>
        void Hide()
        {
            Clap();
        }

        private void ContinueHiding()
        {
            // Page removal and the callback wait for the mask's fade-out; gestures are dumped just
            // before the callback, and only when a callback was given.
            Fade(255, 0, Global.PausePanelMovementDuration, false,
                (sender) =>
                {
                    GamePage.NonStopComponentsPost.Remove(this);
                    if (OnHidden != null)
                    {
                        GestureHelper.DumpGestures();
                        OnHidden();
                    }
                });

            ClapperBoard.MoveTo((float)GamePage.ScreenWidth / 2f, -(float)GamePage.ScreenHeight / 2f, Global.PausePanelMovementDuration, (sender) =>
            {
            });

            ClapperBoardForeground.MoveTo((float)GamePage.ScreenWidth / 2f, -(float)GamePage.ScreenHeight / 2f, Global.PausePanelMovementDuration);

            // Cleared as soon as the exit animations start, not when they finish.
            IsShown = false;
        }

        /// <summary>
        /// The panel drives its board parts here; Update_Clapping runs each frame and ends the clap
        /// once its time is up.
        /// </summary>
        public override void Update(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            ClapperBoard.Update(elapsedTime, totalTime);
            ClapperBoardForeground.Update(elapsedTime, totalTime);
            Update_Clapping(elapsedTime, totalTime);
            base.Update(elapsedTime, totalTime);
        }

        public override void Draw(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            // Order sets the layering: mask first, then board and foreground, with the text on
            // top, rotated about its top-left corner by the board's tilt.
            base.Draw(elapsedTime, totalTime);

            ClapperBoard.Draw(elapsedTime, totalTime);
            ClapperBoardForeground.Draw(elapsedTime, totalTime);
            GamePage.SpriteBatch.DrawString(LargeFont, LevelText, ClapperBoard.Position + LevelOffset, ScoreColor, InitialRotation, ComponentOrigin, 1, SpriteEffects.None, 0);
        }

        void Clap()
        {
            Clapping = true;
            ClapperBoardClappingTime = TimeSpan.Zero;
            // Switches the board's sprite frame for the clap; Update_Clapping sets it back to 0.
            ClapperBoard.SourceRectangle.X = 480;
            // Tilts by 6 over 0.1 s, then tilts back by -6 from the completion callback, so the
            // board ends at its starting rotation.
            ClapperBoard.Rotate(6, TimeSpan.FromSeconds(0.1), true, (sender) =>
            {
                (sender as MovableGameComponent).Rotate(-6, TimeSpan.FromSeconds(0.1), true);
            });
        }

        void Update_Clapping(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            if (Clapping)
            {
                // The strict comparison ends the clap on the first frame after the accumulated
                // time reaches the duration. For example, with a 0.3 s duration and 0.1 s frames,
                // three frames add time and the fourth ends it.
                if (ClapperBoardClappingTime < Global.ClapperBoardClappingDuration)
                    ClapperBoardClappingTime += elapsedTime;
                else
                {
                    ClapperBoard.SourceRectangle.X = 0;
                    Clapping = false;
                    ClapperBoardClappingTime = TimeSpan.Zero;

                    // It's done
                    ContinueHiding();
                }
            }
        }
    }
}
