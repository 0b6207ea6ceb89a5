/*
 * Trails gold sparkles from the component's position. While Visible is true, each Update emits
 * five particles at the current position. The effect is updated and drawn every frame whatever
 * Visible is, so existing sparkles fade out after emission stops. The three textures are loaded
 * once into a static list that every instance shares.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameInfrastructure;

namespace LightsUp.GameComponents
{
    public class Twinkle : MovableGameComponent
    {
#pragma warning disable 0649, 0169
        /// <summary>
        /// Declares its own Visible, which hides the inherited one; here it only switches emission
        /// on or off, and Draw checks neither.
        /// </summary>
        public bool Visible;

        MicroStar.ParticleEffect _ParticleEffect = new MicroStar.ParticleEffect();

        /// <summary>
        /// Static, so only the first Twinkle loads the textures from content.
        /// </summary>
        static List<Texture2D> GoldTwinkleTextures = new List<Texture2D>();
#pragma warning restore 0649, 0169

        #region Constructors
        public Twinkle(IGamePage gamePage, GiftType giftType)
            : base(gamePage)
        {
            _ParticleEffect.ParticleLifespan = 500;
            _ParticleEffect.MaxParticles = 500;

            if (GoldTwinkleTextures.Count == 0)
            {
                for (int i = 1; i <= 3; i++)
                {
                    Texture2D texture = this.GamePage.ContentManager.Load<Texture2D>("Twinkle" + i);
                    GoldTwinkleTextures.Add(texture);
                }
            }

            foreach (Texture2D texture in GoldTwinkleTextures)
            {
                _ParticleEffect.Textures.Add(texture);
            }

            _ParticleEffect.Modifiers.Add(new MicroStar.AlphaAgeTransform() { FadeIn = false });
            // A gravity of 50, compared with Flame's 9, makes these sparkles fall much faster.
            _ParticleEffect.Modifiers.Add(new MicroStar.DirectionalPull() { Gravity = new Vector2(0, 50) });
            // Each emit spawns five particles within a 10 by 10 area.
            _ParticleEffect.Emitter = new MicroStar.RectEmitter() { EmitAmount = 5, Width = 10, Height = 10 };
            _ParticleEffect.Emitter.Force.ParticleSpeed = 7f;

            _ParticleEffect.LoadContent();

            this.DrawOrder = Global.SPARKLE_DRAW_ORDER;
        }
        #endregion

        #region Public Method
        public void ZeroPosition()
        {
            this.SetPosition(0, 0);
        }
        #endregion

        #region Public Methods
        public override void Update(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            if (Visible)
            {
                _ParticleEffect.Emit(totalTime, this.Position);
            }
            // The effect is updated even when not visible, so particles already alive finish their
            // lifespan.
            _ParticleEffect.Update(totalTime, elapsedTime);

            base.Update(elapsedTime, totalTime);
        }

        public override void Draw(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            // Draws whether or not the component is visible, so fading particles stay on screen.
            _ParticleEffect.Draw(this.GamePage.SpriteBatch);
        }
        #endregion
    }
}
