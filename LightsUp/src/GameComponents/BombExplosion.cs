using System;
using Microsoft.Xna.Framework;
using GameInfrastructure;

namespace LightsUp.GameComponents
{
    /// <summary>
    /// The blast played over a bomb's cell while its row and column burn. It joins the page's
    /// components for one run of its frames and leaves them when they end; the game does not wait
    /// for it. One instance serves every bomb of a game.
    /// </summary>
    public class BombExplosion : MovableGameComponent
    {
        #region Fields
        /// <summary>
        /// The "BombExplosion" strip holds FRAME_COUNT frames of BOMB_WIDTH by BOMB_HEIGHT in one
        /// row. The frames together last about BOMBING_DURATION, as long as the cells take to burn.
        /// </summary>
        const string TEXTURE_NAME = "BombExplosion";
        const int FRAME_COUNT = 8;
        #endregion

        #region Constructors
        public BombExplosion(IGamePage gamePage)
            : base(gamePage)
        {
            this.DrawOrder = Global.BOMB_EXPLOSION_DRAW_ORDER;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Starts the blast from its first frame over the bomb's cell, the cell whose row and
        /// column CoreLogic.BombExplode burns. A blast still playing starts over at the new place.
        /// </summary>
        public void Show(Gift bomb)
        {
            int millisecondsForEachFrame = (int)(Global.BOMBING_DURATION.TotalMilliseconds / FRAME_COUNT);
            LoadAnimation(TEXTURE_NAME, bomb.WhereItShouldBe,
                Global.BOMB_WIDTH, Global.BOMB_HEIGHT, FRAME_COUNT, millisecondsForEachFrame,
                Color.White, 1f, false);

            // Removed first, because Add would list it twice.
            GamePage.Components.Remove(this);
            GamePage.Components.Add(this);
        }
        #endregion

        #region Update and Draw
        public override void Update(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            base.Update(elapsedTime, totalTime);

            // A strip that is not looping stops after its last frame.
            if (CurrentAnimation != null && !CurrentAnimation.Active)
            {
                GamePage.Components.Remove(this);
            }
        }
        #endregion
    }
}
