/*
 * Builds the heads-up strip at the top of the game page from CoreLogic's current level, so a level
 * must exist before construction. It owns an animated Score counter, a goal progress bar, a
 * tolerance indicator and a Battery. Drawing layers the background, then the progress bar, then a
 * foreground overlay and the level text; the bar is not registered with the page, so TopBar
 * updates and draws it itself to keep it between the two textures. AddScore keeps the displayed
 * score, the level's stored score and the bar in step.
 */
using GameInfrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LightsUp.GameComponents
{
    public class TopBar : MovableGameComponent
    {
        #region Private property, members

        private string LevelDescription
        {
            get
            {
                return "Level: " + LightsUp.GameLogics.CoreLogic.CurrentGameLevel.Level.ToString();
            }
        }
        /// <summary>
        /// Distance in pixels the bar slides between empty and full progress.
        /// </summary>
        private const float PROGRESS_BAR_WIDTH = 450.0f;
        private Texture2D ForegroundTexture;
        private SpriteFont ScoreFont;
        private Score Score;
        private MovableGameComponent GoalProgressBar;
        private MovableGameComponent Tolerance;
        private Color ScoreColor = Color.White;
        private Vector2 ScorePosition = new Vector2(20, 5);
        private Vector2 TolerancePosition = new Vector2(360, 20);
        private Vector2 LevelDescriptionPosition = new Vector2(20, 35);
        /// <summary>
        /// Each progress change slides the bar over half a second rather than jumping.
        /// </summary>
        private System.TimeSpan ProgressIncrementTimeSpan = System.TimeSpan.FromSeconds(0.5);

        public Battery Battery;

        #endregion

        public TopBar(IGamePage gamePage): base(gamePage)
        {
            // Register the top bar to game page.
            base.GamePage = gamePage;
            base.GamePage.Components.Add(this);
            
            // This top bar is over everything, because we need to show the gift bounce effect above cells.
            DrawOrder = Global.TOP_BAR_DRAW_ORDER;

            InitTopBar();
        }

        #region Public members

        public override void Update(System.TimeSpan elapsedTime, System.TimeSpan totalTime)
        {
            GoalProgressBar.Update(elapsedTime, totalTime);
            base.Update(elapsedTime, totalTime);
        }

        public override void Draw(System.TimeSpan elapsedTime, System.TimeSpan totalTime)
        {
            // Draw the background texture first
            base.Draw(elapsedTime, totalTime);

            // Draw the goal progress bar
            GoalProgressBar.Draw(elapsedTime, totalTime);

            // Draw the foreground.
            GamePage.SpriteBatch.Draw(ForegroundTexture, // texture to draw
                Position, // position to draw
                null, // Source rectangle
                Color.White, // Tint color with alpha value from 0 to 255.
                Rotation, // Object's rotation
                Origin, // origin for transformations
                Scale, // scale for transformation
                Effects, // effects
                LayerDepth);// layer  for ordering

            GamePage.SpriteBatch.DrawString(ScoreFont, LevelDescription, LevelDescriptionPosition, ScoreColor);
        }

        #endregion

        #region Private members

        #region Init methods

        /// <summary>
        /// DrawOrder is already set by the constructor before this runs, which InitScore relies on
        /// to place the score one layer above the bar.
        /// </summary>
        private void InitTopBar()
        {
            // Load the background texture.
            base.LoadBaseTexture("TopBarBackground");

            // Place it on the top centre of the screen.
            SetPosition(base.Width / 2, base.Height / 2);

            // Load the foreground texture resource.
            ForegroundTexture = GamePage.ContentManager.Load<Texture2D>("TopBarForeground");

            InitScore();
            InitProgressBar();
            UpdateProgressBar();
            InitTolerance();
            Battery = new Battery(GamePage);
        }

        #region Score method

        private void InitScore()
        {
            // Set up the score
            ScoreFont = GamePage.ContentManager.Load<SpriteFont>("Fonts/OrangeLET_small");
            // Starts from the level's stored score rather than zero.
            Score = new Score(GamePage, ScoreFont, ScorePosition, LightsUp.GameLogics.CoreLogic.CurrentGameLevel.Score);
            GamePage.Components.Add(Score);
            Score.DrawOrder = DrawOrder + 1;
        }

        public void AddScore(int increment)
        {
            Score.AddScore(increment);
            LightsUp.GameLogics.CoreLogic.CurrentGameLevel.AddScore(increment);

            // Update the progress bar when add the score.
            UpdateProgressBar();
        }

        #endregion

        #region ProgressBar methods

        private void InitProgressBar()
        {
            GoalProgressBar = new MovableGameComponent(GamePage);
            GoalProgressBar.LoadBaseTexture("GameProgressBar");
            // Starts the bar at the empty position, half the screen width minus 450 pixels.
            float ProgressBarX = (float)GamePage.ScreenWidth / 2f - PROGRESS_BAR_WIDTH;
            GoalProgressBar.SetPosition(ProgressBarX, GoalProgressBar.Height / 2);
        }

        public void UpdateProgressBar()
        {
            // The float cast gives a fractional ratio, so 3 of 10 yields 0.3. The bar's X is half
            // the screen width plus 450 times (ratio - 1): on a screen 800 wide, 0 gives -50, 0.3
            // gives 85 and 1 gives 400; anything past the goal is clamped to 400, so the bar never
            // overshoots.
            float Progress = (float)LightsUp.GameLogics.CoreLogic.CurrentGameLevel.Progress / LightsUp.GameLogics.CoreLogic.CurrentGameLevel.Goal;

            float ProgressBarX = (float)GamePage.ScreenWidth / 2f + PROGRESS_BAR_WIDTH * (Progress - 1);
            ProgressBarX = ProgressBarX > (float)GamePage.ScreenWidth / 2f ? (float)GamePage.ScreenWidth / 2f : ProgressBarX;

            GoalProgressBar.MoveTo(ProgressBarX, GoalProgressBar.Position.Y, ProgressIncrementTimeSpan);
        }

        #endregion

        #region Tolerance methods

        private void InitTolerance()
        {
            Tolerance = new MovableGameComponent(GamePage);
            Tolerance.LoadSpriteSheet("Tolerance", 120, 50, 60, 25);
            Tolerance.SetPosition(Global.TOLERANCE_POSITION);
            Tolerance.DrawOrder = 3; // Draw it above everything that can overlap with it.
            GamePage.Components.Add(Tolerance);

            UpdateTolerance();
        }

        public void UpdateTolerance()
        {
            // Each tolerance value selects a 50-pixel-tall sheet row, so a tolerance of 3 shows
            // the row at Y 150; Bug.Escape calls this after decrementing.
            Tolerance.SourceRectangle.Y = LightsUp.GameLogics.CoreLogic.CurrentGameLevel.Tolerance * 50;
        }

        #endregion

        #endregion

        #endregion
    }
}
