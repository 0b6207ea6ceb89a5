/*
 * Draws one decimal digit of the scoreboard as a rolling counter, chained to the next higher
 * digit. AddOne advances the digit, places the new value above the centre line at half height and
 * the old value at the centre, and starts a scroll. Each Update then moves both values down and
 * plays ScrollSound when the new value reaches the centre. When a digit wraps from 9 to 0, it
 * calls AddOne on UpperScore, carrying into the next digit.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace LightsUp.GameComponents
{
    /// <summary>
    /// An element part of the number in the scoreboard
    /// This class itself can draw a number scrolling over at a certain moment
    /// </summary>
    public class ScrollNumber
    {
        /// <summary>
        /// Vertical stops for a digit: entering above, resting at the centre and leaving below.
        /// Each of the two moves spans 47 px.
        /// </summary>
        private static float ScoreUpPosition_Y = -30;
        private static float ScoreCenterPosition_Y = 17;
        private static float ScoreBottomPosition_Y = 64;

        #region Members

        /// <summary>
        /// Number in this scrollnumber
        /// </summary>
        public int InNumber = 0;
        private Vector2 InPosition = new Vector2(0, 0);
        private Vector2 InOrigin = new Vector2(0, 0);
        private Vector2 InScale = new Vector2(1, 0.5f);

        /// <summary>
        /// OutNumber stays one behind InNumber (mod 10), so it shows the value being scrolled away;
        /// a new instance starts already scrolling from 9 to 0.
        /// </summary>
        public int OutNumber = 9;
        private Vector2 OutPosition = new Vector2(0, 0);
        private Vector2 OutOrigin = new Vector2(0, 0);
        private Vector2 OutScale = new Vector2(1, 1);

        public ScrollNumber UpperScore { get; private set; }

        private bool _Scrolling = true;
        /// <summary>
        /// Tell if this scrollNumber is still scrolling
        /// </summary>
        public bool Scrolling
        {
            get
            {
                return _Scrolling;
            }
        }
        public long ScrollDurationMilliseconds = 300;

        public SoundEffectInstance ScrollSound;

        #endregion

        #region Ctors

        /// <summary>
        /// Ctor, to state which one this scrollNumber draws, and what's position target
        /// </summary>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        public ScrollNumber(float offsetX, float offsetY, ScrollNumber upperScore)
        {
            InPosition.X = offsetX;
            InPosition.Y = ScoreUpPosition_Y;

            OutPosition.X = offsetX;
            OutPosition.Y = ScoreCenterPosition_Y;

            UpperScore = upperScore;
        }

        #endregion

        #region Update & Draw

        public void Update(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            if (_Scrolling == false) return;

            // Both digits move 47 px per ScrollDurationMilliseconds; e.g. a 16 ms frame at 300 ms
            // moves each about 2.5 px. The incoming digit's height scale grows from 0.5 by 0.7 per
            // duration and is capped at 1, while the outgoing one shrinks without a floor.
            if (InPosition.Y < ScoreCenterPosition_Y)
            {
                // Position
                InPosition.Y += (ScoreCenterPosition_Y - ScoreUpPosition_Y) * (float)(elapsedTime.TotalMilliseconds / ScrollDurationMilliseconds);
                OutPosition.Y += (ScoreBottomPosition_Y - ScoreCenterPosition_Y) * (float)(elapsedTime.TotalMilliseconds / ScrollDurationMilliseconds);

                // Scale
                InScale.Y += 0.7f * (float)(elapsedTime.TotalMilliseconds / ScrollDurationMilliseconds);
                if (InScale.Y >= 1) InScale.Y = 1;
                OutScale.Y -= 0.7f * (float)(elapsedTime.TotalMilliseconds / ScrollDurationMilliseconds);

                // True only on the frame that crosses the centre, since the next Update takes the
                // else branch.
                if (InPosition.Y >= ScoreCenterPosition_Y && ScrollSound != null)
                {
                    ScrollSound.Play();
                }
            }
            else
            {
                // Snaps the incoming digit exactly to the centre, removing any overshoot from the
                // last step.
                _Scrolling = false;
                InPosition.Y = ScoreCenterPosition_Y;
            }
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont font, Color color)
        {
            spriteBatch.DrawString(font, InNumber.ToString(), InPosition, color, 0, InOrigin, InScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, OutNumber.ToString(), OutPosition, color, 0, OutOrigin, OutScale, SpriteEffects.None, 0);
        }

        #endregion

        #region Functions

        /// <summary>
        /// Set a new in-number and let's start scrolling!
        /// </summary>
        public void AddOne()
        {
            InNumber++;
            InNumber %= 10;

            OutNumber++;
            OutNumber %= 10;

            InPosition.Y = ScoreUpPosition_Y;
            OutPosition.Y = ScoreCenterPosition_Y;

            InScale.Y = 0.5f;
            OutScale.Y = 1;

            _Scrolling = true;

            // Carry: e.g. 9 becoming 0 makes UpperScore add one, which can ripple further up
            // through a chain of 9s.
            if (InNumber == 0 && UpperScore != null)
            {
                UpperScore.AddOne();
            }
        }

        #endregion
    }
}
