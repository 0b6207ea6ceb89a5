/*
 * A drawable sprite that renders the first source it has, in this order: a frame Animation, a
 * sprite-sheet cell, a static texture, or text. It can also run timed tweens for movement,
 * rotation, fading and scaling, plus one delayed callback. Update advances each tween by the
 * elapsed time in a fixed order, then the animation's frame. Each tween keeps its own duration and
 * elapsed fields. It finishes on the first Update after its elapsed time reaches the duration: it
 * snaps to its exact end value, clears its flag, then calls its completion callback. While an
 * Animation is set, Position and Rotation read from and write to that Animation instead of the
 * component's own fields.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameInfrastructure
{
    public class MovableGameComponent : DrawableGameComponent
    {
        public Texture2D SpriteSheet { get; set; }
        public Rectangle SourceRectangle;
        public Rectangle DestinationRectangle;
        public Color DrawColor = Color.White;
        public SpriteEffects Effects;
        public float LayerDepth = 0f;
        public Vector2 Origin = new Vector2(0, 0);
        /// <summary>
        /// Set only by the DrawText setter, from the font's measurement of the text.
        /// </summary>
        private Vector2 DrawTextSize; // for DrawText
        public float Scale = 1;

        /// <summary>
        /// Reports the unscaled size of the sheet cell, texture or text, in that order;
        /// CurrentAnimation and Scale are ignored, and 0 is returned when none is loaded.
        /// </summary>
        public int Width
        {
            get
            {
                if (SpriteSheet != null)
                    return SourceRectangle.Width;
                if (BaseTexture != null)
                    return BaseTexture.Width;
                if (!string.IsNullOrEmpty(DrawText))
                    return (int)DrawTextSize.X;
                return 0;
            }
        }
        public int Height
        {
            get
            {
                if (SpriteSheet != null)
                    return SourceRectangle.Height;
                if (BaseTexture != null)
                    return BaseTexture.Height;
                if (!string.IsNullOrEmpty(DrawText))
                    return (int)DrawTextSize.Y;
                return 0;
            }
        }

        // Static Image
        public Texture2D BaseTexture { get; set; }
        public SpriteFont DrawTextFont; // for DrawText
        private string _DrawText = string.Empty;

        // Frame Animation 
        public Animation CurrentAnimation { get; set; }
        /// <summary>
        /// One full turn in radians, used to wrap Rotation during a rotation tween.
        /// </summary>
        private const float CIRCLE = (float)(2 * Math.PI);

        public IGamePage GamePage { get; set; }

        public MovableGameComponent(IGamePage gamePage)
        {
            GamePage = gamePage;
        }

        public void LoadBaseTexture(string assetName)
        {
            // Microsoft.Xna.Framework.Content.ContentManager
            BaseTexture = GamePage.ContentManager.Load<Texture2D>(assetName);
            // Centering the origin makes Position mark the texture's center and makes rotation and
            // scaling pivot there; integer division gives 50 for a 101-pixel width.
            Origin = new Vector2(BaseTexture.Width / 2, BaseTexture.Height / 2);
        }

        public void LoadAnimation(string assetName, Vector2 position,
            int frameWidth, int frameHeight, int frameCount, int millisecondsForEachFrame,
            Color color, float scale, bool looping)
        {
            Texture2D spriteStrip = GamePage.ContentManager.Load<Texture2D>(assetName);
            // Replaces any earlier animation; from here on Position and Rotation go to this
            // Animation, which starts at the given position, not at the component's earlier
            // position.
            CurrentAnimation = new Animation(spriteStrip, position, frameWidth, frameHeight,
                frameCount, millisecondsForEachFrame, color, scale, looping);
        }

        /// <summary>
        /// USE Windowless SpriteSheet
        /// </summary>
        public void LoadSpriteSheet(string assetName,
            int frameWidth, int frameHeight, float originX, float originY)
        {
            SpriteSheet = GamePage.ContentManager.Load<Texture2D>(assetName);
            Init(frameWidth, frameHeight, originX, originY);
        }

        public void LoadSpriteSheet(Texture2D spriteSheet,
            int frameWidth, int frameHeight, float originX, float originY)
        {
            SpriteSheet = spriteSheet;
            Init(frameWidth, frameHeight, originX, originY);
        }

        /// <summary>
        /// Only the cell's width and height are set, so the rectangle keeps its X and Y (0,0 unless
        /// changed); the caller picks another cell by moving SourceRectangle. The origin is given
        /// in pixels within the cell.
        /// </summary>
        private void Init(int frameWidth, int frameHeight, float originX, float originY)
        {
            this.SourceRectangle.Width = frameWidth;
            this.SourceRectangle.Height = frameHeight;
            this.DestinationRectangle.Width = frameWidth;
            this.DestinationRectangle.Height = frameHeight;
            Origin.X = originX;
            Origin.Y = originY;
        }

        public void LoadText(SpriteFont font, string text)
        {
            // The font is assigned first because the DrawText setter measures with DrawTextFont.
            this.DrawTextFont = font;
            this.DrawText = text;
        }

        public string DrawText
        {
            set
            {
                // Measurement happens only when the text changes, and a different non-null value
                // needs DrawTextFont to be set; each change recenters Origin on the text,
                // overwriting any earlier Origin.
                if (_DrawText != value)
                {
                    _DrawText = value;
                    DrawTextSize = this.DrawTextFont.MeasureString(_DrawText);
                    this.Origin = new Vector2(DrawTextSize.X / 2, DrawTextSize.Y / 2);
                }
            }
            get
            {
                return this._DrawText;
            }
        }

        public override void Update(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            // Tweens run in this order, and the delay's action runs last; a tween started from
            // that action first advances on the next Update.
            Update_Movement(elapsedTime, totalTime);
            Update_Rotation(elapsedTime, totalTime);
            Update_Fading(elapsedTime, totalTime);
            Update_Scaling(elapsedTime, totalTime);
            Update_DelayExecution(elapsedTime, totalTime);
            if (CurrentAnimation != null)
                CurrentAnimation.Update(elapsedTime);
        }

        public override void Draw(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            // Only the first available source is drawn, through GamePage.SpriteBatch, which must
            // already be between Begin and End; with no source at all Draw throws, so something
            // must be loaded before the first Draw.
            if (CurrentAnimation != null)
                CurrentAnimation.Draw(GamePage.SpriteBatch);
            else if (this.SpriteSheet != null)
                GamePage.SpriteBatch.Draw(this.SpriteSheet, Position, this.SourceRectangle, DrawColor, Rotation, Origin, Scale, Effects, LayerDepth);
            else if (this.BaseTexture != null)
                GamePage.SpriteBatch.Draw(this.BaseTexture, Position, null, DrawColor, Rotation, Origin, Scale, Effects, LayerDepth);
            else if (!string.IsNullOrEmpty(DrawText))
                GamePage.SpriteBatch.DrawString(this.DrawTextFont, this.DrawText, Position, DrawColor, Rotation, Origin, Scale, Effects, LayerDepth);
            else
                throw new ArgumentNullException(this.GetType().ToString(), "no texture to display");
        }

        /// <summary>
        /// Read-only; positions change through SetPosition, which writes to the same place this
        /// reads from.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                if (CurrentAnimation != null)
                    return CurrentAnimation.Position;
                else
                    return _Position;
            }
        }

        public void SetPosition(Vector2 position)
        {
            SetPosition(position.X, position.Y);
        }

        public void SetPosition(float x, float y)
        {
            if (CurrentAnimation != null)
            {
                CurrentAnimation.Position.X = x;
                CurrentAnimation.Position.Y = y;
            }
            else
            {
                _Position.X = x;
                _Position.Y = y;
            }
        }

        /// <summary>
        /// Only clears the flag: the component stays where it is, MovingCompleted is not called,
        /// and the next MoveBy starts from zero time.
        /// </summary>
        public void StopMoving()
        {
            this._IsMoving = false;
        }

        // ------
        // moving
        // -----

        private Vector2 _Position;
        private TimeSpan MovementDuration = TimeSpan.Zero;
        private TimeSpan MovementTime = TimeSpan.Zero;
        private float Movement_X;
        private float Movement_Y;  // positive down, negative up
        private float MovementTarget_X;
        private float MovementTarget_Y;
        /// <summary>
        /// Public, but each MoveBy or MoveTo overwrites it with that call's callback, which may be
        /// null.
        /// </summary>
        public Action<object> MovingCompleted;
        private bool _IsMoving = false;


        /// <summary>
        /// a relative move from current position
        /// include x and/or y
        /// </summary>
        public void MoveBy(float x, float y, TimeSpan duration, Action<object> completed = null)
        {
            // Starting a move replaces any running one, and the replaced move's callback never
            // runs; the target is fixed from Position at this moment.
            this.Movement_X = x;
            this.Movement_Y = y;
            this.MovementDuration = duration;
            this.MovementTime = TimeSpan.Zero;
            this.MovementTarget_X = Position.X + x;
            this.MovementTarget_Y = Position.Y + y;
            this.MovingCompleted = completed;
            _IsMoving = true;
        }

        /// <summary>
        /// absolute move
        /// at least for x or y 
        /// and will move continuously until both x and y meet the target
        /// </summary>
        public void MoveTo(float x, float y, TimeSpan duration, Action<object> completed = null)
        {
            // Converts the absolute target to an offset from the current Position; at (100,50),
            // MoveTo(160,50) becomes MoveBy(60,0).
            MoveBy(x - Position.X, y - Position.Y, duration, completed);
        }

        public void MoveTo(Vector2 targetPosition, TimeSpan duration, Action<object> completed = null)
        {
            MoveTo(targetPosition.X, targetPosition.Y, duration, completed);
        }

        public bool IsMoving
        {
            get
            {
                return _IsMoving;
            }
        }

        private void Update_Movement(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            if (IsMoving)
            {
                // A zero duration skips straight to the completion branch on the first Update, so
                // the division below never runs with zero.
                if (this.MovementTime < this.MovementDuration)
                {
                    this.MovementTime += elapsedTime;
                    // Each step is the frame's share of the whole distance; 60 pixels over 1000 ms
                    // with a 16 ms frame moves 0.96 pixels.
                    double stepX = this.Movement_X * elapsedTime.TotalMilliseconds / this.MovementDuration.TotalMilliseconds;
                    double stepY = this.Movement_Y * elapsedTime.TotalMilliseconds / this.MovementDuration.TotalMilliseconds;
                    // A step that would pass the target in the direction of travel is cut to land
                    // exactly on it; an axis with zero distance gets a zero step.
                    if ((Movement_X > 0 && Position.X + stepX > MovementTarget_X) || (Movement_X < 0 && Position.X + stepX < MovementTarget_X)) //to the target
                        stepX = MovementTarget_X - Position.X;
                    if ((Movement_Y > 0 && Position.Y + stepY > MovementTarget_Y) || (Movement_Y < 0 && Position.Y + stepY < MovementTarget_Y)) //to the target
                        stepY = MovementTarget_Y - Position.Y;
                    // Goes through SetPosition so that the Animation moves too when one is set.
                    SetPosition(Position.X + (float)stepX, Position.Y + (float)stepY);
                }
                else
                {
                    // The flag is cleared before the callback, so the callback can start another
                    // move; snapping to the target removes any floating-point drift.
                    this._IsMoving = false;
                    this.MovementTime = this.MovementDuration = TimeSpan.Zero;
                    SetPosition(MovementTarget_X, MovementTarget_Y);
                    if (this.MovingCompleted != null)
                        this.MovingCompleted(this);
                }
            }
        }


        //---------------------
        // Rotation
        //---------------------

        private float RotationTarget;
        private float RotationAmount;
        private TimeSpan RotationDuration = TimeSpan.Zero;
        private TimeSpan RotationTime = TimeSpan.Zero;
        private bool RotationClockWise;
        private bool _IsRotating = false;
        private Action<object> RotationCompleted;
        private float _Rotation;

        public bool IsRotating
        {
            get
            {
                return this._IsRotating;
            }
        }

        /// <summary>
        /// Stored in radians, the unit SpriteBatch.Draw expects; it is kept on the Animation when
        /// one is set.
        /// </summary>
        public float Rotation
        {
            get
            {
                if (CurrentAnimation != null)
                    return CurrentAnimation.rotation;
                return _Rotation;
            }

            set
            {
                if (CurrentAnimation != null)
                    CurrentAnimation.rotation = value;
                else
                    _Rotation = value;
            }
        }

        public void Rotate(float amountByAngleDegree, TimeSpan duration, bool clockwise = true, Action<object> completed = null)
        {
            // A call made while a rotation runs is ignored, unlike MoveBy, which replaces a
            // running move.
            if (_IsRotating)
                return;
            // Degrees become radians: 90 degrees gives about 1.5708.
            this.RotationAmount = amountByAngleDegree * (float)(Math.PI) / 180f;
            // The target is the current angle plus or minus the amount, not wrapped into one turn.
            RotationTarget = clockwise ? Rotation + RotationAmount : Rotation - RotationAmount;
            RotationDuration = duration;
            RotationTime = TimeSpan.Zero;
            RotationClockWise = clockwise;
            _IsRotating = true;
            RotationCompleted = completed;
        }

        private void Update_Rotation(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            if (IsRotating)
            {
                if (RotationTime < RotationDuration)
                {
                    RotationTime += elapsedTime;
                    // The step is the frame's share of the total in ticks: pi/2 over 500 ms with a
                    // 16 ms frame turns about 0.0503 radians.
                    float myRotationAmount = RotationAmount * elapsedTime.Ticks / RotationDuration.Ticks;
                    float targetRotation = RotationClockWise ? Rotation + myRotationAmount : Rotation - myRotationAmount;
                    // C# % keeps the sign of the left operand, so the angle stays between -2π and
                    // 2π; counter-clockwise turns can go negative.
                    targetRotation %= CIRCLE;
                    Rotation = targetRotation;
                }
                else
                {
                    this._IsRotating = false;
                    RotationTime = RotationDuration = TimeSpan.Zero;
                    // The final angle is the unwrapped target, which may differ from the wrapped
                    // running angle by a full turn; both draw the same.
                    Rotation = RotationTarget;
                    if (RotationCompleted != null)
                        RotationCompleted(this);
                }
            }
        }


        //---------------------
        // Fading
        //---------------------

        public void SetOpacity(float opacity)
        {
            // The same byte goes into alpha and all three color channels, which replaces any tint
            // with a shade of white: opacity 0.5 gives 127 in all four.
            int alpha = (int)(255 * opacity);
            this.DrawColor.A = (byte)alpha;
            this.DrawColor.R = (byte)alpha;
            this.DrawColor.G = (byte)alpha;
            this.DrawColor.B = (byte)alpha;
        }

        private TimeSpan FadingDuration = TimeSpan.Zero;
        private TimeSpan FadingTime = TimeSpan.Zero;
        private Action<object> FadingCompleted;

        public bool IsFading;
        private int FadingFrom;
        private int FadingTo;
        private int FadingAmount;
        private long CurrentAlpha;
        private bool FadeAutoReverse = false;
        private bool FadingBack = false;

        /// <summary>
        /// Values are on the 0 to 255 byte scale, and the start value shows at once. A new fade
        /// replaces a running one, and the replaced fade's callback never runs.
        /// </summary>
        public void Fade(int from, int to, TimeSpan duration, bool autoReverse = false, Action<object> completed = null)
        {
            this.FadingFrom = from;
            CurrentAlpha = from;

            this.DrawColor.A = (byte)from;
            this.DrawColor.R = (byte)from;
            this.DrawColor.G = (byte)from;
            this.DrawColor.B = (byte)from;
            FadingTo = to;
            FadingAmount = to - from;
            FadingDuration = duration;
            FadingTime = TimeSpan.Zero;
            IsFading = true;
            FadeAutoReverse = autoReverse;
            FadingBack = false;
            FadingCompleted = completed;
        }

        private void Update_Fading(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            if (IsFading)
            {
                if (FadingTime < FadingDuration)
                {
                    FadingTime += elapsedTime;
                    Int64 amount = 0;
                    if (this.FadeAutoReverse)
                    {
                        // Past half the duration the flag stays set, so every later step is
                        // subtracted.
                        if (FadingTime.Ticks >= FadingDuration.Ticks / 2)
                            this.FadingBack = true;
                        // Auto-reverse covers the distance twice in one duration, so the rate
                        // doubles; 0 to 255 over 1000 ms with 100 ms frames gives steps of
                        // 2*255*100/1000 = 51, with integer division truncating.
                        amount = (Int64)2 * FadingAmount * elapsedTime.Ticks / FadingDuration.Ticks;
                        amount = FadingBack ? -amount : amount;
                    }
                    else
                        amount = (Int64)FadingAmount * elapsedTime.Ticks / FadingDuration.Ticks;
                    CurrentAlpha += amount;

                    // Clamping keeps steps that overshoot within the byte range before the casts.
                    CurrentAlpha = (Int64)MathHelper.Clamp(CurrentAlpha, 0, 255);
                    this.DrawColor.A = (byte)CurrentAlpha;
                    this.DrawColor.R = (byte)CurrentAlpha;
                    this.DrawColor.G = (byte)CurrentAlpha;
                    this.DrawColor.B = (byte)CurrentAlpha;
                }
                else
                {
                    IsFading = false;
                    FadingBack = false;
                    FadingTime = FadingDuration = TimeSpan.Zero;
                    // An auto-reversed fade ends back at its start value; otherwise it ends at the
                    // target.
                    int alpha = FadeAutoReverse ? FadingFrom : FadingTo;
                    this.DrawColor.A = (byte)alpha;
                    this.DrawColor.R = (byte)alpha;
                    this.DrawColor.G = (byte)alpha;
                    this.DrawColor.B = (byte)alpha;

                    if (FadingCompleted != null)
                        FadingCompleted(this);
                }
            }
        }

        //------------------
        // Blink
        //------------------

        private int BlinkCount;
        private TimeSpan BlinkInterval = TimeSpan.Zero;
        Action<object> BlinkCompleted;

        /// <summary>
        /// Each blink is one auto-reversed fade from 0 up to 255 and back over the interval; a
        /// count of 0 or less calls completed at once.
        /// </summary>
        public void Blink(int count, TimeSpan interval, Action<object> completed = null)
        {
            this.BlinkCount = count;
            this.BlinkInterval = interval;
            this.BlinkCompleted = completed;
            DoBlink();
        }

        private void DoBlink()
        {
            if (BlinkCount <= 0)
            {
                if (this.BlinkCompleted != null)
                    BlinkCompleted(this);
                return;
            }

            // Each fade's completion starts the next one; this works because Update_Fading clears
            // IsFading before calling the callback. A Fade call from elsewhere replaces this
            // callback, so the chain stops and BlinkCompleted is never called.
            Fade(0, 255, BlinkInterval, true, (object sender) =>
            {
                BlinkCount--;
                DoBlink();
            });
        }


        //-----------------
        // Scaling
        //-----------------

        private TimeSpan ScalingDuration = TimeSpan.Zero;
        private TimeSpan ScalingTime = TimeSpan.Zero;
        private Action<object> ScalingCompleted;

        public bool IsScaling;
        private float ScaleFrom;
        private float ScaleTo;
        private float ScaleAmount;
        private bool ScaleAutoReverse = false;
        private bool ScalingBack = false;

        /// <summary>
        /// Scale jumps to the start value at once, and a new call replaces a running scale tween
        /// without calling its callback.
        /// </summary>
        public void ScaleTransform(float from, float to, TimeSpan duration, bool autoReverse = false, Action<object> completed = null)
        {
            this.Scale = ScaleFrom = from;
            ScaleTo = to;
            ScaleAmount = to - from;
            ScalingDuration = duration;
            ScalingTime = TimeSpan.Zero;
            IsScaling = true;
            ScaleAutoReverse = autoReverse;
            ScalingBack = false;
            ScalingCompleted = completed;
        }

        private void Update_Scaling(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            if (IsScaling)
            {
                if (ScalingTime < ScalingDuration)
                {
                    ScalingTime += elapsedTime;
                    float amount = 0;
                    if (this.ScaleAutoReverse)
                    {
                        if (ScalingTime.Ticks >= ScalingDuration.Ticks / 2)
                            this.ScalingBack = true;
                        // Works like the fade but in floats with no clamping; 1 to 1.5 over 400 ms
                        // with 20 ms frames changes the scale by 0.025 per frame.
                        amount = 2 * ScaleAmount * elapsedTime.Ticks / ScalingDuration.Ticks;
                        amount = ScalingBack ? -amount : amount;
                    }
                    else
                        amount = ScaleAmount * elapsedTime.Ticks / ScalingDuration.Ticks;
                    Scale += amount;
                }
                else
                {
                    IsScaling = false;
                    ScalingBack = false;
                    ScalingTime = ScalingDuration = TimeSpan.Zero;
                    // The snap removes any drift built up by the per-frame float steps.
                    this.Scale = ScaleAutoReverse ? ScaleFrom : ScaleTo;

                    if (ScalingCompleted != null)
                        ScalingCompleted(this);
                }
            }
        }

        //------------------
        // DelayExecution
        //------------------

        private TimeSpan DelayDuration = TimeSpan.Zero;
        private TimeSpan DelayTime = TimeSpan.Zero;
        private Action<object> DelayAction = null;
        private bool DelayExecutionAwaiting = false;

        /// <summary>
        /// Only one delay can wait at a time; a second call restarts the wait and replaces the
        /// pending action.
        /// </summary>
        public void DelayExecute(TimeSpan delayDuration, Action<object> action = null)
        {
            this.DelayDuration = delayDuration;
            this.DelayTime = TimeSpan.Zero;
            this.DelayAction = action;
            this.DelayExecutionAwaiting = true;
        }

        private void Update_DelayExecution(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            if (DelayExecutionAwaiting)
            {
                // The action runs on the Update after the time reaches the duration: with a 1000
                // ms delay and 16 ms frames, the 63rd update brings it to 1008, and the 64th runs
                // it.
                if (DelayTime < DelayDuration)
                    DelayTime += elapsedTime;
                else
                {
                    DelayTime = DelayDuration = TimeSpan.Zero;
                    // The wait ends before the action runs, so the action may schedule another.
                    // A null action only ends the wait.
                    DelayExecutionAwaiting = false;
                    if (DelayAction != null)
                        DelayAction(this);
                }
            }
        }
    }
}
