/*
 * Holds the fixed game data: a hand-built tutorial board with its gifts and bugs, and a table of
 * enemy waves for each level. One shared instance is created the first time Current is read, and
 * its constructor fills the wave table once, so every lookup sees the complete table. The table
 * maps levels 1 to 20 to an ordered list of waves, and each wave lists the bug types it contains.
 * GetBugWavesOfLevel looks a level up and sends any number past the table to the last level. The
 * tutorial methods build new lists on every call, but the wave lookup hands back the stored lists
 * themselves.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Media.Animation; 
using LightsUp.GameComponents;

namespace LightsUp.GameLogics {
    public class GameLevelPresets {
        /// <summary>
        /// Backing field for Current. It stays null until the first read.
        /// </summary>
        private static GameLevelPresets _Current;
        public static GameLevelPresets Current {
            get {
                // Lazy creation: the first read builds the instance, and that also runs
                // InitEnemyPatterns. Later reads return the same object, so its wave table is
                // built only once.
                if (_Current==null) {
                    _Current = new GameLevelPresets();
                }
                return _Current;
            }
        }

        /// <summary>
        /// Level number to waves, and each wave to the bug types in it. Keys must run from 1
        /// without gaps, because GetBugWavesOfLevel uses Count as the key of the last level. For
        /// example, with 20 entries, Count 20 is also the highest key.
        /// </summary>
        Dictionary<int, List<List<BugType>>> EnemyPatterns = new Dictionary<int,List<List<BugType>>>();
        /// <summary>
        /// Filling the table here means an instance never exists with an empty or partly built
        /// table.
        /// </summary>
        public GameLevelPresets() {
            InitEnemyPatterns();
        }
        /// <summary>
        /// Builds a new 40-cell list on each call, so a caller can change it freely. The cells come
        /// in eight groups of five. In each group the third argument runs 0 to 4, and the fourth
        /// argument is the group's index, 0 to 7.
        /// </summary>
        public List<CellData> GetTutorialCells() {
            return
                new List<CellData>() { 
                //1st
                new CellData(BubbleType.I, 1, 0, 0),new CellData(BubbleType.L, 2, 1, 0),new CellData(BubbleType.L, 2, 2, 0),new CellData(BubbleType.Cross, 0, 3, 0),new CellData(BubbleType.I, 1, 4, 0),
                // 2nd
                new CellData(BubbleType.I, 0, 0, 1),new CellData(BubbleType.I, 1, 1, 1),new CellData(BubbleType.L, 0, 2, 1),new CellData(BubbleType.I, 1, 3, 1),new CellData(BubbleType.T, 2, 4, 1),
                // 3rd
                new CellData(BubbleType.I, 1, 0, 2),new CellData(BubbleType.T, 2, 1, 2),new CellData(BubbleType.I, 1, 2, 2),new CellData(BubbleType.T, 0, 3, 2),new CellData(BubbleType.L, 1, 4, 2),
                // 4th
                new CellData(BubbleType.I, 1, 0, 3),new CellData(BubbleType.I, 0, 1, 3),new CellData(BubbleType.I, 1, 2, 3),new CellData(BubbleType.I, 1, 3, 3),new CellData(BubbleType.T, 2, 4, 3),
                // 5th
                new CellData(BubbleType.L, 1, 0, 4),new CellData(BubbleType.L, 1, 1, 4),new CellData(BubbleType.L, 2, 2, 4),new CellData(BubbleType.I, 1, 3, 4),new CellData(BubbleType.I, 1, 4, 4),
                 // 6th
                new CellData(BubbleType.I, 1, 0, 5),new CellData(BubbleType.I, 0, 1, 5),new CellData(BubbleType.L, 1, 2, 5),new CellData(BubbleType.L, 1, 3, 5),new CellData(BubbleType.L, 1, 4, 5),
                // 7th
                new CellData(BubbleType.L, 1, 0, 6),new CellData(BubbleType.Half, 1, 1, 6),new CellData(BubbleType.Cross, 0, 2, 6),new CellData(BubbleType.L, 0, 3, 6),new CellData(BubbleType.L, 1, 4, 6),
                 // 8th
                new CellData(BubbleType.I, 1, 0, 7),new CellData(BubbleType.I, 0, 1, 7),new CellData(BubbleType.I, 1, 2, 7),new CellData(BubbleType.I, 1, 3, 7),new CellData(BubbleType.I, 1, 4, 7)
            };
        }

        /// <summary>
        /// Returns a new, empty list each time, so the tutorial has no gifts.
        /// </summary>
        public List<GiftData> GetTutorialGifts() {
            return new List<GiftData>(){
            };
        }
        /// <summary>
        /// Returns a new list holding one Small bug, built from the arguments shown.
        /// </summary>
        public List<BugData> GetTutorialBugs() {
            return new List<BugData>(){
                new BugData(BugType.Small,1,3,3,false)
            };
        }

        /// <summary>
        /// Adds levels 1 to 20 in order. Dictionary.Add throws ArgumentException on a repeated key,
        /// so entering the same level twice would make construction fail. Skipping a level would
        /// break the Count-based fallback in GetBugWavesOfLevel.
        /// </summary>
        void InitEnemyPatterns() {
            #region init

            List<List<BugType>> enemylist = new List<List<BugType>>();

            // Each level needs its own new list. If one list were reused, every key would point at
            // the same object, and all waves would pile up under every level.
            enemylist = new List<List<BugType>>(); 
            // The list is stored before its waves are added. The dictionary keeps a reference to
            // the same object, so the Add calls below still land in level 1's entry.
            EnemyPatterns.Add(1, enemylist);
                enemylist.Add(new List<BugType>() { BugType.Small }); 
                enemylist.Add(new List<BugType>() { BugType.Small }); 

                
            enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(2, enemylist);
                enemylist.Add(new List<BugType>() { BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Small }); 
                // First wave with more than one bug: two Smalls together. Level 2 therefore has
                // three waves.
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Small }); 

            enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(3, enemylist);
                enemylist.Add(new List<BugType>() { BugType.Small });
                // Medium first appears at level 3. That level has only two single-bug waves.
                enemylist.Add(new List<BugType>() { BugType.Medium });

            enemylist = new List<List<BugType>>();
            EnemyPatterns.Add(4, enemylist);
                enemylist.Add(new List<BugType>() { BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Medium });
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Medium });
                
                
            enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(5, enemylist);
                enemylist.Add(new List<BugType>() { BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Medium });
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Medium}); 
                enemylist.Add(new List<BugType>() { BugType.Medium, BugType.Medium }); 

                
                
            enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(6, enemylist);
                enemylist.Add(new List<BugType>() { BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Medium });
                // Large first appears at level 6, again as single-bug waves only.
                enemylist.Add(new List<BugType>() { BugType.Large });


            enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(7, enemylist);
                enemylist.Add(new List<BugType>() { BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Medium });
                enemylist.Add(new List<BugType>() { BugType.Large });
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Medium });
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Large });


            enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(8, enemylist);
                enemylist.Add(new List<BugType>() { BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Medium });
                enemylist.Add(new List<BugType>() { BugType.Large });
                // Queen first appears at level 8, which has four single-bug waves.
                enemylist.Add(new List<BugType>() { BugType.Queen });

                enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(9, enemylist);
                enemylist.Add(new List<BugType>() { BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Medium });
                enemylist.Add(new List<BugType>() { BugType.Large });
                enemylist.Add(new List<BugType>() { BugType.Queen });
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Medium });
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Large });
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Queen });

                
                
                
            enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(10, enemylist);
                enemylist.Add(new List<BugType>() { BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Medium });
                enemylist.Add(new List<BugType>() { BugType.Large });
                enemylist.Add(new List<BugType>() { BugType.Queen });
                // King first appears at level 10. Its five waves each hold one bug, from Small to
                // King.
                enemylist.Add(new List<BugType>() { BugType.King });


                
            enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(11, enemylist);
                enemylist.Add(new List<BugType>() { BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Medium });
                enemylist.Add(new List<BugType>() { BugType.Large });
                enemylist.Add(new List<BugType>() { BugType.Queen });
                enemylist.Add(new List<BugType>() { BugType.King });

                // Level 11 pairs a Small with each type in turn after the five singles, for ten
                // waves in all.
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Medium });
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Large });
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Queen });
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.King });

                
            enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(12, enemylist);
                enemylist.Add(new List<BugType>() { BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Medium });
                enemylist.Add(new List<BugType>() { BugType.Large });
                enemylist.Add(new List<BugType>() { BugType.Queen });
                enemylist.Add(new List<BugType>() { BugType.King });
                
                // Level 12 uses the same pattern as level 11, but pairs a Medium with each type
                // instead.
                enemylist.Add(new List<BugType>() { BugType.Medium, BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Medium, BugType.Medium });
                enemylist.Add(new List<BugType>() { BugType.Medium, BugType.Large });
                enemylist.Add(new List<BugType>() { BugType.Medium, BugType.Queen });
                enemylist.Add(new List<BugType>() { BugType.Medium, BugType.King });
            
            enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(13, enemylist);
                enemylist.Add(new List<BugType>() { BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Medium });
                enemylist.Add(new List<BugType>() { BugType.Large });

                enemylist.Add(new List<BugType>() { BugType.Queen });
                enemylist.Add(new List<BugType>() { BugType.King });

                // Level 13 follows its five singles with five mixed pairs. These same five pairs
                // later make up all of level 15.
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Medium });
                enemylist.Add(new List<BugType>() { BugType.Queen, BugType.Medium });
                enemylist.Add(new List<BugType>() { BugType.Queen, BugType.Large });
                enemylist.Add(new List<BugType>() { BugType.Small, BugType.Queen });
                enemylist.Add(new List<BugType>() { BugType.Medium, BugType.King });

            enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(14, enemylist);
                enemylist.Add(new List<BugType>() { BugType.Small });
                enemylist.Add(new List<BugType>() { BugType.Medium });
                enemylist.Add(new List<BugType>() { BugType.Large });
                enemylist.Add(new List<BugType>() { BugType.Queen });
                enemylist.Add(new List<BugType>() { BugType.King });

                // Level 14 ends with five waves of matching pairs, one pair per type. Level 16
                // reuses these pairs without the singles.
                enemylist.Add(new List<BugType>() {BugType.Small, BugType.Small});
                enemylist.Add(new List<BugType>() {BugType.Medium, BugType.Medium});
                enemylist.Add(new List<BugType>() {BugType.Large, BugType.Large});
                enemylist.Add(new List<BugType>() {BugType.Queen, BugType.Queen});
                enemylist.Add(new List<BugType>() {BugType.King, BugType.King});
                
            enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(15, enemylist);
                // From level 15 on, every wave holds exactly two bugs. There are no more
                // single-bug waves.
                enemylist.Add(new List<BugType>(){BugType.Small, BugType.Medium});

                enemylist.Add(new List<BugType>(){BugType.Queen, BugType.Medium});
                enemylist.Add(new List<BugType>(){BugType.Queen, BugType.Large});
                enemylist.Add(new List<BugType>(){BugType.Small, BugType.Queen});
                enemylist.Add(new List<BugType>(){BugType.Medium, BugType.King});

            enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(16, enemylist);
                enemylist.Add(new List<BugType>(){BugType.Small, BugType.Small});
                enemylist.Add(new List<BugType>(){BugType.Medium, BugType.Medium});
                enemylist.Add(new List<BugType>(){BugType.Large, BugType.Large});
                enemylist.Add(new List<BugType>(){BugType.Queen, BugType.Queen});
                enemylist.Add(new List<BugType>(){BugType.King, BugType.King});

            enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(17, enemylist);
            // Levels 17 to 19 each drop the weakest matching pair of the level before. The wave
            // counts go 4, 3 and 2.
            enemylist.Add(new List<BugType>(){BugType.Medium, BugType.Medium});
            enemylist.Add(new List<BugType>(){BugType.Large, BugType.Large});
            enemylist.Add(new List<BugType>(){BugType.Queen, BugType.Queen});
            enemylist.Add(new List<BugType>(){BugType.King, BugType.King});

            enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(18, enemylist);
                enemylist.Add(new List<BugType>(){BugType.Large, BugType.Large});
                enemylist.Add(new List<BugType>(){BugType.Queen, BugType.Queen});
                enemylist.Add(new List<BugType>(){BugType.King, BugType.King});

                
            enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(19, enemylist);
                enemylist.Add(new List<BugType>(){BugType.Queen, BugType.Queen});
                enemylist.Add(new List<BugType>(){BugType.King, BugType.King});


            enemylist = new List<List<BugType>>(); 
            EnemyPatterns.Add(20, enemylist);
                // Level 20 repeats the same pair of Kings twice. It is also the level used for
                // every number at or above 20.
                enemylist.Add(new List<BugType>(){BugType.King, BugType.King});
                enemylist.Add(new List<BugType>(){BugType.King, BugType.King});

            #endregion
        }
        /// <summary>
        /// Returns the stored list, not a copy. Any change the caller makes stays in the shared
        /// table and shows in later lookups for that level.
        /// </summary>
        public List<List<BugType>> GetBugWavesOfLevel(int level) {
            List<List<BugType>> list = null;
            // Numbers below Count are used as keys directly. For example, level 5 returns its five
            // waves. Level 0 or any negative number also takes this branch, and because no such
            // key exists, the indexer throws KeyNotFoundException.
            if (level < EnemyPatterns.Count) {
                list =  EnemyPatterns[level];
            }
            else {
                // Count is 20 and is also the last key, so level 20, or level 25 (25 < 20 is
                // false), both return level 20's two waves of two Kings.
                list=  EnemyPatterns[EnemyPatterns.Count];
            }
            return list;
        }
    }
}
