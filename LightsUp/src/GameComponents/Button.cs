/*
 * Implements a sprite button driven by raw touch frames: a press inside its bounds shows the
 * highlighted frame, and a release inside after such a press plays the click sound and invokes
 * OnClick with the button. Moving the touch outside the bounds restores the normal frame and
 * cancels the pending click. Touch events only arrive between StartListening and StopListening.
 * All buttons share one click sound instance, created by the first button constructed.
 */
#region Directives

using System;
using GameInfrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace LightsUp.GameComponents
{
    public class Button : MovableGameComponent
    {
        #region Private property, members

        private App App { get { return System.Windows.Application.Current as App; } }

        public int ButtonWidth;
        public int ButtonHeight;
        public Action<object> OnClick;
        private int SourceRectangleX;
        private int SourceRectangleY;

        private bool GotFocus;

        private static SoundEffectInstance SEI_Click;

        #endregion

        public Button(IGamePage gamePage, string texturePath, int buttonWidth, int buttonHeight, int sourceRectangleX, int sourceRectangleY, Action<object> onClick)
            : base(gamePage)
        {
            // Init must run first because LoadSpriteSheet reads ButtonWidth and ButtonHeight,
            // which Init assigns.
            Init(buttonWidth, buttonHeight, sourceRectangleX, sourceRectangleY, onClick);
            LoadSpriteSheet(texturePath, ButtonWidth, ButtonHeight, ButtonWidth / 2, ButtonHeight / 2);
        }

        public Button(IGamePage gamePage, Texture2D texture, int buttonWidth, int buttonHeight, int sourceRectangleX, int sourceRectangleY, Action<object> onClick)
            : base(gamePage)
        {
            Init(buttonWidth, buttonHeight, sourceRectangleX, sourceRectangleY, onClick);
            LoadSpriteSheet(texture, ButtonWidth, ButtonHeight, ButtonWidth / 2, ButtonHeight / 2);
        }

        private void Init(int buttonWidth, int buttonHeight, int sourceRectangleX, int sourceRectangleY, Action<object> onClick)
        {
            DrawOrder = 13;

            // The starting sheet coordinates are kept so the normal frame can be restored after
            // the highlighted one, which sits one ButtonWidth to the right.
            SourceRectangleX = sourceRectangleX;
            SourceRectangleY = sourceRectangleY;
            SourceRectangle.X = sourceRectangleX;
            SourceRectangle.Y = sourceRectangleY;
            ButtonWidth = buttonWidth;
            ButtonHeight = buttonHeight;
            OnClick = onClick;

            if (SEI_Click == null)
            {
                SoundEffect SE_Click = base.GamePage.ContentManager.Load<SoundEffect>("Audio/ButtonClick");
                SEI_Click = SE_Click.CreateInstance();
            }
        }

        #region Private methods

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only the primary touch point is examined, in the root visual's coordinates, with
        /// Position treated as the centre. For a button at (200, 100) with Width 80 and Height 40,
        /// a touch is inside when X is 160 to 240 and Y is 80 to 120, edges included.
        /// </summary>
        private void Touch_FrameReported(object sender, System.Windows.Input.TouchFrameEventArgs e)
        {
            System.Windows.Input.TouchPoint point = e.GetPrimaryTouchPoint(App.RootVisual);

            // Pressing down first, should change to the highlighted image asset
            if (point.Action == System.Windows.Input.TouchAction.Down)
            {
                if (point.Position.X >= Position.X - Width / 2)
                {
                    if (point.Position.X <= Position.X + Width / 2)
                    {
                        if (point.Position.Y >= Position.Y - Height / 2)
                        {
                            if (point.Position.Y <= Position.Y + Height / 2)
                            {
                                SourceRectangle.X = SourceRectangleX + ButtonWidth;
                                GotFocus = true;
                            }
                        }
                    }
                }
            }
            else if (point.Action == System.Windows.Input.TouchAction.Up)
            {
                if (point.Position.X >= Position.X - Width / 2)
                {
                    if (point.Position.X <= Position.X + Width / 2)
                    {
                        if (point.Position.Y >= Position.Y - Height / 2)
                        {
                            if (point.Position.Y <= Position.Y + Height / 2)
                            {
                                // Change it to normal texture
                                SourceRectangle.X = SourceRectangleX;

                                // Execute the delegate
                                if (GotFocus)
                                {
                                    GotFocus = false;
                                    PlayClickSound();
                                    if(OnClick != null)
                                        OnClick.Invoke(this);
                                }
                            }
                        }
                    }
                }
            }
            else if (point.Action == System.Windows.Input.TouchAction.Move)
            {
                // Leaving the bounds cancels the press, and only a new Down can set GotFocus
                // again, so sliding back inside before release does not click.
                if (point.Position.X < Position.X - Width / 2
                    || point.Position.X > Position.X + Width / 2
                    || point.Position.Y < Position.Y - Height / 2
                    || point.Position.Y > Position.Y + Height / 2)
                {
                    // Change it to normal texture
                    SourceRectangle.X = SourceRectangleX;
                    GotFocus = false;
                }
            }
        }

        private void PlayClickSound()
        {
            if (SEI_Click != null)
            {
                SEI_Click.Volume = App.SoundEffectVolume;
                SEI_Click.Play();
            }
        }
        #endregion

        public void StartListening()
        {
            System.Windows.Input.Touch.FrameReported += new System.Windows.Input.TouchFrameEventHandler(Touch_FrameReported);
        }

        public void StopListening()
        {
            // Removing a new delegate works because delegates for the same method and target
            // compare equal; each StartListening adds one subscription, so calls must be paired.
            System.Windows.Input.Touch.FrameReported -= new System.Windows.Input.TouchFrameEventHandler(Touch_FrameReported);
        }
    }
}
