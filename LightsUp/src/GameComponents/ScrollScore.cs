/*
 * Shows a score as a row of rolling digits that counts up one unit at a time. Enqueue adds to a
 * pending amount. Each Update then moves a single unit from the pending amount into the shown
 * score, but only once the rightmost digit has stopped scrolling. Score already includes the
 * pending amount, so it reports the final value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace LightsUp.GameComponents
{
    public class ScrollScore
    {
        SpriteFont ScoreFont;
        Color ScoreColor = Color.White;
        long _Score = 0L;
        public long Score { get { return _Score + QueuedNumber; } }
        List<ScrollNumber> ScrollNumbers = new List<ScrollNumber>();
        int NumberCount = 5;
        ScrollNumber LastNumber;
        float PositionX;
        float PositionY;
        float NumberWidth;
        long SlowScrollDuration = 500;
        long QueuedNumber = 0;
        SoundEffectInstance ScrollSound;

        public ScrollScore(SpriteFont font, int numberCount, float positionX, float positionY, float numberWidth, SoundEffectInstance scrollSound)
        {
            ScoreFont = font;
            NumberCount = numberCount;
            PositionX = positionX;
            PositionY = positionY;
            NumberWidth = numberWidth;
            ScrollSound = scrollSound;
            InitScrollNumbers();
        }

        private void InitScrollNumbers()
        {
            ScrollNumber lastNumber = null;
            for (int i = 0; i < NumberCount; i++)
            {
                // Each digit is built with a reference to the one before it, and index 0 is
                // leftmost. NumberCount must be at least 1, or LastNumber stays null.
                lastNumber = new ScrollNumber(i * NumberWidth + PositionX, PositionY, lastNumber);
                ScrollNumbers.Add(lastNumber);
            }
            LastNumber = lastNumber;
            LastNumber.ScrollSound = ScrollSound;
        }

        public void Update(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            // Each step makes the last digit scroll by one. The speed is set from the backlog
            // before QueuedNumber drops.
            if (QueuedNumber > 0 && !LastNumber.Scrolling)
            {
                SetSpeed();
                LastNumber.AddOne();
                QueuedNumber--;
                _Score++;
            }
            foreach (var item in ScrollNumbers)
            {
                item.Update(elapsedTime, totalTime);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            foreach (var item in ScrollNumbers)
            {
                item.Draw(spriteBatch, ScoreFont, ScoreColor);
            }
        }

        public void Enqueue(int number)
        {
            QueuedNumber += number;
        }

        void SetSpeed()
        {
            // The backlog shares a fixed time budget. For example, 10 queued gives 500 / 10 = 50
            // ms per step, and above 500 queued the integer division gives 0. The Update check
            // keeps QueuedNumber above zero here.
            LastNumber.ScrollDurationMilliseconds = SlowScrollDuration / QueuedNumber;
        }
    }
}
