/*
 * Plays an animation from a sprite strip, a texture whose frames sit side by side in one row, each
 * FrameWidth by FrameHeight pixels. Initialize (or the full constructor) sets the frame layout and
 * timing and activates the animation. Update adds elapsed milliseconds, steps to the next frame
 * when enough time has built up, and recomputes the source rectangle. Draw renders only that
 * rectangle, so it shows the frame chosen at the last Update.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using GameInfrastructure;

namespace GameInfrastructure
{
    public class Animation
    {
        Texture2D spriteStrip;
        public int FrameWidth;
        public int FrameHeight;
        Rectangle sourceRect = new Rectangle();
        Rectangle destinationRect = new Rectangle();
        public float scale = 1f;
        public float rotation;
        int elapsedTime;
        int frameTime;
        int frameCount;
        int currentFrame;
        Color color;
        Vector2 origin = new Vector2(0, 0);
        public bool Active;
        public bool Looping;
        public Vector2 Position;
        private SpriteEffects effects;
        private float layerDepth;

        /// <summary>
        /// Leaves Active false, so Draw renders nothing until Initialize is called.
        /// </summary>
        public Animation()
        {
        }

        public Animation(
            Texture2D texture, Vector2 position,
            int frameWidth, int frameHeight, int frameCount, int millisecondsForEachFrame,
            Color color, float scale, bool looping)
        {
            Initialize(texture, position, frameWidth, frameHeight, frameCount,
                millisecondsForEachFrame, color, scale, looping);
        }

        public void Initialize(Texture2D texture, Vector2 position,
            int frameWidth, int frameHeight, int frameCount, int millisecondsForEachFrame,
            Color color, float scale, bool looping)
        {
            this.color = color;
            this.FrameWidth = frameWidth;
            this.FrameHeight = frameHeight;
            // The origin is the frame's center, so Position marks where that center lands, and
            // rotation and scale pivot about it; integer division gives 16 for a 33-pixel frame.
            this.origin = new Vector2(frameWidth / 2, frameHeight / 2);
            this.frameCount = frameCount;
            this.frameTime = millisecondsForEachFrame;
            this.scale = scale;
            this.Looping = looping;
            this.Position = position;
            this.spriteStrip = texture;
            elapsedTime = 0;
            currentFrame = 0;
            Active = true;
        }

        public void Update(TimeSpan gameTime)
        {
            if (Active == false)
                return;

            // Milliseconds are truncated, so a 16.7 ms frame counts as 16.
            elapsedTime += (int)gameTime.TotalMilliseconds;

            // At most one frame advances per Update, and resetting elapsedTime drops any leftover
            // time; with frameTime 100 and 16 ms updates, the seventh update (112 > 100) advances.
            if (elapsedTime > frameTime)
            {
                currentFrame++;

                // After the last frame the index wraps to 0; a non-looping animation also turns
                // inactive, so Draw stops showing it.
                if (currentFrame == frameCount)
                {
                    currentFrame = 0;
                    if (Looping == false)
                        Active = false;
                }

                elapsedTime = 0;
            }

            // The frame's x offset is its index times FrameWidth, so frame 3 of a 64-wide strip
            // starts at x 192; the row is always the top one.
            sourceRect = new Rectangle(currentFrame * FrameWidth, 0, FrameWidth, FrameHeight);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (Active)
                spriteBatch.Draw(
                spriteStrip,
                Position,
                sourceRect,
                color,
                rotation,
                origin, scale, effects, layerDepth);
        }
    }
}
