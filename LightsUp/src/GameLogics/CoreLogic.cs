/*
 * Keeps the game's shared state in static fields (the bubble grid indexed [row, column], bugs,
 * gifts and the current level) and applies the board rules to it. Initialize must run first: it
 * binds the page, empties the grid and lists, creates effect components, and starts or restores a
 * level. UpdateBoard groups linked bubbles by depth-first search; a group is connected when it
 * reaches a left-antenna bubble in column 0 and a right-antenna bubble in column 4, or holds a
 * frozen one. PopulateBubbles fills empty cells with capped random types, retrying candidates that
 * would connect at once; GetGifts and AddBugs then place items on the filled grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GartatiaTools;
using LightsUp.GameComponents;
using GameInfrastructure;

namespace LightsUp.GameLogics
{
    #region "Core Logic"

    public class CoreLogic
    {
        public static bool GamePaused = false;
        /// <summary>
        /// Indexed [Board_Y, Board_X]; a null entry is an empty cell.
        /// </summary>
        public static Bubble[,] Bubbles = new Bubble[Global.BOARD_ROW_COUNT, Global.BOARD_COLUMN_COUNT];
        public static List<Bug> Bugs = new List<Bug>();
        /// <summary>
        /// Many members dereference this, so Initialize must set it before they are used.
        /// </summary>
        public static GameLevel CurrentGameLevel = null;
        public static IGamePage CurrentGamePage;
        public static Flame RotationSparkle = null;
        /// <summary>
        /// Per-game counters; Initialize sets both back to zero.
        /// </summary>
        public static int CurrentRoundEnemyKill = 0;
        public static int ChainCount = 0;
        public static bool LightningBurn = false;
        /// <summary>
        /// When set, cells, gifts and bugs come from tutorial presets instead of random generation.
        /// </summary>
        public static bool UsePresets = false;

        /// <summary>
        /// Caps read by GetBubbleType: a type leaves the pool once the board holds this many of it.
        /// </summary>
        const int MAX_CROSS_COUNT = 2;
        const int MAX_T_COUNT = 4;
        const int MAX_I_COUNT = 12;
        const int MAX_HALF_COUNT = 1;
        /// <summary>
        /// A cap of zero is always reached because a count is never negative, so Unknown is always
        /// removed from the pool.
        /// </summary>
        const int MAX_UNKNOWN_COUNT = 0;
        /// <summary>
        /// Retry state kept between GetBubble calls: the types and rotations already rejected for
        /// the cell being filled. A call without a denied bubble clears both.
        /// </summary>
        private static List<BubbleType> deniedTypes = new List<BubbleType>();
        private static List<int> deniedRotations = new List<int>();

        private static Random random = new Random();

        private static BombExplosion _BombExplosion = null;

        /// <summary>
        /// Candidate types for GetBubbleType; InitBubbleTypePool resets it to all six types, and
        /// GetBubbleType removes or re-adds the capped ones.
        /// </summary>
        static List<BubbleType> BubbleTypePool = new List<BubbleType>();

        private static App App
        {
            get
            {
                return Application.Current as App;
            }
        }

        /// <summary>
        /// Forwards to the current level, so using it before a level exists throws a
        /// NullReferenceException.
        /// </summary>
        public static GameState CurrentGameState
        {
            get
            {
                return CurrentGameLevel.CurrentGameState;
            }

            set
            {
                CurrentGameLevel.CurrentGameState = value;
            }
        }

        public static TopBar TopBar { get; set; }

        public static List<Gift> Gifts = new List<Gift>();
        public static BurningEffectWrapper BurningEffect = null;        

        #region "Initialization"

        /// <summary>
        /// The grid and the static lists outlive a game, so they are reset here before anything new
        /// is created. The effect components are added after the page's components are cleared. Any
        /// activation type other than New or Continue leaves CurrentGameLevel as it was. The
        /// counters are reset last.
        /// </summary>
        public static void Initialize(IGamePage gamePage, GameActivationType activationType)
        {
            CurrentGamePage = gamePage;
            CurrentGamePage.Components.Clear();

            Bubbles = new Bubble[Global.BOARD_ROW_COUNT, Global.BOARD_COLUMN_COUNT];
            Gifts.Clear();
            Bugs.Clear();            

            InitBurningEffect();
            _BombExplosion = new BombExplosion(CurrentGamePage);
            InitSparkles();

            switch (activationType)
            {
                case GameActivationType.New:
                    CurrentGameLevel = new GameLevel();
                    CurrentGameState = GameState.Dropping;
                    break;
                case GameActivationType.Continue:
                    LoadGameData();
                    break;
            }

            TopBar = new TopBar(CurrentGamePage);

            CurrentRoundEnemyKill = 0;
            ChainCount = 0;
        }
        #endregion

        #region "Connectivity Calculation between Bubbles"

        // Return TRUE if any bubble is connected
        public static bool UpdateBoard(IEnumerable<Bubble> exceptFor = null)
        {
            // Bubbles in exceptFor are taken out of the grid for the whole pass and put back at
            // their own coordinates at the end. Frozen bubbles are never used as starting points.
            bool bubbleConnected = false;
            List<Bubble> _unvisitedBoardCells = new List<Bubble>();
            if (exceptFor != null)
            {
                foreach (Bubble bubble in exceptFor)
                {
                    Bubbles[bubble.Board_Y, bubble.Board_X] = null;
                }
            }
            foreach (Bubble bubble in Bubbles)
            {
                if (bubble != null && bubble.State != CellState.Frozen)
                    _unvisitedBoardCells.Add(bubble);
            }

            // Each pass takes the first unvisited bubble, builds its group and removes the whole
            // group from the list. The group always contains its starting bubble, so every pass
            // shrinks the list and the loop ends.
            while (_unvisitedBoardCells.Count > 0)
            {
                Bubble oneBubble = _unvisitedBoardCells[0];
                if (oneBubble != null)
                {
                    List<Bubble> connectionTree = new List<Bubble>();
                    bool leftBorderDetected = false;
                    bool rightBorderDetected = false;
                    GetConnectionTree(oneBubble, ref connectionTree, ref leftBorderDetected, ref rightBorderDetected);

                    foreach (Bubble bubble in connectionTree)
                    {
                        // Every non-frozen bubble in a group receives the same pair of flags, so a
                        // group changes state as a unit.
                        if (bubble.State != CellState.Frozen)
                            bubble.SetState(leftBorderDetected, rightBorderDetected);
                    }

                    if (leftBorderDetected)
                        if (rightBorderDetected)
                        {
                            bubbleConnected = true;
                            // Stop before Play restarts the hint sound if it is still playing;
                            // when several groups connect, it restarts once per group.
                            Bubble.SEI_ConnectionHint.Stop();
                            Bubble.SEI_ConnectionHint.Play();
                        }

                    foreach (Bubble bubble in connectionTree)
                    {
                        _unvisitedBoardCells.Remove(bubble);
                    }
                }
            }

            if (exceptFor != null)
            {
                foreach (Bubble bubble in exceptFor)
                {
                    Bubbles[bubble.Board_Y, bubble.Board_X] = bubble;
                }
            }

            return bubbleConnected;
        }

        /// <summary>
        /// Recursive depth-first walk that appends every reachable bubble to connectionTree. The
        /// flags are only ever set, never cleared, so callers start them at false and read them
        /// after the walk.
        /// </summary>
        public static void GetConnectionTree(Bubble bubble, ref List<Bubble> connectionTree, ref bool leftBorderDetected, ref bool rightBorderDetected)
        {
            connectionTree.Add(bubble);
            // Because of the else, a single bubble counts for at most one border; column 4 is
            // treated as the right edge.
            if (bubble.Board_X == 0 && bubble.LeftAntenna)
                leftBorderDetected = true;
            else if (bubble.Board_X == 4 && bubble.RightAntenna)
                rightBorderDetected = true;

            // A frozen bubble anywhere in a group marks both borders, so anything linked to a
            // burning group counts as connected.
            if (bubble.State == CellState.Frozen)
            {
                leftBorderDetected = true;
                rightBorderDetected = true;
            }

            List<Bubble> connections = bubble.GetConnections();
            if (connections.Count > 0)
            {
                foreach (Bubble connection in connections)
                {
                    // The Contains check prevents revisits, so loops between linked bubbles do not
                    // recurse forever.
                    if (!connectionTree.Contains(connection))
                        GetConnectionTree(connection, ref connectionTree, ref leftBorderDetected, ref rightBorderDetected);
                }
            }
            return;
        }

        /// <summary>
        /// Freezes the whole group reachable from the given bubble, lights the fire from its
        /// column-0 left-antenna members burning leftwards, then switches the game to Burning.
        /// Frozen bubbles are skipped as starting points by later UpdateBoard passes.
        /// </summary>
        public static void SetFire(Bubble bubble)
        {
            List<Bubble> connectionTree = new List<Bubble>();
            bool leftBorderDetected = false;
            bool rightBorderDetected = false;
            GetConnectionTree(bubble, ref connectionTree, ref leftBorderDetected, ref rightBorderDetected);

            foreach (Bubble b in connectionTree)
            {
                b.State = CellState.Frozen;
                if (b.Board_X == 0 && b.LeftAntenna)
                    b.Burn(Direction.Left, null);
            }
            GamePage.Current.PlayBurningSoundEffect();
            CurrentGameState = GameState.Burning;
        }

        public static void BombExplode(Gift bomb)
        {

            // Created here when Initialize has not set it yet.
            if (_BombExplosion == null)
                _BombExplosion = new BombExplosion(CurrentGamePage);

            _BombExplosion.Show(bomb);

            List<Bubble> relatedBubbles = new List<Bubble>();

            // Collects the bomb's whole row and column. The two row loops together cover every
            // column, including the bomb's own cell; the column loops skip the bomb's row, so that
            // cell is added once. For example, a bomb at row 2, column 1 takes every cell of row
            // 2, then (0,1), (1,1) and the rows from 3 onward in column 1.
            for (int x = 0; x < bomb.Board_X; x++)
            {
                Bubble relatedBubble = Bubbles[bomb.Board_Y, x];
                if (relatedBubble != null)
                    relatedBubbles.Add(relatedBubble);
            }

            for (int x = bomb.Board_X; x < Global.BOARD_COLUMN_COUNT; x++)
            {
                Bubble relatedBubble = Bubbles[bomb.Board_Y, x];
                if (relatedBubble != null)
                    relatedBubbles.Add(relatedBubble);
            }

            for (int y = 0; y < bomb.Board_Y; y++)
            {
                Bubble relatedBubble = Bubbles[y, bomb.Board_X];
                if (relatedBubble != null)
                    relatedBubbles.Add(relatedBubble);
            }

            // The downward scan is skipped when the bomb sits in row 7 or below.
            if (bomb.Board_Y < 7)
                for (int y = bomb.Board_Y + 1; y < Global.BOARD_ROW_COUNT; y++)
                {
                    Bubble relatedBubble = Bubbles[y, bomb.Board_X];
                    if (relatedBubble != null)
                        relatedBubbles.Add(relatedBubble);
                }

            // Every cell is collected before any bubble reacts to the bomb.
            foreach (Bubble relatedBubble in relatedBubbles)
            {
                relatedBubble.Bomb();
            }
        }
        #endregion

        #region "Bubble Management"
        /// <summary>
        /// Resets the pool so each fill starts from all six types.
        /// </summary>
        private static void InitBubbleTypePool()
        {
            BubbleTypePool.Clear();
            BubbleTypePool.Add(BubbleType.I);
            BubbleTypePool.Add(BubbleType.L);
            BubbleTypePool.Add(BubbleType.T);
            BubbleTypePool.Add(BubbleType.Cross);
            BubbleTypePool.Add(BubbleType.Half);
            BubbleTypePool.Add(BubbleType.Unknown);
        }

        /// <summary>
        /// Fills every empty cell in row-major order and returns the new bubbles, plus the preset
        /// ones when UsePresets is set; those are placed first, so they are never overwritten. Each
        /// new bubble is checked before placement: if its connection tree already reaches both
        /// borders, GetBubble supplies other rotations and types until one does not. If the
        /// candidates run out, the last one is kept anyway.
        /// </summary>
        public static List<Bubble> PopulateBubbles(IGamePage gamePage)
        {
            List<Bubble> bubbles = null;

            if (UsePresets)
                bubbles = InitTutorialCells();
            else
                bubbles = new List<Bubble>();

            Bubble newBubble = null;
            Bubble alterBubble = null;
            List<Bubble> connectionTree = new List<Bubble>();

            InitBubbleTypePool();
            for (int Board_Y = 0; Board_Y < Global.BOARD_ROW_COUNT; Board_Y++)
            {
                for (int Board_X = 0; Board_X < Global.BOARD_COLUMN_COUNT; Board_X++)
                {
                    if (Bubbles[Board_Y, Board_X] == null)
                    {
                        newBubble = GetBubble(gamePage, null);
                        newBubble.Board_X = Board_X;
                        newBubble.Board_Y = Board_Y;

                        // Prevent generate already auto-burnt bubble
                        connectionTree.Clear();
                        bool leftBorderDetected = false;
                        bool rightBorderDetected = false;
                        GetConnectionTree(newBubble, ref connectionTree, ref leftBorderDetected, ref rightBorderDetected);
                        while (leftBorderDetected && rightBorderDetected == true)
                        {
                            alterBubble = GetBubble(gamePage, newBubble);
                            // Reference equality: GetBubble hands back the very bubble it was
                            // given once no type is left to try.
                            if (alterBubble == newBubble)   // No more candidate
                                break;
                            alterBubble.Board_X = Board_X;
                            alterBubble.Board_Y = Board_Y;
                            connectionTree.Clear();
                            leftBorderDetected = rightBorderDetected = false;
                            GetConnectionTree(alterBubble, ref connectionTree, ref leftBorderDetected, ref rightBorderDetected);
                            newBubble = alterBubble;
                        }
                        newBubble.Board_X = Board_X;
                        newBubble.Board_Y = Board_Y;
                        Bubbles[Board_Y, Board_X] = newBubble;
                        bubbles.Add(newBubble);
                    }
                }
            }

            return bubbles;
        }

        private static void RestoreCells(GameLevel gameLevel)
        {
            foreach (CellData cellData in gameLevel.SavedCells)
            {
                Bubble newBubble = new Bubble(CurrentGamePage, cellData.BubbleType, cellData.RotationQuarterCount);
                newBubble.Board_X = cellData.Board_X;
                newBubble.Board_Y = cellData.Board_Y;
                Bubbles[newBubble.Board_Y, newBubble.Board_X] = newBubble;
                CurrentGamePage.Components.Add(newBubble);
                newBubble.SetPosition(newBubble.WhereItShouldBe);
            }
            UpdateBoard();
        }

        /// <summary>
        /// With no denied bubble, draws a fresh random type and rotation and clears the retry
        /// lists, starting a new search for a cell. With one, it records that rotation. While fewer
        /// than four rotations are recorded, it keeps the type and draws an untried rotation; for
        /// example, after T at rotation 2 the next candidate is T at 0, 1 or 3. At four, the type
        /// is recorded, a type not yet denied is drawn, and the rotations start over.
        /// </summary>
        private static Bubble GetBubble(IGamePage gamePage, Bubble deniedBubble)
        {
            BubbleType bubbleType = BubbleType.I;
            int rotation = 0;
            if (deniedBubble == null)
            {
                bubbleType = GetBubbleType();
                rotation = GetRotation();
                deniedTypes.Clear();
                deniedRotations.Clear();
            }
            else
            {
                // Four rotations (0 to 3) per type and the types in the pool bound this search.
                // Each denial is recorded before the next candidate is drawn. Once every type in
                // the pool is denied, the denied bubble itself comes back as the stop signal.
                deniedRotations.Add(deniedBubble.RotationQuarterCount);
                if (deniedRotations.Count == 4) // All rotation has been verified for the bubble type
                {
                    deniedTypes.Add(deniedBubble.BubbleType);
                    if (deniedTypes.Count >= BubbleTypePool.Count) // All bubble types have been tried.
                        return deniedBubble;

                    bubbleType = GetBubbleType();
                    while (deniedTypes.Contains(bubbleType))
                        bubbleType = GetBubbleType();
                    deniedRotations.Clear();
                    rotation = GetRotation();
                }
                else
                {
                    bubbleType = deniedBubble.BubbleType;
                    rotation = GetRotation();
                    while (deniedRotations.Contains(rotation))
                        rotation = GetRotation();
                }
            }

            return new Bubble(gamePage, bubbleType, rotation);
        }

        /// <summary>
        /// Counts each capped type across the whole grid. It then drops types at their cap from the
        /// pool, re-adds those below it at the end of the list, and picks uniformly among the
        /// remaining entries. L has no cap and is never removed here, so after InitBubbleTypePool
        /// the pool keeps at least that entry. For example, with two Cross bubbles on the board,
        /// Cross cannot be drawn until one of them is gone.
        /// </summary>
        public static BubbleType GetBubbleType()
        {
            int crossCount = 0;
            int tCount = 0;
            int iCount = 0;
            int halfCount = 0;
            int unknownCount = 0;
            foreach (Bubble bubble in Bubbles)
            {
                if (bubble != null)
                {
                    if (bubble.BubbleType == BubbleType.Cross)
                        crossCount++;
                    else if (bubble.BubbleType == BubbleType.T)
                        tCount++;
                    else if (bubble.BubbleType == BubbleType.I)
                        iCount++;
                    else if (bubble.BubbleType == BubbleType.Half)
                        halfCount++;
                    else if (bubble.BubbleType == BubbleType.Unknown)
                        unknownCount++;
                }
            }

            if (crossCount >= MAX_CROSS_COUNT)
                BubbleTypePool.Remove(BubbleType.Cross);
            else
            {
                if (!BubbleTypePool.Contains(BubbleType.Cross))
                    BubbleTypePool.Add(BubbleType.Cross);
            }

            if (tCount >= MAX_T_COUNT)
                BubbleTypePool.Remove(BubbleType.T);
            else
            {
                if (!BubbleTypePool.Contains(BubbleType.T))
                    BubbleTypePool.Add(BubbleType.T);
            }

            if (iCount >= MAX_I_COUNT)
                BubbleTypePool.Remove(BubbleType.I);
            else
            {
                if (!BubbleTypePool.Contains(BubbleType.I))
                    BubbleTypePool.Add(BubbleType.I);
            }

            if (halfCount >= MAX_HALF_COUNT)
                BubbleTypePool.Remove(BubbleType.Half);
            else
            {
                if (!BubbleTypePool.Contains(BubbleType.Half))
                    BubbleTypePool.Add(BubbleType.Half);
            }

            if (unknownCount >= MAX_UNKNOWN_COUNT)
                BubbleTypePool.Remove(BubbleType.Unknown);
            else
            {
                if (!BubbleTypePool.Contains(BubbleType.Unknown))
                    BubbleTypePool.Add(BubbleType.Unknown);
            }

            int randomIndex = random.Next(BubbleTypePool.Count);
            return BubbleTypePool[randomIndex];
        }

        public static MaterialType GetMaterialType()
        {
            // Draws 0 to 3 and casts it, so only the first four MaterialType values can come out.
            int materialIndex = random.Next(4);
            return (MaterialType)materialIndex;
        }

        public static int GetRotation()
        {
            // A count of quarter turns, 0 to 3.
            return random.Next(4);
        }

        /// <summary>
        /// Clears the grid cell at the bubble's own coordinates before destroying it, so those
        /// coordinates must still be current.
        /// </summary>
        public static void RemoveBubble(Bubble bubble)
        {
            Bubbles[bubble.Board_Y, bubble.Board_X] = null;
            bubble.Destroy();
        }

        /// <summary>
        /// The old cell is cleared before the target is set, so moving a bubble onto its own cell
        /// leaves it in place. Any other bubble already at the target is dropped from the grid
        /// without being destroyed.
        /// </summary>
        public static void MoveBubble(Bubble bubble, int targetBoardY, int targetBoardX)
        {
            Bubbles[bubble.Board_Y, bubble.Board_X] = null;
            Bubbles[targetBoardY, targetBoardX] = bubble;
            bubble.Board_Y = targetBoardY;
            bubble.Board_X = targetBoardX;
        }
        #endregion

        #region "Gift Management"
        /// <summary>
        /// Uses presets or the level's queued gift types. Each queued gift goes on a random cell,
        /// redrawn while that cell already holds a gift (from the static list, which includes gifts
        /// placed earlier in this call) or its bubble carries a bug. Reading AttachedBug needs
        /// every cell filled, and the redraw loop needs a free cell for each queued gift. The queue
        /// is emptied afterwards so the same gifts are not placed again.
        /// </summary>
        public static List<Gift> GetGifts(IGamePage gamePage)
        {
            List<Gift> gifts = null;
            if (UsePresets)
                gifts = InitTutorialGifts();
            else
            {
                gifts = new List<Gift>();
                foreach (GiftType giftType in CurrentGameLevel.GiftQueue)
                {
                    int randomBoardY = random.Next(Global.BOARD_ROW_COUNT);
                    int randomBoardX = random.Next(Global.BOARD_COLUMN_COUNT);
                    bool ensureDistribution = false;
                    while (!ensureDistribution)
                    {
                        bool occupiedByOtherGift = false;
                        bool occupiedByBug = false;

                        foreach (Gift gift in Gifts)
                        {
                            if (randomBoardY == gift.AttachedToCell.Board_Y && randomBoardX == gift.AttachedToCell.Board_X)
                            {
                                occupiedByOtherGift = true;
                                break;
                            }
                        }
                        occupiedByBug = Bubbles[randomBoardY, randomBoardX].AttachedBug != null;
                        if (occupiedByOtherGift || occupiedByBug)
                        {
                            randomBoardY = random.Next(Global.BOARD_ROW_COUNT);
                            randomBoardX = random.Next(Global.BOARD_COLUMN_COUNT);
                        }
                        else
                            ensureDistribution = true;
                    }
                    Gift gift1 = new Gift(gamePage, giftType, Bubbles[randomBoardY, randomBoardX]);
                    gifts.Add(gift1);
                    Gifts.Add(gift1);
                }
                CurrentGameLevel.GiftQueue.Clear();
            }
            return gifts;
        }

        /// <summary>
        /// Reattaches each saved gift to the bubble at its saved cell, so RestoreCells must fill
        /// the grid first.
        /// </summary>
        private static void RestoreGifts(GameLevel gameLevel)
        {
            foreach (GiftData giftData in gameLevel.SavedGifts)
            {
                Gift gift = new Gift(CurrentGamePage, giftData.GiftType, Bubbles[giftData.Board_Y, giftData.Board_X]);
                Gifts.Add(gift);
                CurrentGamePage.Components.Add(gift);
                gift.SetPosition(gift.WhereItShouldBe);
            }
        }

        private static void InitBurningEffect()
        {
            BurningEffect = new BurningEffectWrapper(CurrentGamePage);
            CurrentGamePage.Components.Add(BurningEffect);
        }

        /// <summary>
        /// Unregisters any previous sparkle so only the new one stays among the page's components.
        /// </summary>
        private static void InitSparkles()
        {
            if (RotationSparkle != null)
                CurrentGamePage.Components.Remove(RotationSparkle);
            RotationSparkle = new Flame(CurrentGamePage);
            CurrentGamePage.Components.Add(RotationSparkle);
        }
        #endregion

        #region Bug Management

        /// <summary>
        /// In normal play, nothing happens while a lightning burn is on and bugs already exist.
        /// Otherwise the level's bugs go onto distinct random cells of row 0 that carry no bug;
        /// bugs beyond the free cells are neither attached nor added to Bugs. Finally, every
        /// non-null bug in the list slides to WhereItShouldBe.
        /// </summary>
        public static void AddBugs()
        {
            List<Bug> bugs = null;

            if (UsePresets)
                bugs = InitTutorialBugs();
            else
            {
                if (LightningBurn && Bugs.Count > 0)
                    return;

                bugs = CurrentGameLevel.GetBugs(CurrentGamePage);
                List<Bubble> candidates = new List<Bubble>();
                for (int x = 0; x < Global.BOARD_COLUMN_COUNT; x++)
                {
                    Bubble bubble = Bubbles[0, x];
                    // Bugs enter on row 0, so every cell of that row must be filled.
                    if (bubble.AttachedBug == null)
                        candidates.Add(bubble);
                }
                foreach (Bug bug in bugs)
                {
                    if (candidates.Count <= 0)
                        break;
                    int selectedBoardIndex = LightsUp.GameComponents.Global.Random.Next(candidates.Count);
                    bug.AttachedToCell = candidates[selectedBoardIndex];
                    Bugs.Add(bug);
                    bug.GetReady(false);
                    // Removing the chosen cell keeps two bugs from sharing one cell.
                    candidates.RemoveAt(selectedBoardIndex);
                }
            }
            
            foreach (Bug bug in bugs)
            {
                if (bug != null)
                    bug.MoveTo(bug.WhereItShouldBe, LightsUp.GameComponents.Global.BUG_MOVING_DURATION, null);
            }
        }

        /// <summary>
        /// Removes the bug from the shared list only.
        /// </summary>
        public static void RemoveBug(Bug bug)
        {
            Bugs.Remove(bug);
        }

        /// <summary>
        /// Rebuilds bugs on their saved cells with their saved life and direction flag, then snaps
        /// them into place; the grid must be restored first.
        /// </summary>
        private static void RestoreBugs(GameLevel gameLevel)
        {
            foreach (BugData bugData in gameLevel.SavedBugs)
            {
                var bubble = Bubbles[bugData.Board_Y, bugData.Board_X];                
                var bug = new Bug(CurrentGamePage, bugData.BugType, bubble);
                bug.Life = bugData.Life;
                bug.ShouldMoveForward = bugData.ShouldMoveForward;
                Bugs.Add(bug);
                bug.SetPosition(bug.WhereItShouldBe);
            }
        }
        #endregion

        #region "Game Data Management"
        public static void SaveGameData()
        {
            // A level with no tolerance left has its save slot cleared, so the next Continue
            // starts a new level through LoadGameData's null branch. Otherwise the board, bugs and
            // gifts are captured into the level before it is stored.
            if (CurrentGameLevel.Tolerance <= 0)
            {
                IsolatedStorageHelper.SetSetting("ClassicGameData", null);
            }
            else
            {
                CurrentGameLevel.CaptureCells(Bubbles);
                CurrentGameLevel.CaptureBugs(Bugs);
                CurrentGameLevel.CaptureGifts(Gifts);
                IsolatedStorageHelper.SetSetting("ClassicGameData", CurrentGameLevel);
            }
        }
        private static void LoadGameData()
        {
            // No saved data means a fresh level. A saved game resumes in Dropping only if it was
            // saved while dropping; any other state becomes Idle. Cells are restored before gifts
            // and bugs because both look up bubbles in the grid.
            object gameData = IsolatedStorageHelper.GetSetting("ClassicGameData");
            if (gameData == null)
            {
                CurrentGameLevel = new GameLevel();
                CurrentGameState = GameState.Dropping;
            }
            else
            {
                GameLevel gameLevel = gameData as GameLevel;
                if (gameLevel.CurrentGameState == GameState.Dropping) // Restrict the game not pausing while saving
                    gameLevel.CurrentGameState = GameState.Dropping;
                else
                    gameLevel.CurrentGameState = GameState.Idle;
                CurrentGameLevel = gameLevel;
                RestoreCells(CurrentGameLevel);
                RestoreGifts(CurrentGameLevel);
                RestoreBugs(CurrentGameLevel);
            }
        }
        #endregion 

        #region "Tutorial Data Initialization"
        /// <summary>
        /// Preset cells go straight into the grid, so PopulateBubbles only fills the cells they
        /// leave empty.
        /// </summary>
        private static List<Bubble> InitTutorialCells()
        {
            List<Bubble> bubbles = new List<Bubble>();

            List<CellData> cellData = GameLevelPresets.Current.GetTutorialCells();
            foreach (CellData cell in cellData)
            {
                var bubble = new Bubble(CurrentGamePage, cell.BubbleType,cell.RotationQuarterCount);
                bubble.Board_X = cell.Board_X;
                bubble.Board_Y = cell.Board_Y;
                Bubbles[bubble.Board_Y, bubble.Board_X] = bubble;
                bubbles.Add(bubble);
            }

            return bubbles;
        }

        /// <summary>
        /// Gifts attach to preset cells, so the grid must already hold them.
        /// </summary>
        private static List<Gift> InitTutorialGifts()
        {
            List<Gift> gifts = new List<Gift>();

            List<GiftData> giftData = GameLevelPresets.Current.GetTutorialGifts();
            foreach (GiftData gift in giftData)
            {
                var giftComponent = new Gift(CurrentGamePage, gift.GiftType, Bubbles[gift.Board_Y, gift.Board_X]);
                Gifts.Add(giftComponent);
                gifts.Add(giftComponent);
            }

            return gifts;
        }

        /// <summary>
        /// Tutorial bugs are registered in Bugs and made ready at once; AddBugs then moves them to
        /// their cells.
        /// </summary>
        private static List<Bug> InitTutorialBugs()
        {
            List<Bug> bugs = new List<Bug>();

            List<BugData> bugData = GameLevelPresets.Current.GetTutorialBugs();
            foreach (BugData bug in bugData)
            {
                // Bugs must enter from border square (the first row here)
                var bugComponent = new Bug(CurrentGamePage, bug.BugType, Bubbles[bug.Board_Y, bug.Board_X]);
                Bugs.Add(bugComponent);
                bugs.Add(bugComponent);
                bugComponent.GetReady(false);
            }

            return bugs;
        }
        #endregion
    }
    #endregion
}
