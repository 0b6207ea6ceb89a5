/*
 * Reveals queued text items one at a time on a timer. AddItem only puts items in a pending list.
 * While BeginDisplay is set, Update moves the oldest pending item into DisplayList once per
 * interval, and it clears BeginDisplay when nothing is left. Draw renders every item in
 * DisplayList in black with the font given to the constructor.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameInfrastructure;

namespace LightsUp.GameComponents
{
    public class DisplaySequence
    {
        #region Fields
        IGamePage GamePage;

        Color DisplayColor = Color.Black;
        SpriteFont DisplayFont;

        /// <summary>
        /// Items waiting to be revealed, in the order they were added; index 0 is always the next
        /// one moved.
        /// </summary>
        List<DisplayItem> TempDisplayStack = new List<DisplayItem>();
#pragma warning disable 0649
        public bool BeginDisplay;
#pragma warning restore 0649
        public List<DisplayItem> DisplayList = new List<DisplayItem>();


        TimeSpan DisplayInterval = TimeSpan.FromSeconds(0.05);
        TimeSpan DisplayTime = TimeSpan.Zero;
        #endregion

        #region Constructors
        public DisplaySequence(IGamePage gamePage, SpriteFont displayFont)
        {
            this.GamePage = gamePage;
            this.DisplayFont = displayFont;
        }
        #endregion

        #region Public Methods
        public void Update(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            if (BeginDisplay)
            {
                // The frame that finds the interval reached does not add its own elapsed time; it
                // moves one item and restarts the count from zero.
                if (DisplayTime < DisplayInterval)
                {
                    DisplayTime += elapsedTime;
                }
                else
                {
                    if (TempDisplayStack.Count > 0)
                    {
                        DisplayList.Add(TempDisplayStack[0]);
                        TempDisplayStack.RemoveAt(0);
                    }
                    else
                    {
                        // The display stops on the first due tick that finds nothing pending, so
                        // items added later wait until BeginDisplay is set again.
                        BeginDisplay = false;
                    }

                    DisplayTime = TimeSpan.Zero;
                }
            }
        }

        public void Draw(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            foreach (var item in DisplayList)
            {
                GamePage.SpriteBatch.DrawString(DisplayFont, item.Value.ToString(), item.Position, DisplayColor);
            }
        }

        /// <summary>
        /// Queues only; the item appears after BeginDisplay is set and enough Update calls have
        /// moved it into DisplayList.
        /// </summary>
        public void AddItem(Vector2 position, string value)
        {
            TempDisplayStack.Add(new DisplayItem(position, value));
        }

        public void AddItem(float x, float y, string value)
        {
            AddItem(new Vector2(x, y), value);
        }
        #endregion
    }
}
