/*
 * Drives one enemy bug on the board grid: it links itself to a Bubble cell, advances on each
 * MoveAround call, and either escapes past the bottom rows or is shocked, wounded and killed. Its
 * sprite frame comes from two coordinates: the row is picked by BugType and remaining Life, and
 * the column by state (regular 0, flash frames 80 and 160, angry 240). A separate eye component is
 * drawn above the body and repositioned on every Update, blinking and glancing at random
 * intervals. Death and escape both unregister the bug from CoreLogic and the page, and update the
 * top bar's score or tolerance.
 */
using System;
using System.Windows;
using GameInfrastructure;
using LightsUp.GameLogics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace LightsUp.GameComponents
{
    public class Bug : MovableGameComponent
    {
        #region Private property, members
        private App App { get { return Application.Current as App; } }

        private BugType _BugType;
        private Bubble _AttachedToCell;
        private int _Life = 1;

        /// <summary>
        /// Reused buffer for WhereItShouldBe; Vector2 is a struct, so callers receive a copy and
        /// changing it does not move the bug.
        /// </summary>
        private Vector2 _WhereItShouldBe = new Vector2();

        /// <summary>
        /// Grid column and row; the AttachedToCell setter copies them from each new cell and leaves
        /// them unchanged when the cell is cleared, so WhereItShouldBe can still fall back on them.
        /// </summary>
        public int Board_X;
        public int Board_Y;

        private static SoundEffect SE_Bark;

        /// <summary>
        /// While true, Update alternates the body between the two flash frames every
        /// BUG_BURNING_INTERVAL until Wound clears it.
        /// </summary>
        private bool IsShocked = false;
        private TimeSpan FlashingTime = TimeSpan.Zero;

        private MovableGameComponent EyeLeft;
        private static Texture2D SpriteSheet_Bug { get; set; }

        // Randomly rotating
        private TimeSpan RandomRotationInterval = TimeSpan.FromSeconds(1);
        private TimeSpan SinceLastRotation = TimeSpan.Zero;
        private Vector2 EyePositionOffset = new Vector2(0, 0);

        // Blinking
        private TimeSpan BlinkInterval = TimeSpan.FromSeconds(3);
        /// <summary>
        /// The first blink waits 3 seconds and lasts half a second; UpdateEyes replaces both with
        /// random values after each use.
        /// </summary>
        private TimeSpan BlinkDuration = TimeSpan.FromSeconds(0.5);
        /// <summary>
        /// Counts toward BlinkInterval while the eyes are open and toward BlinkDuration while
        /// IsBlinking, and is reset at each switch between the two.
        /// </summary>
        private TimeSpan BlinkTime = TimeSpan.Zero;
        private bool IsBlinking = false;

        private bool IsAngry = false;

        private MovableGameComponent Score;
        #endregion

        /// <summary>
        /// Shared assets are loaded on first use, then the bug registers with the page and sets its
        /// type and cell; with a null cellToAttach, Board_X and Board_Y stay 0 until set elsewhere.
        /// </summary>
        public Bug(IGamePage gamePage, BugType bugType, Bubble cellToAttach = null) : base(gamePage)
        {
            if (SpriteSheet_Bug == null)
            {
                SpriteSheet_Bug = base.GamePage.ContentManager.Load<Texture2D>("Bugs");
            }
            if (SE_Bark == null)
            {
                SE_Bark = base.GamePage.ContentManager.Load<SoundEffect>("Audio/MonsterBark1");
            }
            LoadSpriteSheet(SpriteSheet_Bug, 80, 80, 40, 40);
            SourceRectangle.X = 0;
            DrawOrder = Global.BUG_DRAW_ORDER;
            gamePage.Components.Add(this);

            InitEyes();

            // Type has more priority
            this.BugType = bugType;
            this.AttachedToCell = cellToAttach;
        }

        // Getters and Setters
        public int Life { 
            get { 
                return this._Life; 
            } 
            // Setting Life to 1 on a Large or King bug moves it to its damaged row, 240 to 320 for
            // Large and 480 to 560 for King; other types and values leave the row alone.
            set { 
                this._Life = value;
                if (BugType == BugType.Large)
                {
                    if (_Life == 1)
                    {
                        SourceRectangle.Y = 320;
                    }
                }
                else if (BugType == BugType.King)
                {
                    if (_Life == 1)
                    {
                        SourceRectangle.Y = 560;
                    }
                }
            }
        }
        /// <summary>
        /// Sets both the sprite row and the starting Life; Large and King start with 2 lives, so
        /// their first Wound only switches them to the damaged row. A value outside the five cases
        /// changes neither.
        /// </summary>
        public BugType BugType { 
            get { 
                return this._BugType; 
            }
            set
            {
                this._BugType = value;
                switch (this._BugType)
                {
                    case BugType.Small:
                        {
                            SourceRectangle.Y = 80;
                            this.Life = 1;
                        }
                        break;
                    case BugType.Medium:
                        {
                            SourceRectangle.Y = 160;
                            this.Life = 1;
                        }
                        break;
                    case BugType.Large:
                        {
                            SourceRectangle.Y = 240;
                            this.Life = 2;
                        }
                        break;
                    case BugType.Queen:
                        {
                            SourceRectangle.Y = 400;
                            this.Life = 1;
                        }
                        break;
                    case BugType.King:
                        {
                            SourceRectangle.Y = 480;
                            this.Life = 2;
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Keeps a two-way link with Bubble.AttachedBug; the old cell is cleared only if it still
        /// points to this bug, so it never unlinks another bug that has since taken that cell.
        /// </summary>
        public Bubble AttachedToCell
        {
            get
            {
                return _AttachedToCell;
            }
            set
            {
                // Check if the value is being changed to prevent unnecessary set, which will result in the infinite loop set (Bubble::AttachedTo <-> Bug::AttachedTo)
                if (_AttachedToCell != value)
                {
                    // Firstly detach the bug from the cell
                    if (_AttachedToCell != null)
                        if (_AttachedToCell.AttachedBug == this)
                        {
                            _AttachedToCell.AttachedBug = null;
                        }

                    _AttachedToCell = value;

                    if (_AttachedToCell != null)
                    {
                        _AttachedToCell.AttachedBug = this;
                        // Adopting the cell's coordinates is what advances Board_Y during a move;
                        // the move methods rely on it before reading WhereItShouldBe.
                        Board_X = _AttachedToCell.Board_X;
                        Board_Y = _AttachedToCell.Board_Y;
                    }
                }
            }
        }

        /// <summary>
        /// Where the bug should be when it is attached
        /// </summary>
        public Vector2 WhereItShouldBe
        {
            // Converts grid to pixels: with Board_X 2 and Board_Y 3 the target is (2 * CELL_WIDTH
            // + BoardOffset_X, 3 * CELL_HEIGHT + BoardOffset_Y); the attached cell's coordinates
            // win when a cell is set.
            get
            {
                if (AttachedToCell != null)
                {
                    _WhereItShouldBe.X = AttachedToCell.Board_X * Global.CELL_WIDTH + Global.BoardOffset_X;
                    _WhereItShouldBe.Y = AttachedToCell.Board_Y * Global.CELL_HEIGHT + Global.BoardOffset_Y;
                }
                else
                {
                    _WhereItShouldBe.X = Board_X * Global.CELL_WIDTH + Global.BoardOffset_X;
                    _WhereItShouldBe.Y = Board_Y * Global.CELL_HEIGHT + Global.BoardOffset_Y;
                }

                return _WhereItShouldBe;
            }
        }

        public bool ShouldMoveForward = true;

        /// <summary>
        /// Eyes are hidden and the first flash frame shows at once; Update then keeps toggling
        /// frames until Wound is called.
        /// </summary>
        public void Shock(Action completed = null)
        {
            this.IsShocked = true;
            this.FlashingTime = TimeSpan.Zero;

            // Hide the eyes
            HideEyes();

            Flash();
        }

        /// <summary>
        /// Life drops through its setter, so a Large or King bug reaching 1 also switches rows. A
        /// survivor returns to the regular column with its eyes shown; at 0 or below it dies.
        /// </summary>
        public void Wound()
        {
            IsShocked = false;
            Life--;

            if (Life > 0)
            {
                // Set it to the temporary regular state.
                SourceRectangle.X = 0;

                ShowEyes();
            }
            else
            {
                Die();
            }
        }

        /// <summary>
        /// Order matters: AddScore reads Position and BugType, and the cell is detached before the
        /// bug leaves CoreLogic and the page's component list.
        /// </summary>
        public void Die()
        {
            AddScore();

            // First destroy the eyes.
            DisposeEyes();

            // Release the bug from the cell.
            AttachedToCell = null;

            // Remove the bug from the CoreLogic control table.
            CoreLogic.RemoveBug(this);
            
            base.GamePage.Components.Remove(this);

            // Only count the kill when it is not caused by a lightning burn or a bomb.
            if (!(CoreLogic.LightningBurn))
            {
                if (!(CoreLogic.CurrentGameLevel.CurrentGameState == GameState.Bombing))
                    CoreLogic.CurrentRoundEnemyKill++;
            }
        }

        #region Private members and methods

        /// <summary>
        /// The bug is dropped from CoreLogic at once so game logic stops seeing it, while the slide
        /// to y 820 and the fade play out; body and eye leave the page only when the slide
        /// completes.
        /// </summary>
        private void Escape()
        {
            CoreLogic.RemoveBug(this);

            base.MoveTo(base.Position.X, 820, Global.BUG_MOVING_DURATION, sender =>
            {
                base.GamePage.Components.Remove(this);
                base.GamePage.Components.Remove(EyeLeft);
            }
                );

            base.Fade(255, 0, Global.BUG_MOVING_DURATION);

            // Detach it from the cell first.
            AttachedToCell = null;

            // Once a bug escapes, it will decrease the live.
            if (CoreLogic.CurrentGameLevel.Tolerance >= 1)
            {
                // The >= 1 check keeps Tolerance from going below zero here;
                // TopBar.UpdateTolerance multiplies it by 50 to pick a sprite row.
                CoreLogic.CurrentGameLevel.Tolerance--;
                CoreLogic.TopBar.UpdateTolerance();
            }

            LightsUp.GamePage.Current.WarnEscape();
        }

        /// <summary>
        /// While shocked, FlashingTime accumulates until it reaches BUG_BURNING_INTERVAL, then
        /// Flash swaps frames and the timer restarts.
        /// </summary>
        public override void Update(System.TimeSpan elapsedTime, System.TimeSpan totalTime)
        {
            UpdateEyes(elapsedTime, totalTime);

            if (IsShocked)
            {
                if (FlashingTime < Global.BUG_BURNING_INTERVAL)
                {
                    FlashingTime += elapsedTime;
                }
                else
                {
                    FlashingTime = TimeSpan.Zero;
                    Flash();
                }
            }

            base.Update(elapsedTime, totalTime);
        }

        /// <summary>
        /// Toggles between columns 80 and 160; from any other column, such as the regular 0 or the
        /// angry 240, it goes to 80.
        /// </summary>
        private void Flash()
        {
            if (SourceRectangle.X == 80)
                SourceRectangle.X = 160;
            else
                SourceRectangle.X = 80;
        }
        #endregion

        #region Eyes
        /// <summary>
        /// Must run after SpriteSheet_Bug is loaded; the eye is registered with the page on its
        /// own, so DisposeEyes and Escape remove it separately.
        /// </summary>
        private void InitEyes()
        {
            EyeLeft = new MovableGameComponent(GamePage);
            EyeLeft.LoadSpriteSheet(SpriteSheet_Bug, 80, 80, 40, 40);
            EyeLeft.DrawOrder = Global.BUG_EYE_DRAW_ORDER;
            base.GamePage.Components.Add(EyeLeft);
        }

        /// <summary>
        /// With eyes open, BlinkTime runs up to BlinkInterval while the eye jumps to a random
        /// offset each RandomRotationInterval; then a blink starts and the next interval is rolled
        /// between 2000 and 3000 ms. While blinking, the closed frame (column 80) is held with no
        /// offset until BlinkDuration, then the eye reopens at column 0 and a new duration is
        /// rolled between 100 and 500 ms.
        /// </summary>
        private void UpdateEyes(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            if (EyeLeft != null)
            {
                #region Blinking logic
                if (IsBlinking)
                {
                    if (BlinkTime < BlinkDuration)
                    {
                        EyeLeft.SourceRectangle.X = 80;

                        EyePositionOffset.X = 0;
                        EyePositionOffset.Y = 0;

                        BlinkTime += elapsedTime;
                    }
                    else
                    {
                        EyeLeft.SourceRectangle.X = 0;

                        BlinkTime = TimeSpan.Zero;
                        BlinkDuration = TimeSpan.FromMilliseconds(Global.Random.Next(100, 500));

                        IsBlinking = false;
                    }
                }
                else
                {
                    if (BlinkTime < BlinkInterval)
                    {
                        BlinkTime += elapsedTime;

                        // Randomly rotating logic
                        if (SinceLastRotation < RandomRotationInterval)
                        {
                            SinceLastRotation += elapsedTime;
                        }
                        else
                        {
                            SinceLastRotation = TimeSpan.Zero;
                            RandomRotationInterval = TimeSpan.FromMilliseconds(Global.Random.Next(500, 1000));
                            EyePositionOffset.X = Global.Random.Next(-4, 4);
                            EyePositionOffset.Y = Global.Random.Next(-4, 4);
                        }
                    }
                    else
                    {
                        BlinkTime = TimeSpan.Zero;
                        BlinkInterval = TimeSpan.FromMilliseconds(Global.Random.Next(2000, 3000));
                        IsBlinking = true;
                    }
                }
                #endregion

                // Applied every frame, so the eye follows the body's Position while it moves.
                EyeLeft.SetPosition(Position + EyePositionOffset);
            }
        }

        private void ShowEyes()
        {
            EyeLeft.Visible = true;
        }

        private void HideEyes()
        {
            EyeLeft.Visible = false;
        }

        /// <summary>
        /// Nulling EyeLeft is what stops UpdateEyes from touching the removed component.
        /// </summary>
        private void DisposeEyes()
        {
            base.GamePage.Components.Remove(this.EyeLeft);
            EyeLeft = null;
        }

        /// <summary>
        /// Shows the angry column and scales the bug to twice its Scale; when that ends, a further
        /// BUG_MOVING_DURATION passes before the normal frame and eyes return and the guard is
        /// released. Each call past the guard plays a fresh bark instance at the app's effect
        /// volume.
        /// </summary>
        public void GetAngry()
        {
            if (IsAngry)
                return;

            HideEyes();
            SourceRectangle.X = 240;
            IsAngry = true;

            ScaleTransform(Scale, Scale*2, Global.BUG_MOVING_DURATION, true, sender => 
            {
                base.DelayExecute(Global.BUG_MOVING_DURATION, sender2 => {

                    // Change the eye back to normal
                    SourceRectangle.X = 0;
                    ShowEyes();

                    // Allow it to enter the angry mode again.
                    IsAngry = false;
                });
            });

            var instance = SE_Bark.CreateInstance();
            instance.Volume = App.SoundEffectVolume;
            instance.Play();
        }

        #endregion

        #region The score member
        private static SpriteFont ScoreFont { get; set; }
        /// <summary>
        /// Value depends on type, from 100 for Small to 500 for King, and is credited to the top
        /// bar. The text rises half the bug's height while fading in, drifts 5 pixels, then rises
        /// another half height while fading out and removes itself. Die calls this; Escape does
        /// not, so an escaped bug scores nothing.
        /// </summary>
        public void AddScore()
        {
            if ((ScoreFont) == null)
            {
                ScoreFont = base.GamePage.ContentManager.Load<SpriteFont>("Fonts/OrangeLET");
            }
            Score = new MovableGameComponent(GamePage);

            int ScoreValue = 100;
            switch (BugType)
            { 
                case BugType.Small:
                    {
                        ScoreValue = 100;
                    } break;
                case BugType.Medium:
                    {
                        ScoreValue = 200;
                    } break;
                case BugType.Large:
                    {
                        ScoreValue = 300;
                    } break;
                case BugType.Queen:
                    {
                        ScoreValue = 300;
                    } break;
                case BugType.King:
                    {
                        ScoreValue = 500;
                    } break;
            }

            Score.LoadText(ScoreFont, ScoreValue.ToString());
            Score.DrawOrder = Global.CELL_BURNT_SCORE_DRAW_ORDER;
            base.GamePage.Components.Add(Score);
            Score.SetPosition(base.Position);
            Score.MoveBy(0, -Height/2, Global.BUG_SCORE_FADING_DURATION, sender =>
            {
                Score.MoveBy(0, -5, Global.BUG_SCORE_FLOATING_DURATION, sender2 =>
                {
                    Score.MoveBy(0, -Height/2, Global.BUG_SCORE_FADING_DURATION, sender3 =>
                    {
                        Score.GamePage.Components.Remove(Score);
                    });

                    Score.Fade(255, 0, Global.BUG_SCORE_FADING_DURATION);
                });
            });
            Score.Fade(0, 255, Global.BUG_SCORE_FADING_DURATION);

            CoreLogic.TopBar.AddScore(ScoreValue);
        }
        #endregion

        #region Moving members and methods

        /// <summary>
        /// Places the bug above its column at y 100, sliding there when showTransition is true and
        /// jumping otherwise; only Board_X is read, so it must already be set.
        /// </summary>
        public void GetReady(bool showTransition = false)
        {
            if (showTransition)
            {
                base.MoveTo(Board_X * Global.CELL_WIDTH + Global.BoardOffset_X, 100f, Global.BUG_MOVING_DURATION);
            }
            else
                base.SetPosition(Board_X * Global.CELL_WIDTH + Global.BoardOffset_X, 100f);
        }

        /// <summary>
        /// Does nothing while a move animation is still running, so a second move never starts on
        /// top of the first.
        /// </summary>
        public void MoveAround()
        {
            if (IsMoving)
                return;

            if (ShouldMoveForward)
                MoveVerticallyForward();
            else
                ShouldMoveForward = true; // For next time, when this bug is being attached to a gift.
        }

        /// <summary>
        /// Queen and King aim two rows down and fall back to one if a bug holds the farther cell:
        /// from row 3, row 5 is tried, then row 4, and if both are taken the loop stops at 0 and
        /// the bug stays; they escape from row 6 on. Other types step one row and escape from row 7
        /// on. King and Medium then try a sideways step on the row they now hold, since the
        /// AttachedToCell setter already updated Board_Y.
        /// </summary>
        private void MoveVerticallyForward()
        {
            if (BugType == BugType.Queen | BugType == BugType.King)
            {
                // Queen and King jump up to two cells forward.
                if (Board_Y < 6)
                {
                    int JumpDistance = 2;

                    // Count the available cells
                    while (CoreLogic.Bubbles[Board_Y + JumpDistance, Board_X].AttachedBug != null)
                    {
                        JumpDistance--;
                        if (JumpDistance <= 0)
                            break;
                    }

                    // If there is available cells for this jump distance.
                    if (JumpDistance > 0)
                    {
                        AttachedToCell = CoreLogic.Bubbles[Board_Y + JumpDistance, Board_X];

                        base.MoveTo(WhereItShouldBe, Global.BUG_MOVING_DURATION, sender =>
                        {
                            CheckGiftCollision();
                        });
                    }

                    if (BugType == BugType.King)
                    {
                        TryMoveHorizontally();
                    }
                }
                else
                {
                    Escape();
                    return;
                }
            }
            else
            {
                // Other types step one row unless a bug holds the cell below, and from row 7 they
                // escape.
                if (Board_Y < 7)
                {
                    if (CoreLogic.Bubbles[Board_Y + 1, Board_X].AttachedBug == null)
                    {
                        AttachedToCell = CoreLogic.Bubbles[Board_Y + 1, Board_X];

                        // Bug knows its attached cell already.
                        base.MoveTo(WhereItShouldBe, Global.BUG_MOVING_DURATION, sender =>
                        {
                            CheckGiftCollision();
                        });
                    }

                    if (BugType == BugType.Medium)
                    {
                        TryMoveHorizontally();
                    }
                }
                else
                {
                    Escape();
                }
            }
        }

        private void CheckGiftCollision()
        {
            // Check if the has a gift, check the gift type, Bomb will trigger, other wise will enlarge the gift holder.
            if (AttachedToCell.AttachedGift != null)
            {
                if (AttachedToCell.AttachedGift.GiftType == GiftType.Bomb)
                {
                    AttachedToCell.AttachedGift.TriggerAsBomb();
                }
                else
                {
                    // Abort the gift, release it from the holder back to the gifts pool.
                    AttachedToCell.AttachedGift.Abort();
                }
            }
        }

        /// <summary>
        /// Columns 0 and 4 can only step inward; elsewhere a coin flip picks which neighbour to try
        /// first, and the other side is tried if that one holds a bug. If both are taken, no move
        /// starts.
        /// </summary>
        private void TryMoveHorizontally()
        {
            bool Success = false;

            if (Board_X == 0)
            {
                if (CoreLogic.Bubbles[Board_Y, 1].AttachedBug == null)
                {
                    AttachedToCell = CoreLogic.Bubbles[Board_Y, 1];
                    Success = true;
                }
            }
            else if (Board_X == 4)
            {
                if (CoreLogic.Bubbles[Board_Y, 3].AttachedBug == null)
                {
                    AttachedToCell = CoreLogic.Bubbles[Board_Y, 3];
                    Success = true;
                }
            }
            else
            {
                int random = Global.Random.Next(2);
                if (random == 0)
                {
                    if (CoreLogic.Bubbles[Board_Y, Board_X - 1].AttachedBug == null)
                    {
                        AttachedToCell = CoreLogic.Bubbles[Board_Y, Board_X - 1];
                        Success = true;
                    }
                    else if (CoreLogic.Bubbles[Board_Y, Board_X + 1].AttachedBug == null)
                    {
                        AttachedToCell = CoreLogic.Bubbles[Board_Y, Board_X + 1];
                        Success = true;
                    }
                }
                else
                {
                    if (CoreLogic.Bubbles[Board_Y, Board_X + 1].AttachedBug == null)
                    {
                        AttachedToCell = CoreLogic.Bubbles[Board_Y, Board_X + 1];
                        Success = true;
                    }
                    else if (CoreLogic.Bubbles[Board_Y, Board_X - 1].AttachedBug == null)
                    {
                        AttachedToCell = CoreLogic.Bubbles[Board_Y, Board_X - 1];
                        Success = true;
                    }
                }
            }

            if (Success)
            {
                base.MoveTo(WhereItShouldBe, Global.BUG_MOVING_DURATION, sender =>
                    {
                        CheckGiftCollision();
                    });
            }
        }
        #endregion
    }
}
