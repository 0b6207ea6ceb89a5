/*
 * Shows a short burst of sparks on the sides of a bubble that connect to other bubbles. Four
 * particle effects, one per side, share three spark textures that are loaded once into a static
 * list. Flash chooses the sides and their edge points and restarts the timer. Update emits on the
 * chosen sides for the first 0.1 s, keeps advancing all four effects until 1 s has passed, and
 * then hides the component. Draw renders the effects while the component is visible.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameInfrastructure;

namespace LightsUp.GameComponents
{
    public class Flame : MovableGameComponent
    {
#pragma warning disable 0649, 0169
        MicroStar.ParticleEffect particleEffect_Top;
        MicroStar.ParticleEffect particleEffect_Bottom;
        MicroStar.ParticleEffect particleEffect_Left;
        MicroStar.ParticleEffect particleEffect_Right;

        /// <summary>
        /// Static, so the first Flame loads the three textures from content and every later Flame
        /// reuses them.
        /// </summary>
        static List<Texture2D> FlameTextures = new List<Texture2D>();

        bool top_flashing;
        bool bottom_flashing;
        bool left_flashing;
        bool right_flashing;

        Vector2 position_Top;
        Vector2 position_Bottom;
        Vector2 position_Left;
        Vector2 position_Right;

        bool Flashing;
        /// <summary>
        /// The total lifetime is longer than the 0.1 s emission window, so sparks keep moving and
        /// fading for about 0.9 s after emission stops.
        /// </summary>
        TimeSpan FLASH_TOTAL_DURATION = TimeSpan.FromSeconds(1);
        TimeSpan FLASH_DURATION = TimeSpan.FromSeconds(0.1);
        TimeSpan FlashTimeSpan = TimeSpan.Zero;
        #pragma warning restore 0649, 0169

        public Flame(IGamePage gamePage)
            : base(gamePage)
        {
            this.DrawOrder = Global.SPARKLE_DRAW_ORDER;

            particleEffect_Top = GetParticleEffect();
            particleEffect_Bottom = GetParticleEffect();
            particleEffect_Left = GetParticleEffect();
            particleEffect_Right = GetParticleEffect();
        }

        #region Private Methods
        /// <summary>
        /// Each call builds a separate effect with its own emitter, so the four sides emit and age
        /// independently.
        /// </summary>
        MicroStar.ParticleEffect GetParticleEffect()
        {
            MicroStar.ParticleEffect particleEffect = new MicroStar.ParticleEffect();

            particleEffect.ParticleLifespan = 800;
            particleEffect.MaxParticles = 50;


            // Only the first call ever made loads the textures; later calls, in this or any other
            // Flame, take them from the list.
            if (FlameTextures.Count == 0)
            {
                for (int i = 1; i <= 3; i++)
                {
                    Texture2D texture = this.GamePage.ContentManager.Load<Texture2D>("Spark" + i);
                    FlameTextures.Add(texture);
                }
            }

            foreach (Texture2D texture in FlameTextures)
            {
                particleEffect.Textures.Add(texture);
            }
            particleEffect.Modifiers.Add(new MicroStar.AlphaAgeTransform() { FadeIn = false });
            // Positive Y points down on screen, so the sparks fall.
            particleEffect.Modifiers.Add(new MicroStar.DirectionalPull() { Gravity = new Vector2(0, 9) });
            // Each Emit call spawns three particles spread over a 24 by 24 area around the given
            // point.
            particleEffect.Emitter = new MicroStar.RectEmitter() { EmitAmount = 3, Width = 24, Height = 24 };
            particleEffect.Emitter.Force.ParticleSpeed = 2f;

            particleEffect.LoadContent();

            return particleEffect;
        }
        #endregion

        #region Public Methods
        public override void Update(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            // FlashTimeSpan only advances inside the Visible block below, so the emission window
            // relies on Visible staying true; Flash sets both.
            if (Flashing)
            {
                // At 60 frames a second, about six frames emit before FlashTimeSpan reaches 0.1 s.
                if (FlashTimeSpan < FLASH_DURATION)
                {
                    if (top_flashing)
                        particleEffect_Top.Emit(totalTime, position_Top);
                    if (bottom_flashing)
                        particleEffect_Bottom.Emit(totalTime, position_Bottom);
                    if (left_flashing)
                        particleEffect_Left.Emit(totalTime, position_Left);
                    if (right_flashing)
                        particleEffect_Right.Emit(totalTime, position_Right);
                }
                else
                {
                    this.Flashing = false;
                }
            }

            if (Visible)
            {
                // Particles keep updating after emission ends; once the 1 s total passes, the
                // component hides and stops updating its effects.
                if (FlashTimeSpan < FLASH_TOTAL_DURATION)
                {
                    FlashTimeSpan += elapsedTime;

                    particleEffect_Top.Update(totalTime, elapsedTime);
                    particleEffect_Bottom.Update(totalTime, elapsedTime);
                    particleEffect_Left.Update(totalTime, elapsedTime);
                    particleEffect_Right.Update(totalTime, elapsedTime);
                }
                else
                {
                    this.Visible = false;
                }
            }


            base.Update(elapsedTime, totalTime);
        }

        public override void Draw(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            if (Visible)
            {
                particleEffect_Top.Draw(this.GamePage.SpriteBatch);
                particleEffect_Bottom.Draw(this.GamePage.SpriteBatch);
                particleEffect_Left.Draw(this.GamePage.SpriteBatch);
                particleEffect_Right.Draw(this.GamePage.SpriteBatch);
            }
        }

        /// <summary>
        /// A bubble in the Normal state gets no flash, and any flash already running is left as it
        /// was.
        /// </summary>
        public void Flash(Bubble bubble)
        {
            if (bubble.State == CellState.Normal)
            {
                return;
            }

            // All sides are cleared first, so a side that flashed last time does not carry over
            // into this flash.
            this.top_flashing = false;
            this.bottom_flashing = false;
            this.left_flashing = false;
            this.right_flashing = false;

            // Each point sits on the middle of a bubble edge. For example, a bubble at (100, 200)
            // with a height of 60 puts the top point at (100, 170).
            if (bubble.TopConnectedBubble != null)
            {
                this.position_Top = new Vector2(bubble.Position.X,
                     bubble.Position.Y - bubble.Height / 2);
                this.top_flashing = true;
            }

            if (bubble.BottomConnectedBubble != null)
            {
                this.position_Bottom = new Vector2(bubble.Position.X,
                    bubble.Position.Y + bubble.Height / 2);
                this.bottom_flashing = true;
            }

            // A bubble in column 0 that has LeftAntenna also flashes on its left, even without a
            // left neighbour.
            if ((bubble.LeftConnectedBubble != null)
                || ((bubble.Board_X == 0) && (bubble.LeftAntenna)))
            {
                this.position_Left = new Vector2(bubble.Position.X - bubble.Width / 2,
                    bubble.Position.Y);
                this.left_flashing = true;
            }

            // Likewise, a bubble in column 4 that has RightAntenna flashes on its right without a
            // right neighbour.
            if ((bubble.RightConnectedBubble != null)
                || ((bubble.Board_X == 4) && (bubble.RightAntenna)))
            {
                this.position_Right = new Vector2(bubble.Position.X + bubble.Width / 2,
                    bubble.Position.Y);
                this.right_flashing = true;
            }

            // Resetting the timer and setting both flags restarts the whole sequence, even if an
            // earlier flash is still running.
            this.SetPosition(bubble.Position);
            this.FlashTimeSpan = TimeSpan.Zero;
            this.Flashing = true;
            this.Visible = true;
        }
        #endregion
    }
}
