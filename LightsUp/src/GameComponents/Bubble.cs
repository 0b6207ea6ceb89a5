/*
 * A board cell in a pipe-style puzzle. Its type and quarter-turn count decide which of its four
 * sides carry an antenna, and a neighbour counts as connected when it has the facing antenna or is
 * Unknown. After a rotation finishes, CoreLogic walks the connection tree and each cell in it
 * shows left-border, right-border or hint state. If a hint lasts its full duration, CoreLogic sets
 * fire. Burn then spreads depth-first through connected cells, extending ElectricFlow node chains,
 * and Update finishes burning and bombing after fixed durations. The attached bug and gift share
 * the cell's board coordinates, and the sprite sheet and sound instances are static and loaded
 * once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using GameInfrastructure;
using LightsUp.GameLogics;
using GartatiaElectricEffect;

namespace LightsUp.GameComponents
{
    /// <summary>
    /// Position, Width, Height, Rotation, IsMoving, IsRotating and the Rotate and Fade animations
    /// come from MovableGameComponent. The Bubbles grid, game state and fire handling come from
    /// CoreLogic.
    /// </summary>
    public class Bubble : MovableGameComponent
    {
        /// <summary>
        /// Gets the app.
        /// </summary>
        /// <value>The app.</value>
        App App { get { return Application.Current as App; } }

        /// <summary>
        /// Radius given to AddNode for nodes inside the board. Radius 0 is used for the node a new
        /// fire starts from and for an exit on the right edge (Board_X == 4).
        /// </summary>
        const int ELECTRIC_NODE_RADIUS = 20;
        /// <summary>
        /// Side the fire came in through. Burn does not extend a flow out of this side, and
        /// BurnNeighbours hands no flow back through it.
        /// </summary>
        Direction BurningFrom;

        /// <summary>
        /// Shared by every bubble and its hint overlay; the first InitMyself call loads it.
        /// </summary>
        public static Texture2D SpriteSheet_Steel { get; set; }

        BubbleType _BubbleType;
        public BubbleType BubbleType
        {
            get { return _BubbleType; }
            set
            {
                // Picks the sprite-sheet row in 80-pixel steps, matching the 80x80 frames loaded
                // in MaterialType. Cross and Unknown share row 0. Antennas are not recomputed
                // here; InitMyself calls RotateAntennas after setting the type.
                _BubbleType = value;
                switch (value)
                {
                    case BubbleType.I:
                        SourceRectangle.Y = 160;
                        break;
                    case BubbleType.L:
                        SourceRectangle.Y = 240;
                        break;
                    case BubbleType.T:
                        SourceRectangle.Y = 320;
                        break;
                    case BubbleType.Cross:
                        SourceRectangle.Y = 0;
                        break;
                    case BubbleType.Half:
                        SourceRectangle.Y = 80;
                        break;
                    case BubbleType.Unknown:
                        SourceRectangle.Y = 0;
                        // Only Unknown cells get the fog overlay.
                        InitUnknownCell();
                        break;
                    default:
                        break;
                }
            }
        }

        public bool IsPositive;
        public bool IsNegative;

        int _Board_X;
        /// <summary>
        /// Gets or sets the board_ x.
        /// </summary>
        /// <value>The board_ x.</value>
        public int Board_X
        {
            get { return _Board_X; }
            set
            {
                // Keeps an attached bug or gift on the same board column as the cell. Board_Y does
                // the same for the row.
                _Board_X = value;
                if (AttachedBug != null)
                {
                    AttachedBug.Board_X = _Board_X;
                }
                if (AttachedGift != null)
                {
                    AttachedGift.Board_X = _Board_X;
                }
            }
        }

        int _Board_Y;
        /// <summary>
        /// Gets or sets the board_ Y.
        /// </summary>
        /// <value>The board_ Y.</value>
        public int Board_Y
        {
            get { return _Board_Y; }
            set
            {
                _Board_Y = value;
                if (AttachedBug != null)
                {
                    AttachedBug.Board_Y = _Board_Y;
                }
                if (AttachedGift != null)
                {
                    AttachedGift.Board_Y = _Board_Y;
                }
            }
        }

        /// <summary>
        /// Recomputed only by RotateAntennas; GetConnections reads them on this cell and on its
        /// neighbours.
        /// </summary>
        public bool TopAntenna;
        public bool BottomAntenna;
        public bool LeftAntenna;
        public bool RightAntenna;

        bool _IsBurning;
        /// <summary>
        /// Set by GetBurnt. It is cleared again when the cell holds a bomb gift or a bug that
        /// survives, so that cell can burn again.
        /// </summary>
        public bool Burnt;

        /// <summary>
        /// Overlay faded in over the hint duration on top of a cell in Hint state;
        /// PlayHintAnimation adds it to the page and removes it again.
        /// </summary>
        MovableGameComponent HintAnimation;

        Vector2 _WhereItShouldBe = new Vector2(0, 0);
        public Vector2 WhereItShouldBe
        {
            get
            {
                // Screen position for the current board slot. For example, with a Width of 80,
                // Board_X 2 gives X = 160 + BoardOffset_X.
                _WhereItShouldBe.X = Board_X * Width + Global.BoardOffset_X;
                _WhereItShouldBe.Y = Board_Y * Height + Global.BoardOffset_Y;
                return _WhereItShouldBe;
            }
        }

        public bool IsBurning { get { return _IsBurning; } }

        CellState _State;
        public CellState State
        {
            get { return _State; }
            set
            {
                // Acts only on a change. An Unknown cell does not store the new state and just
                // shows column 480. Frozen and Burnt share column 400.
                if (_State != value)
                {
                    if (BubbleType == BubbleType.Unknown)
                    {
                        SourceRectangle.X = 480;
                        return;
                    }
                    _State = value;
                    switch (_State)
                    {
                        case CellState.Normal:
                            SourceRectangle.X = 0;
                            break;
                        case CellState.LeftBorderConnected:
                            SourceRectangle.X = 80;
                            break;
                        case CellState.RightBorderConnected:
                            SourceRectangle.X = 160;
                            break;
                        case CellState.Hint:
                            SourceRectangle.X = 240;
                            // Restarting the timer makes Update count a full
                            // CONNECTION_HINT_DURATION before SetFire. The overlay fade runs over
                            // the same duration.
                            HintTimeSpan = new TimeSpan();
                            PlayHintAnimation();
                            break;
                        case CellState.Frozen:
                            SourceRectangle.X = 400;
                            break;
                        case CellState.Burnt:
                            SourceRectangle.X = 400;
                            break;
                        default:
                            break;
                    }
                }

            }
        }

        /// <summary>
        /// Counts up in Update while the cell is in Hint state and the game is not burning.
        /// </summary>
        public TimeSpan HintTimeSpan = new TimeSpan();
        TimeSpan BurningTimeSpan = new TimeSpan();

        SoundEffect SE_CellRotate;
        /// <summary>
        /// The sound instances are static, so all bubbles share one of each. InitMyself creates
        /// them only when they are still null.
        /// </summary>
        public static SoundEffectInstance SEI_CellRotate;
        static SoundEffect SE_ConnectionHint;
        public static SoundEffectInstance SEI_ConnectionHint;

        /// <summary>
        /// Initializes a new instance of the <see cref="Bubble"/> class.
        /// </summary>
        /// <param name="gamePage">The game page.</param>
        /// <param name="bubbleType">Type of the bubble.</param>
        /// <param name="rotationQuarterCount">The rotation quarter count.</param>
        public Bubble(IGamePage gamePage, BubbleType bubbleType, int rotationQuarterCount)
            : base(gamePage)
        {
            // Created before InitMyself, because InitMyself loads the sprite sheet into it.
            HintAnimation = new MovableGameComponent(GamePage);
            HintAnimation.DrawOrder = Global.CELL_HINT_DRAW_ORDER;
            InitMyself(bubbleType, rotationQuarterCount);
        }

        /// <summary>
        /// Also called by TurnIntoKnownCell to rebuild an Unknown cell as a known one. BubbleType
        /// must be set before State, because the State setter checks for Unknown.
        /// </summary>
        void InitMyself(BubbleType bubbleType, int rotationQuarterCount)
        {
            if (SpriteSheet_Steel == null)
            {
                SpriteSheet_Steel = GamePage.ContentManager.Load<Texture2D>("SteelCells");
            }
            if (SEI_CellRotate == null)
            {
                SE_CellRotate = GamePage.ContentManager.Load<SoundEffect>("Audio/CellRotate");
                SEI_CellRotate = SE_CellRotate.CreateInstance();
                SEI_CellRotate.Volume = App.SoundEffectVolume;
            }
            if (SEI_ConnectionHint == null)
            {
                SE_ConnectionHint = GamePage.ContentManager.Load<SoundEffect>("Audio/ConnectionHint");
                SEI_ConnectionHint = SE_ConnectionHint.CreateInstance();
                SEI_ConnectionHint.Volume = App.SoundEffectVolume;
            }
            
            // Loads this cell's sprite sheet only on the first call; MaterialType ignores an
            // unchanged value.
            MaterialType = MaterialType.Steel;
            HintAnimation.LoadSpriteSheet(SpriteSheet_Steel, 80, 80, 40, 40);
            HintAnimation.SourceRectangle.X = 320;

            BubbleType = bubbleType;
            State = CellState.Normal;
            // The visual rotation is set directly, and the quarter count is then rebuilt from 0 so
            // the antennas match it. For example, 3 quarters gives Rotation -3π/2 and
            // RotationQuarterCount 3.
            Rotation = -rotationQuarterCount * MathHelper.PiOver2;
            RotationQuarterCount = 0;
            RotateAntennas(rotationQuarterCount);
        }

        /// <summary>
        /// Unlinks the bug and gift first so they no longer point at a disposed cell. The fog of
        /// an Unknown cell goes with it.
        /// </summary>
        public void Destroy()
        {
            GamePage.Components.Remove(UnknownForeground);
            if (AttachedBug != null)
            {
                AttachedBug.AttachedToCell = null;
            }
            if (AttachedGift != null)
            {
                AttachedGift.AttachedToCell = null;
            }
            Dispose();
        }

        /// <summary>
        /// Updates the specified element time span.
        /// </summary>
        /// <param name="elapsedTime">The elapsed time span.</param>
        /// <param name="totalTime">The total time span.</param>
        public override void Update(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            // The hint, burn and bomb timers each advance by the frame's elapsed time. When a
            // timer runs out it fires its action; GetBurnt and GetBombed clear their flags, so
            // each runs once.
            base.Update(elapsedTime, totalTime);

            // After the hint timer reaches the duration, it stops advancing. SetFire is then
            // reached on every later frame while the game is not Burning and the cell is still in
            // Hint state.
            if (CoreLogic.CurrentGameState != GameState.Burning && State == CellState.Hint)
            {
                if (HintTimeSpan < Global.CONNECTION_HINT_DURATION)
                {
                    HintTimeSpan += elapsedTime;
                }
                else
                {
                    CoreLogic.SetFire(this);
                }
            }

            if (IsBurning)
            {
                if (BurningTimeSpan < Global.BURNING_DURATION)
                {
                    BurningTimeSpan += elapsedTime;
                }
                else
                {
                    GetBurnt();
                }
            }

            if (IsBeingBombed)
            {
                if (BombingTimeSpan < Global.BOMBING_DURATION)
                {
                    BombingTimeSpan += elapsedTime;
                }
                else
                {
                    GetBombed();
                }
            }

            // Only one overlay follows the moving cell: the gift first, else the bug, else the
            // fog.
            if (IsMoving)
            {
                if (AttachedGift != null)
                {
                    AttachedGift.SetPosition(Position);
                }
                else if (AttachedBug != null)
                {
                    AttachedBug.SetPosition(Position);
                }
                else if (UnknownForeground != null)
                {
                    UnknownForeground.SetPosition(Position);
                }
            }
        }

        public override void Draw(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            base.Draw(elapsedTime, totalTime);
        }

        /// <summary>
        /// Adds quarters modulo 4, then sets the antennas from a fixed table per type. Each added
        /// quarter moves every antenna one side counter-clockwise. For example, L goes from
        /// top+right to top+left, then bottom+left, then bottom+right. Cross always has all four
        /// antennas and Unknown has none.
        /// </summary>
        void RotateAntennas(int quarters = 1)
        {
            RotationQuarterCount += quarters;
            RotationQuarterCount %= 4;

            switch (BubbleType)
            {
                case BubbleType.I:
                    if (RotationQuarterCount == 0 || RotationQuarterCount == 2)
                    {
                        TopAntenna = BottomAntenna = true;
                        LeftAntenna = RightAntenna = false;
                    }
                    else if (RotationQuarterCount == 1 || RotationQuarterCount == 3)
                    {
                        TopAntenna = BottomAntenna = false;
                        LeftAntenna = RightAntenna = true;
                    }
                    break;
                case BubbleType.L:
                    if (RotationQuarterCount == 0)
                    {
                        TopAntenna = RightAntenna = true;
                        BottomAntenna = LeftAntenna = false;
                    }
                    else if (RotationQuarterCount == 1)
                    {
                        TopAntenna = LeftAntenna = true;
                        BottomAntenna = RightAntenna = false;
                    }
                    else if (RotationQuarterCount == 2)
                    {
                        TopAntenna = RightAntenna = false;
                        BottomAntenna = LeftAntenna = true;
                    }
                    else if (RotationQuarterCount == 3)
                    {
                        TopAntenna = LeftAntenna = false;
                        BottomAntenna = RightAntenna = true;
                    }
                    break;
                case BubbleType.T:
                    if (RotationQuarterCount == 0)
                    {
                        LeftAntenna = RightAntenna = BottomAntenna = true;
                        TopAntenna = false;
                    }
                    else if (RotationQuarterCount == 1)
                    {
                        TopAntenna = RightAntenna = BottomAntenna = true;
                        LeftAntenna = false;
                    }
                    else if (RotationQuarterCount == 2)
                    {
                        LeftAntenna = RightAntenna = TopAntenna = true;
                        BottomAntenna = false;
                    }
                    else if (RotationQuarterCount == 3)
                    {
                        LeftAntenna = TopAntenna = BottomAntenna = true;
                        RightAntenna = false;
                    }
                    break;
                case BubbleType.Cross:
                    LeftAntenna = RightAntenna = TopAntenna = BottomAntenna = true;
                    break;
                case BubbleType.Half:
                    if (RotationQuarterCount == 0)
                    {
                        RightAntenna = TopAntenna = LeftAntenna = false;
                        BottomAntenna = true;
                    }
                    else if (RotationQuarterCount == 1)
                    {
                        TopAntenna = LeftAntenna = BottomAntenna = false;
                        RightAntenna = true;
                    }
                    else if (RotationQuarterCount == 2)
                    {
                        LeftAntenna = BottomAntenna = RightAntenna = false;
                        TopAntenna = true;
                    }
                    else if (RotationQuarterCount == 3)
                    {
                        BottomAntenna = RightAntenna = TopAntenna = false;
                        LeftAntenna = true;
                    }
                    break;
                case BubbleType.Unknown:
                    LeftAntenna = RightAntenna = TopAntenna = BottomAntenna = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Rotates this instance.
        /// </summary>
        public void Rotate()
        {
            // A cell carrying a bug cannot be turned; the bug reacts instead.
            if (AttachedBug != null)
            {
                AttachedBug.GetAngry();
            }
            else
            {
                State = CellState.Normal;

                List<Bubble> orderedTree = new List<Bubble>();
                orderedTree.Add(this);
                CoreLogic.UpdateBoard(orderedTree);

                // The draw order stays raised until the turn's callback restores it.
                DrawOrder = Global.CELL_ROTATING_DRAW_ORDER;
                base.Rotate(90f, Global.ROTATION_DURATION, false, (obj) =>
                {
                    Bubble cell = (Bubble)obj;
                    cell.DrawOrder = Global.CELL_NORMAL_DRAW_ORDER;
                    // Antennas change only when the animation ends, so connection checks during
                    // the turn still see the old layout.
                    cell.RotateAntennas();
                    bool isConnectionHint = false;
                    bool isCompleteHint = false;
                    List<Bubble> tree = new List<Bubble>();
                    // Collects the cells connected to this one and two flags. Each cell in the
                    // tree gets the connection flag as its left-border input and the complete flag
                    // as its right-border input, so both flags together mean Hint.
                    CoreLogic.GetConnectionTree(cell, ref tree, ref isConnectionHint, ref isCompleteHint);
                    foreach (var item in tree)
                    {
                        item.SetState(isConnectionHint, isCompleteHint);
                    }
                    CoreLogic.RotationSparkle.Flash(this);
                    if (isConnectionHint && isCompleteHint)
                    {
                        // Stopping first restarts the shared instance for this rotation.
                        SEI_ConnectionHint.Stop();
                        SEI_ConnectionHint.Play();
                    }
                });
                SEI_CellRotate.Play();
            }
        }

        #region Burn

        public List<Bubble> GetConnections()
        {
            TopConnectedBubble = null;
            LeftConnectedBubble = null;
            BottomConnectedBubble = null;
            RightConnectedBubble = null;
            List<Bubble> connectedBubbles = new List<Bubble>();
            if (TopAntenna && Board_Y > 0)
            {
                Bubble topBubble = CoreLogic.Bubbles[Board_Y - 1, Board_X];
                // An Unknown neighbour has no antennas but still accepts a connection from any
                // side.
                if (topBubble != null && (topBubble.BottomAntenna || topBubble.BubbleType == BubbleType.Unknown))
                {
                    connectedBubbles.Add(topBubble);
                    TopConnectedBubble = topBubble;
                }
            }
            if (LeftAntenna && Board_X > 0)
            {
                Bubble leftBubble = CoreLogic.Bubbles[Board_Y, Board_X - 1];
                if (leftBubble != null && (leftBubble.RightAntenna || leftBubble.BubbleType == BubbleType.Unknown))
                {
                    connectedBubbles.Add(leftBubble);
                    LeftConnectedBubble = leftBubble;
                }
            }
            if (BottomAntenna && Board_Y < 7)
            {
                Bubble bottomBubble = CoreLogic.Bubbles[Board_Y + 1, Board_X];
                if (bottomBubble != null && (bottomBubble.TopAntenna || bottomBubble.BubbleType == BubbleType.Unknown))
                {
                    connectedBubbles.Add(bottomBubble);
                    BottomConnectedBubble = bottomBubble;
                }
            }
            if (RightAntenna && Board_X < 4)
            {
                Bubble rightBubble = CoreLogic.Bubbles[Board_Y, Board_X + 1];
                if (rightBubble != null && (rightBubble.LeftAntenna || rightBubble.BubbleType == BubbleType.Unknown))
                {
                    connectedBubbles.Add(rightBubble);
                    RightConnectedBubble = rightBubble;
                }
            }
            return connectedBubbles;
        }

        public void Burn(Direction burningFrom, ElectricFlow passingInElectricFlow)
        {
            // _IsBurning is set before BurnNeighbours runs. Because of that, this guard stops fire
            // from re-entering the cell it came from or looping around a ring of cells.
            if (Burnt || IsBurning || IsRotating)
            {
                return;
            }
            if (State != CellState.Frozen)
            {
                // A Frozen cell ignores SetState, so later hint updates cannot change its look
                // while it burns.
                State = CellState.Frozen;
            }
            BurningFrom = burningFrom;
            if (AttachedGift != null)
            {
                AttachedGift.Collect();
            }
            if (AttachedBug != null)
            {
                AttachedBug.Shock();
            }
            if (BubbleType == BubbleType.Unknown)
            {
                // The fog spins and the cell becomes a known type. The fire stops here, because
                // _IsBurning is never set and no neighbours are burned.
                TurnIntoKnownCell();
                return;
            }
            if (passingInElectricFlow == null)
            {
                // A null flow means fire starts at this cell, or no flow was stored for the side
                // it came in through. A new flow begins at the cell's left edge with radius 0.
                passingInElectricFlow = PickUpAnElectricFlow();
                passingInElectricFlow.AddNode(new Vector2(Position.X - Width / 2, Position.Y), 0);
            }
            passingInElectricFlow.AddNode(Position, ELECTRIC_NODE_RADIUS);
            ElectricFlow newFlow = null;
            // Sides are tried in the order right, top, bottom, left. The first open side other
            // than the entry side extends the incoming flow. Each later side takes a new flow that
            // starts at the cell centre. For example, a T cell at quarter 0 entered from the left
            // extends the incoming flow to the right and starts a second flow toward the bottom.
            if (RightAntenna && BurningFrom != Direction.Right)
            {
                newFlow = passingInElectricFlow;
                passingInElectricFlow = null;
                int nodeRadius = Board_X == 4 ? 0 : ELECTRIC_NODE_RADIUS;
                newFlow.AddNode(new Vector2(Position.X + Width / 2, Position.Y), nodeRadius);
                FlowAtTop = newFlow;
                FlowAtRight = newFlow;
            }
            if (TopAntenna && BurningFrom != Direction.Top)
            {
                if (passingInElectricFlow == null)
                {
                    passingInElectricFlow = PickUpAnElectricFlow();
                    passingInElectricFlow.AddNode(new Vector2(Position.X, Position.Y), ELECTRIC_NODE_RADIUS);
                }
                newFlow = passingInElectricFlow;
                passingInElectricFlow = null;
                newFlow.AddNode(new Vector2(Position.X, Position.Y - Height / 2), ELECTRIC_NODE_RADIUS);
                FlowAtTop = newFlow;
            }
            if (BottomAntenna && BurningFrom != Direction.Bottom)
            {
                if (passingInElectricFlow == null)
                {
                    passingInElectricFlow = PickUpAnElectricFlow();
                    passingInElectricFlow.AddNode(new Vector2(Position.X, Position.Y), ELECTRIC_NODE_RADIUS);
                }
                newFlow = passingInElectricFlow;
                passingInElectricFlow = null;
                newFlow.AddNode(new Vector2(Position.X, Position.Y + Height / 2), ELECTRIC_NODE_RADIUS);
                FlowAtBottom = newFlow;
            }
            if (LeftAntenna && BurningFrom != Direction.Left)
            {
                if (passingInElectricFlow == null)
                {
                    passingInElectricFlow = PickUpAnElectricFlow();
                    passingInElectricFlow.AddNode(new Vector2(Position.X, Position.Y), ELECTRIC_NODE_RADIUS);
                }
                newFlow = passingInElectricFlow;
                passingInElectricFlow = null;
                newFlow.AddNode(new Vector2(Position.X - Width / 2, Position.Y), ELECTRIC_NODE_RADIUS);
                FlowAtLeft = newFlow;
            }
            // The fire is spread before this call returns. Only the burnt look waits for
            // BURNING_DURATION in Update.
            _IsBurning = true;
            BurningTimeSpan = new TimeSpan(0);
            BurnNeighbours();
        }

        void GetBurnt()
        {
            // Life is read before Wound is called. A bug with more than one life, or a bomb gift,
            // leaves the cell unburnt and Normal.
            _IsBurning = false;
            Burnt = true;
            State = CellState.Burnt;
            if (AttachedGift != null && AttachedGift.GiftType == GiftType.Bomb)
            {
                Burnt = false;
                State = CellState.Normal;
            }
            if (AttachedBug != null)
            {
                if (AttachedBug.Life > 1)
                {
                    Burnt = false;
                    State = CellState.Normal;
                }
                AttachedBug.Wound();
            }
        }

        ElectricFlow FlowAtTop;
        ElectricFlow FlowAtLeft;
        ElectricFlow FlowAtBottom;
        ElectricFlow FlowAtRight;

        /// <summary>
        /// Each connected neighbour is burned with the opposite side as its entry, and receives the
        /// flow stored for the shared edge. For example, the top neighbour is entered from Bottom
        /// with FlowAtTop. A neighbour on this cell's own entry side matches no branch and is
        /// passed Top with no flow. If that neighbour is the cell the fire came from, its guard
        /// returns at once.
        /// </summary>
        void BurnNeighbours()
        {
            List<Bubble> connectedBubbles = GetConnections();
            ElectricFlow passingInElectricFlow;
            Direction burningFrom;
            foreach (var bubble in connectedBubbles)
            {
                passingInElectricFlow = null;
                burningFrom = Direction.Top;
                if (bubble == TopConnectedBubble && BurningFrom != Direction.Top)
                {
                    burningFrom = Direction.Bottom;
                    passingInElectricFlow = FlowAtTop;
                }
                else if (bubble == LeftConnectedBubble && BurningFrom != Direction.Left)
                {
                    burningFrom = Direction.Right;
                    passingInElectricFlow = FlowAtLeft;
                }
                else if (bubble == BottomConnectedBubble && BurningFrom != Direction.Bottom)
                {
                    burningFrom = Direction.Top;
                    passingInElectricFlow = FlowAtBottom;
                }
                else if (bubble == RightConnectedBubble && BurningFrom != Direction.Right)
                {
                    burningFrom = Direction.Left;
                    passingInElectricFlow = FlowAtRight;
                }
                bubble.Burn(burningFrom, passingInElectricFlow);
            }
        }

        #endregion

        #region bomb

        public void Bomb()
        {
            // A bomb gift is triggered only once. Any other gift is collected.
            if (AttachedGift != null)
            {
                if (AttachedGift.GiftType == GiftType.Bomb)
                {
                    if (!AttachedGift.BombTriggered)
                    {
                        AttachedGift.TriggerAsBomb();
                    }
                }
                else
                {
                    AttachedGift.Collect();
                }
            }
            if (AttachedBug != null)
            {
                AttachedBug.Shock();
            }
            // The cell shows the burnt column at once; GetBombed runs after BOMBING_DURATION has
            // passed in Update.
            IsBeingBombed = true;
            BombingTimeSpan = new TimeSpan(0);
            State = CellState.Burnt;
        }

        void GetBombed()
        {
            // Finishing a bomb returns the cell to Normal and kills any attached bug, whatever its
            // life count.
            IsBeingBombed = false;
            Bombed = true;
            State = CellState.Normal;
            if (AttachedBug != null)
            {
                AttachedBug.Die();
            }
        }

        #endregion

        #region Gift

        public Gift AttachedGift { get; set; }

        #endregion

        #region Bug

        Bug _AttachedBug;
        /// <summary>
        /// Gets or sets the attached bug.
        /// </summary>
        /// <value>The attached bug.</value>
        public Bug AttachedBug
        {
            get { return _AttachedBug; }
            set { _AttachedBug = value; }
        }

        #endregion

        #region Hint

        public void SetState(bool leftBorderDetected, bool rightBorderDetected)
        {
            // Frozen cells are burning, so they keep their look.
            if (State == CellState.Frozen)
            {
                return;
            }
            // Both flags false gives Normal, left only gives LeftBorderConnected, right only gives
            // RightBorderConnected, and both give Hint. Setting Hint again on a cell already in
            // Hint does not restart its timer, because the State setter ignores unchanged values.
            CellState nextState = CellState.Normal;
            if (!leftBorderDetected && !rightBorderDetected)
            {
                nextState = CellState.Normal;
            }
            else if (leftBorderDetected && !rightBorderDetected)
            {
                nextState = CellState.LeftBorderConnected;
            }
            else if (!leftBorderDetected && rightBorderDetected)
            {
                nextState = CellState.RightBorderConnected;
            }
            else if (leftBorderDetected && rightBorderDetected)
            {
                nextState = CellState.Hint;
            }
            State = nextState;
        }

        #endregion

        #region PlayHintAnimation

        void PlayHintAnimation()
        {
            // Copies the row, position and rotation so the overlay lines up with this cell's frame
            // in the hint column.
            HintAnimation.SourceRectangle.Y = SourceRectangle.Y;
            HintAnimation.SetPosition(Position);
            HintAnimation.Rotation = Rotation;
            // Removing before adding keeps a single registration if a new hint starts before the
            // previous fade ends.
            GamePage.Components.Remove(HintAnimation);
            GamePage.Components.Add(HintAnimation);
            HintAnimation.Fade(0, 255, Global.CONNECTION_HINT_DURATION, true, (sender) =>
            {
                GamePage.Components.Remove(HintAnimation);
            });

        }

        #endregion

        #region fog less part

        MovableGameComponent UnknownForeground { get; set; }

        void InitUnknownCell()
        {
            // Created once; Update moves it with the cell, and Destroy or TurnIntoKnownCell remove
            // it from the page.
            if (UnknownForeground == null)
            {
                UnknownForeground = new MovableGameComponent(GamePage);
                UnknownForeground.LoadBaseTexture("UnknownForeground");
                UnknownForeground.DrawOrder = 7;
                GamePage.Components.Add(UnknownForeground);
            }
        }

        void TurnIntoKnownCell()
        {
            // When the spin ends, CoreLogic is asked for types until one is not Unknown.
            // InitMyself then rebuilds the sprite row, state, rotation and antennas. The fog is
            // dropped, and the null reference stops Update from moving it.
            UnknownForeground.Rotate(360 * 10, Global.BURNING_DURATION, true, (sender) =>
            {
                BubbleType type = CoreLogic.GetBubbleType();
                while (type == BubbleType.Unknown)
                {
                    type = CoreLogic.GetBubbleType();
                }
                int rotationQuarterCount = CoreLogic.GetRotation();
                InitMyself(type, rotationQuarterCount);
                GamePage.Components.Remove(UnknownForeground);
                UnknownForeground = null;
            });

            return;
        }

        #endregion

        #region MaterialType

        public MaterialType _MaterialType = MaterialType.None;
        public MaterialType MaterialType
        {
            get { return _MaterialType; }
            set
            {
                // Acts only on a change. The field starts as None, so the first assignment of
                // Steel loads the 80x80-frame sheet into this component.
                if (_MaterialType != value)
                {
                    _MaterialType = value;

                    switch (_MaterialType)
                    {
                        case MaterialType.None:
                            break;
                        case MaterialType.Steel:
                            LoadSpriteSheet(SpriteSheet_Steel, 80, 80, 40, 40);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Each call adds a new flow to CoreLogic's electric effect; Burn adds its nodes.
        /// </summary>
        ElectricFlow PickUpAnElectricFlow()
        {
            return CoreLogic.BurningEffect.ElectricEffect.AddFlow();
        }

        /// <summary>
        /// Filled by GetConnections. BurnNeighbours compares these by reference to find which side
        /// a neighbour is on.
        /// </summary>
        public Bubble TopConnectedBubble;
        public Bubble LeftConnectedBubble;
        public Bubble BottomConnectedBubble;
        public Bubble RightConnectedBubble;

        /// <summary>
        /// Kept in 0 to 3 by RotateAntennas; Clone passes it on to rebuild the same layout.
        /// </summary>
        public int RotationQuarterCount;

        public bool Bombed;
        public bool IsBeingBombed;
        TimeSpan BombingTimeSpan = new TimeSpan();
    }
}
