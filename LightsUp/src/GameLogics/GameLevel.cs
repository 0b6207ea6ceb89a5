/*
 * Keeps a game's level state: the score, the goal for the current level, a shuffled stack of bug
 * waves and snapshots of cells, bugs and gifts. AddScore feeds both the running score and the
 * level progress. LevelUp raises the level and the goal, resets progress and reshuffles the waves,
 * and GetBugs pops one wave per call, refilling the stack when it runs out. GiftData and BugData
 * are the saved forms of gifts and bugs.
 */
using System.Collections.Generic;
using LightsUp.GameComponents;
using System.Linq;
using GameInfrastructure;

namespace LightsUp.GameLogics
{
    public class GiftData
    {
        public GiftType GiftType;
        public int Board_X;
        public int Board_Y;

        public GiftData() { }
        public GiftData(GiftType giftType, int board_X, int board_Y)
        { 
            GiftType = giftType;
            Board_X = board_X;
            Board_Y = board_Y;
        }
    }

    public class BugData
    {
        public BugType BugType;
        public int Life;
        public int Board_X;
        public int Board_Y;
        public bool ShouldMoveForward;

        public BugData() { }
        public BugData(BugType bugType, int life, int board_X, int board_Y, bool shouldMoveForward)
        {
            BugType = bugType;
            Life = life;
            Board_X = board_X;
            Board_Y = board_Y;
            ShouldMoveForward = shouldMoveForward;
        }
    }

    public class GameLevel
    {
        #region Members

        public int Level
        {
            get;
            set;
        }

        public int Tolerance = 3;
        public long Goal = 1000;
        public long Progress;
        public int BatteryBalance;
        public long Score;
        public GameState CurrentGameState;

        public List<GiftType> GiftQueue = new List<GiftType>();
        private Stack<List<BugType>> BugWaves = new Stack<List<BugType>>();

        public List<CellData> SavedCells = new List<CellData>();
        public List<BugData> SavedBugs = new List<BugData>();
        public List<GiftData> SavedGifts = new List<GiftData>();

        #endregion

        #region Ctors

        public GameLevel()
        {
            Level = 1;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Score is the total for the whole game, while Progress counts only since the last
        /// LevelUp, which resets it.
        /// </summary>
        public void AddScore(int increment)
        {
            Score += increment;
            Progress += increment;
        }

        public void LevelUp()
        {
            Level++;

            RePopulateBugWaves(Level);

            // The goal grows by 500 each level: 1000 at level 1, 1500 at level 2, 2000 at level 3.
            Goal += 500;
            Progress = 0;
        }

        /// <summary>
        /// Shuffles by repeatedly picking a random remaining wave and pushing it, so pops come out
        /// in random order and each preset wave of the current Level appears once per refill.
        /// </summary>
        private void RePopulateBugWaves(int level)
        {
            // Refill bug waves
            BugWaves.Clear();
            List<List<BugType>> presetWaves = GameLevelPresets.Current.GetBugWavesOfLevel(Level).ToList();

            while (presetWaves.Count > 0)
            {
                int index = Global.Random.Next(presetWaves.Count);
                BugWaves.Push(presetWaves[index]);
                presetWaves.RemoveAt(index);
            }
        }

        public List<Bug> GetBugs(IGamePage gamePage)
        {
            List<Bug> bugs = new List<Bug>();

            // The stack starts empty, so the first call builds it; after the last wave is popped,
            // the next call reshuffles the same level's waves.
            if (BugWaves.Count <= 0) RePopulateBugWaves(Level);

            List<BugType> wave = BugWaves.Pop();
            foreach (BugType type in wave)
            {
                Bug bug = new Bug(gamePage, type, null);
                bugs.Add(bug);
            }

            return bugs;
        }

        public void CaptureCells(Bubble[,] cells)
        {
            SavedCells.Clear();

            // A foreach over a 2D array visits every element, and null cells are not saved.
            foreach (Bubble cell in cells)
            {
                if (cell != null)
                {
                    SavedCells.Add(new CellData() { BubbleType = cell.BubbleType, RotationQuarterCount = cell.RotationQuarterCount, Board_X = cell.Board_X, Board_Y = cell.Board_Y });
                }
            }
        }

        public void CaptureBugs(List<Bug> bugs)
        {
            SavedBugs.Clear();
            foreach (Bug bug in bugs)
            {
                if (bug != null)
                {
                    SavedBugs.Add(new BugData { BugType = bug.BugType, Life = bug.Life, Board_X = bug.Board_X, Board_Y = bug.Board_Y, ShouldMoveForward = bug.ShouldMoveForward });
                }
            }
        }

        public void CaptureGifts(List<Gift> gifts)
        {
            // Each Capture method clears its list first, so the list holds only the latest
            // snapshot.
            SavedGifts.Clear();
            foreach (Gift gift in gifts)
            {
                SavedGifts.Add(new GiftData { GiftType = gift.GiftType, Board_X = gift.Board_X, Board_Y = gift.Board_Y });
            }
        }

        #endregion

        #region Trial

        public bool TrialBoundaryHit
        {
            // True from level 6 on, but only while the app is in trial mode.
            get { return Level >= 6 && (App.Current as App).IsTrialMode; }
        }

        #endregion
    }
}
