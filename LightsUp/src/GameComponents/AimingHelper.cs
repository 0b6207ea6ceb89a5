/*
 * Shows a spinning aiming point snapped to board cells, with a vertical and a horizontal guide
 * line along the edges of the cell it sits in. Show places it and adds it to the page's
 * components. SetAimingPosition snaps it to a cell centre as the touch moves, and Update realigns
 * the lines to that cell each frame. Hide either removes it at once or first moves it to the
 * battery position. The Shown and ReadyToDrag flags tell callers whether it is on the page and
 * whether a hide is still running.
 */
using System;
using GameInfrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LightsUp.GameComponents
{
    public class AimingHelper : MovableGameComponent
    {
        #region Constructor

        public AimingHelper(IGamePage gamePage)
            : base(gamePage)
        {
            if (Line_V == null)
                Line_V = base.GamePage.ContentManager.Load<Texture2D>("AimingLineV");
            if (Line_H == null)
                Line_H = base.GamePage.ContentManager.Load<Texture2D>("AimingLineH");

            LoadBaseTexture("AimingPoint");
            this.DrawOrder = Global.LIGHTNING_DRAG_DRAW_ORDER;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The cast applies to the coordinate before the integer division. With 80-pixel cells and
        /// the board corner at (40,140), a point at (240,340) gives column 2 and row 2, so the
        /// vertical line goes to x=200 and the horizontal line to y=300, the left and top edges of
        /// that cell. Small negative offsets truncate to index 0.
        /// </summary>
        public override void Update(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            base.Update(elapsedTime, totalTime);
            if (ToShowLines)
            {
                Vector2 relativeP = base.Position - BoardLeftTopCorner;
                int horizontalIndex = (int)relativeP.X / Global.CELL_WIDTH;
                int verticalIndex = (int)relativeP.Y / Global.CELL_HEIGHT;
                LinePosition_V.X = Global.CELL_WIDTH * (horizontalIndex - 0.5f) + Global.CELL_WIDTH;
                LinePosition_H.Y = Global.CELL_HEIGHT * (verticalIndex - 0.5f) + Global.CELL_HEIGHT * 2.25f;
            }
        }

        public override void Draw(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            if (ToShowLines)
            {
                GamePage.SpriteBatch.Draw(Line_V, LinePosition_V, DrawColor);
                GamePage.SpriteBatch.Draw(Line_H, LinePosition_H, DrawColor);
            }
            base.Draw(elapsedTime, totalTime);
        }
        #endregion

        #region Methods

        public void Show(Vector2 dragPosition)
        {
            SetPosition(dragPosition);
            GamePage.Components.Add(this);
            RotateAimingPoint();
            Shown = true;
            ToShowLines = true;
        }
        /// <summary>
        /// OnHidden is kept in a field so the move callback can run it later. The immediate path
        /// runs the callback after removal and the animated path runs it before removal.
        /// ReadyToDrag stays false until either path finishes.
        /// </summary>
        public void Hide(bool immediately, Action onHidden)
        {
            OnHidden = onHidden;
            ToShowLines = false;
            ReadyToDrag = false;

            if (immediately)
            {
                GamePage.Components.Remove(this);
                Shown = false;
                if (OnHidden != null)
                {
                    OnHidden();
                }
                ReadyToDrag = true;
                return;
            }
            // The move time scales with distance: LIGHTNING_HIDE_DURATION is 1 s, so a point 400
            // pixels from the battery takes 1000 × 400 / 800 = 500 ms.
            float distance = Vector2.Distance(base.Position, Global.BATTERY_POSITION);

            base.MoveTo(Global.BATTERY_POSITION,
                TimeSpan.FromMilliseconds(Global.LIGHTNING_HIDE_DURATION.TotalMilliseconds * distance / 800),
                new Action<object>((sender) =>
                {
                    if (OnHidden != null)
                        OnHidden();
                    GamePage.Components.Remove(this);
                    Shown = false;
                    ReadyToDrag = true;
                }));
        }

        private void RotateAimingPoint()
        {
            // Rotation_Completed re-arms this while Visible, so it loops until Visible turns
            // false.
            base.Rotate(180, Global.AIMING_POINT_ROTATION_DURATION, false, Rotation_Completed);
            base.ScaleTransform(1, 0.8f, Global.AIMING_POINT_ROTATION_DURATION, true, null);
        }

        private void Rotation_Completed(object sender)
        {
            if (Visible)
                RotateAimingPoint();
        }

        /// <summary>
        /// Snaps to the centre of the touched cell: a touch at (200,300) is (160,160) from the
        /// board corner, which is cell (2,2), so the point is set to (80×2+80, 80×2+180) =
        /// (240,340).
        /// </summary>
        public void SetAimingPosition(Vector2 touchPosition)
        {
            Vector2 relativeP = touchPosition - BoardLeftTopCorner;
            int horizontalIndex = (int)relativeP.X / Global.CELL_WIDTH;
            int verticalIndex = (int)relativeP.Y / Global.CELL_HEIGHT;
            
            base.SetPosition(Global.CELL_WIDTH * horizontalIndex + Global.CELL_WIDTH,
                Global.CELL_HEIGHT * verticalIndex + Global.CELL_HEIGHT * 2.25f);
        }
        #endregion

        private Texture2D Line_V { get; set; }
        private Texture2D Line_H { get; set; }

        private Vector2 BoardLeftTopCorner = new Vector2(Global.CELL_WIDTH / 2, Global.CELL_HEIGHT * 2.25f - Global.CELL_HEIGHT / 2);
        /// <summary>
        /// The vertical line's Y and the horizontal line's X stay fixed at the board's top and left
        /// edges; Update changes only the other coordinate.
        /// </summary>
        private Vector2 LinePosition_V = new Vector2(0, Global.CELL_HEIGHT * 2.25f - Global.CELL_HEIGHT / 2);
        private Vector2 LinePosition_H = new Vector2(Global.CELL_WIDTH / 2, 0);
        public bool Shown = false;
        private bool ToShowLines;
        private Action OnHidden;
        public bool ReadyToDrag = true;
    }
}
