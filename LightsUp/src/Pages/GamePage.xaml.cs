/*
 * Runs the game screen: a Silverlight phone page that draws with XNA through a GameTimer and
 * drives a round-based state machine held in CoreLogic.CurrentGameState. On each tick OnUpdate
 * calls one Update step per round phase (Idle, Burning, Bombing, Dropping, Filling, BugMoving,
 * Gifting). Each step waits until its animations or lists drain and then starts the next phase, so
 * a round runs from player input through burns, bombs, falling and refilled bubbles, moving bugs
 * and new gifts, and ends back at Idle or at a level-end panel. Touch input is read only in Idle:
 * taps rotate bubbles, and a press on the battery followed by a release over a bug fires a
 * lightning burn. Three component collections share updating and drawing. The Pre and Post sets
 * run every tick, while Components runs only after the introduction and while the game is not
 * paused, so tutorials and panels keep animating over a frozen board.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using System.ComponentModel;
using GartatiaTools;
using GameInfrastructure;
using GameComponentCollection = GameInfrastructure.GameComponentCollection;
using LightsUp.GameLogics;
using LightsUp.GameComponents;
using GartatiaElectricEffect;

namespace LightsUp
{
    public partial class GamePage : PhoneApplicationPage, IGamePage
    {
        #region Gets & Sets
        /// <summary>
        /// Returns the running application cast to App through an as-cast, so it is null if
        /// Application.Current is some other type.
        /// </summary>
        App App
        {
            get { return Application.Current as App; }
        }
        /// <summary>
        /// The most recently constructed GamePage, assigned at the end of the constructor, so other
        /// code can reach the page without holding a reference.
        /// </summary>
        public static GamePage Current
        {
            get
            {
                return _Current;
            }
        }
        public SpriteBatch SpriteBatch
        {
            get
            {
                return _SpriteBatch;
            }
        }
        public ContentManager ContentManager
        {
            get
            {
                return _ContentManager;
            }
        }
        /// <summary>
        /// Reads the page's layout size at call time rather than caching it. Panels are centred
        /// with it and the power sources are placed just beyond its edges.
        /// </summary>
        public double ScreenWidth
        {
            get { return this.ActualWidth; }
        }
        public double ScreenHeight
        {
            get { return this.ActualHeight; }
        }

        /// <summary>
        /// Main component set: it is updated only after the introduction and while not paused, and
        /// drawn between the Pre and Post sets. Bubbles, gifts, bonus banners and the lightning
        /// helpers are added to and removed from it as rounds progress.
        /// </summary>
        public GameComponentCollection _Components = new GameComponentCollection();
        /// <summary>
        /// Updated every tick even during the introduction or a pause, and drawn after Components.
        /// Tutorial panels, the arrow and the enemy warning live here, so they keep animating while
        /// the board is held.
        /// </summary>
        public GameComponentCollection _NonStopComponentsPost = new GameComponentCollection();
        /// <summary>
        /// Also updated every tick, but updated and drawn before Components. It holds the
        /// introduction's power-source bars.
        /// </summary>
        public GameComponentCollection _NonStopComponentsPre = new GameComponentCollection();
        public GameComponentCollection Components { get { return _Components; } }
        public GameComponentCollection NonStopComponentsPost { get { return _NonStopComponentsPost; } }
        public GameComponentCollection NonStopComponentsPre { get { return _NonStopComponentsPre; } }
        #endregion

        /// <summary>
        /// How the page was entered. OnNavigatedTo parses it from the navigation query, and
        /// ReloadContent passes it to CoreLogic.Initialize.
        /// </summary>
        GameActivationType ActivationType = GameActivationType.New;

        //Game
        GameTimer _GameTimer;
        static GamePage _Current;
        SpriteBatch _SpriteBatch;
        ContentManager _ContentManager;
        /// <summary>
        /// True from the timer start in OnNavigatedTo until the stop in OnNavigatedFrom; OnUpdate
        /// returns at once while it is false.
        /// </summary>
        bool _GameStarted = false;

        //not for game data storing
        bool IntroductionPlayed = false;
        /// <summary>
        /// When set, OnNavigatedFrom removes the newest back-stack entry and clears the flag. The
        /// trial page without return and the leaderboard view set it.
        /// </summary>
        bool PleaseRemoveBackEntry = false;
        /// <summary>
        /// Guards ReloadContent in OnNavigatedTo, so returning to the same page instance keeps the
        /// running board instead of rebuilding it.
        /// </summary>
        bool ContentLoaded = false;
        LevelUpPanel LevelUpPanel;
        GameOverPanel GameOverPanel;
        PausePanel PausePanel;

        //Idle
        Bubble DraggedBubble = null;
        /// <summary>
        /// Set on the first drag call once the whole row or column proves movable; while it is set,
        /// later calls only shift DragTargets.
        /// </summary>
        bool HorizontalDragging = false;
        bool VerticalDragging = false;

        List<List<Bubble>> ConnectionTrees = new List<List<Bubble>>();
        /// <summary>
        /// Bubbles moved by StartDropping. UpdateDrop removes each one once it stops moving and
        /// starts filling when the list is empty.
        /// </summary>
        List<Bubble> DroppingBubbles = new List<Bubble>();
        /// <summary>
        /// Bubbles whose burn or bomb has finished, gathered over several ticks so that nothing is
        /// removed while a neighbour is still burning. It is emptied when the phase ends.
        /// </summary>
        List<Bubble> RemovableBubbles = new List<Bubble>();
        /// <summary>
        /// Bugs told to move in StartBugProcessing; UpdateBugs waits until every one of them has
        /// stopped.
        /// </summary>
        List<Bug> MovingBugs = new List<Bug>();

        //Burning
        Texture2D GameBoardBackgroundTexture;
        Vector2 GameBoardBackgroundPosition = new Vector2(0, 0);
        Song BackgroundMusic;
        SoundEffect SE_Thunder;
        SoundEffectInstance SEI_Thunder;
        SoundEffect SE_EscapeWarning;
        SoundEffectInstance SEI_EscapeWarning;

        /// <summary>
        /// One playable instance per burn clip, so different burn sounds can overlap;
        /// PlayBurningSoundEffect picks among them.
        /// </summary>
        List<SoundEffectInstance> SEI_Burn_List = new List<SoundEffectInstance>();
        /// <summary>
        /// Index of the last burn clip played. It is -1 before any clip has played, which lies
        /// outside the list's index range.
        /// </summary>
        int _PreviousBurningEffectIndex = -1;

        //Lighting
        AimingHelper AimingHelper;
        /// <summary>
        /// True from a successful battery press until the next release. While it is set, FreeDrag
        /// moves the aiming point, and the release decides whether lightning strikes.
        /// </summary>
        bool AimingPointDragging = false;
        /// <summary>
        /// Wrapper whose ElectricEffect carries the aiming bolt. It sits in Components only while
        /// aiming or while fading out.
        /// </summary>
        public BurningEffectWrapper LightningEffect;
        Stack<ElectricNode> LightningNodes = new Stack<ElectricNode>();
        ElectricFlow LightningFlow;
        /// <summary>
        /// Number of nodes in a new lightning flow. ShowLightningEffect lays out exactly this many,
        /// and UpdateLightningEffect reshapes them every tick.
        /// </summary>
        int LIGHTNING_NODES_COUNT = 10;

        //Feedback & Tutorial
        SpriteFont BonusFont;
        Color BonusColor = Color.Yellow;
        MovableGameComponent ComboCongratulations;
        MovableGameComponent ChainCongratulations;
        MovableGameComponent ComboBonusScore;
        MovableGameComponent ChainBonusScore;

        /// <summary>
        /// The tutorial panel currently on screen, tracked so ClearTutorial knows which panel to
        /// remove.
        /// </summary>
        MovableGameComponent CurrentTutorial;
        MovableGameComponent Tutorial_1, Tutorial_2, Tutorial_3, Tutorial_Lightning;
        MovableGameComponent TutorialArrow;
        MovableGameComponent Tutorial_EnemyWarning;
        bool TutorialIsPlaying = false;
        /// <summary>
        /// Tutorial step. 1 and 2 are the opening steps, 3 is the enemy warning and 4 is the
        /// lightning hint; TutorialTapOK and TutorialProceedOn branch on this value.
        /// </summary>
        int TutorialIndex = 0;

        /// <summary>
        /// Set when step 2 ends. The next time UpdateGift returns the round to Idle, it shows the
        /// enemy warning instead of checking for the lightning tutorial.
        /// </summary>
        bool PleaseShowEnemyWarning = false;

        //Introduction
        MovableGameComponent PowerSourceLeft;
        MovableGameComponent PowerSourceRight;

        //Warning
        MovableGameComponent EscapeWarning;

        #region Constructor
        /// <summary>
        /// Connects the page to the app's shared XNA content manager and to a GameTimer that fires
        /// OnUpdate and OnDraw. Nothing runs until OnNavigatedTo starts the timer.
        /// </summary>
        public GamePage()
        {
            InitializeComponent();
            this._ContentManager = App.Content;

            this._GameTimer = new GameTimer();
            // 166667 ticks of 100 ns is about 16.7 ms, which is roughly 60 updates per second.
            this._GameTimer.UpdateInterval = TimeSpan.FromTicks(166667);
            this._GameTimer.Update += OnUpdate;
            this._GameTimer.Draw += OnDraw;
            // Only Tap, FreeDrag and DragComplete are enabled, so ReadGesture in HandleGesture
            // returns only these three kinds.
            TouchPanel.EnabledGestures = GestureType.Tap |
                                         GestureType.DragComplete |
                                         GestureType.FreeDrag;
            GamePage._Current = this;
        }
        #endregion

        #region Life Cycle methods
        /// <summary>
        /// Prepares graphics sharing, builds content on the first visit only, starts the game loop
        /// and takes over music only if nothing else is playing.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            ActivationType = GameActivationType.New;
            // The query must contain this key, and it is read before being overwritten on the next
            // line.
            string type = NavigationContext.QueryString["GameActivationType"];
            // Overwrites the stored value with Paused, so a later read of this navigation context
            // no longer sees the original activation type.
            NavigationContext.QueryString["GameActivationType"] = GameActivationType.Paused.ToString();
            // Parsing ignores case; a name that is not a GameActivationType member makes
            // Enum.Parse throw.
            ActivationType = (GameActivationType)Enum.Parse(typeof(GameActivationType), type, true);

            SharedGraphicsDeviceManager.Current.PreferredBackBufferFormat = SurfaceFormat.Color;
            // Sharing mode lets XNA draw into the Silverlight page; OnNavigatedFrom turns it off
            // again.
            SharedGraphicsDeviceManager.Current.GraphicsDevice.SetSharingMode(true);
            // Idle detection is disabled so the phone does not lock during play; OnNavigatedFrom
            // enables it again.
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            // The SpriteBatch is created once and reused across navigations.
            if (this._SpriteBatch == null)
                this._SpriteBatch = new SpriteBatch(SharedGraphicsDeviceManager.Current.GraphicsDevice);

            if (!ContentLoaded)
                ReloadContent(ActivationType);

            this._GameTimer.Start();
            this._GameStarted = true;

            // If other music is already playing, the game leaves it alone and records that the
            // music is not its own, so OnNavigatedFrom will not stop it.
            if (MediaPlayer.State == MediaState.Playing)
                App.MusicIsMine = false;
            else
            {
                App.MusicIsMine = true;
                StartMusic();
            }

            SetVolume();

            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Records this page's type name as the last page before navigation leaves it.
        /// </summary>
        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            App.NavigationLastPage = this.GetType().ToString();

            base.OnNavigatingFrom(e);
        }

        /// <summary>
        /// Stops the loop before graphics sharing is released, so no Draw tick runs after sharing
        /// is off.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            this._GameTimer.Stop();
            this._GameStarted = false;
            SharedGraphicsDeviceManager.Current.GraphicsDevice.SetSharingMode(false);

            // RemoveBackEntry runs here, while the page is being left, and only when
            // ShowTrialPanel or the leaderboard button asked for it.
            if (PleaseRemoveBackEntry)
            {
                NavigationService.RemoveBackEntry();
                PleaseRemoveBackEntry = false;
            }

            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
            // Game data is saved on every navigation away, including trips to the trial page and
            // the leaderboard.
            CoreLogic.SaveGameData();

            if (App.MusicIsMine)
                StopMusic();

            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Back never navigates by default because the event is always cancelled. With the
        /// game-over panel showing it acts as Quit; otherwise it toggles the pause panel.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            e.Cancel = true;

            if (GameOverPanel!=null && this.GameOverPanel.IsShown)
            {
                this.GameOverPanel_QuitButton_Click(this);
            }
            else
            {
                e.Cancel = true;
                PauseOrResume();
            }

            base.OnBackKeyPress(e);
        }

        /// <summary>
        /// Rebuilds the board from scratch. It empties every collection and transient list, loads
        /// assets, creates panels and effects, initialises CoreLogic with the given activation type
        /// and replays the introduction. Panels, tutorials and bonus components are created once
        /// and reused; the introduction bars, lightning wrapper and aiming helper are new on every
        /// call.
        /// </summary>
        private void ReloadContent(GameActivationType activationType)
        {
            this.Components.Clear();
            this.NonStopComponentsPre.Clear();
            this.NonStopComponentsPost.Clear();
            this.DroppingBubbles.Clear();
            this.RemovableBubbles.Clear();
            this.MovingBugs.Clear();

            // Initialize runs after Clear so each collection is ready before the components below
            // are added.
            this.Components.Initialize();
            this.NonStopComponentsPre.Initialize();
            this.NonStopComponentsPost.Initialize();

            LoadBackground();

            LoadAudio();

            InitTutorial();

            InitPausePanel();

            InitGameOverPanel();

            InitComboChain();

            InitLightningEffect();

            InitIntroduction();

            // CoreLogic is initialised after the page's own components exist, and it receives the
            // page itself.
            CoreLogic.Initialize(this, activationType);

            ContentLoaded = true;
            // Resetting this holds gameplay updates back until the introduction's slide-in
            // completes.
            IntroductionPlayed = false;

            ShowIntroduction();
        }
        #endregion


        #region Game states
        /*Handle game state transitions*/
        void OnUpdate(object sender, GameTimerEventArgs e)
        {
            // The Update steps below each check one state and run in this order within a tick. A
            // step that switches state can therefore hand off to a later step in the same tick:
            // Burning turns into Dropping, and UpdateDrop checks the drop list straight away.
            if (!_GameStarted)
                return;

            this.NonStopComponentsPre.Update(e.ElapsedTime, e.TotalTime);

            // Gameplay waits for the introduction and stops while paused, but the Pre and Post
            // sets still update on either side.
            if (IntroductionPlayed && !CoreLogic.GamePaused)
            {
                UpdateIdle();

                UpdateBurn();

                UpdateBombing();

                UpdateDrop();

                UpdateFill();

                UpdateBugs();

                UpdateGift();

                UpdateLightningEffect(e);

                this.Components.Update(e.ElapsedTime, e.TotalTime);
            }

            this.NonStopComponentsPost.Update(e.ElapsedTime, e.TotalTime);
        }

        /// <summary>
        /// One SpriteBatch pass draws the background, then the Pre set, Components and the Post
        /// set. The burning and lightning effects draw after End with their own draw calls, so they
        /// land above everything in the batch.
        /// </summary>
        void OnDraw(object sender, GameTimerEventArgs e)
        {
            SharedGraphicsDeviceManager.Current.GraphicsDevice.Clear(Color.DimGray);

            SpriteBatch.Begin();
            DrawBackground();
            this.NonStopComponentsPre.Draw(e.ElapsedTime, e.TotalTime);
            this.Components.Draw(e.ElapsedTime, e.TotalTime);
            this.NonStopComponentsPost.Draw(e.ElapsedTime, e.TotalTime);
            SpriteBatch.End();

            DrawBurningEffect(e);
            DrawLightningEffect(e);
        }

        /// <summary>
        /// Input is read only in Idle. Gestures made in other phases stay queued in TouchPanel
        /// until HandleGesture drains them.
        /// </summary>
        private void UpdateIdle()
        {
            if (CoreLogic.CurrentGameState == GameState.Idle)
            {
                HandleGesture();
            }
        }

        /// <summary>
        /// Waits for the burn to finish. Each tick it collects bubbles that are Burnt and stops at
        /// the first one still burning. Once a full pass finds nothing burning, it removes the
        /// gathered bubbles from both the draw set and the board, clears the effects, scores the
        /// combo and moves on to bombing or dropping.
        /// </summary>
        private void UpdateBurn()
        {
            if (CoreLogic.CurrentGameState == GameState.Burning)
            {
                bool hasBurn = false;
                foreach (var bubble in CoreLogic.Bubbles)
                {
                    if (bubble == null)
                        continue;
                    // Contains keeps a bubble from being queued twice across ticks; a bubble
                    // already queued falls through to the IsBurning check.
                    if (bubble.Burnt && !RemovableBubbles.Contains(bubble))
                    {
                        RemovableBubbles.Add(bubble);
                    }
                    else if (bubble.IsBurning)
                    {
                        hasBurn = true;
                        // Breaking here leaves the remaining bubbles for a later tick, and nothing
                        // is removed this tick.
                        break;
                    }
                }
                if (!hasBurn)
                {
                    foreach (var bubble in RemovableBubbles)
                    {
                        this.Components.Remove(bubble);
                        CoreLogic.RemoveBubble(bubble);
                    }

                    RemovableBubbles.Clear();
                    ClearBurningEffect();
                    // The bolt is hidden without animation because the strike it aimed has
                    // finished.
                    HideLightningEffect(true);
                    TryCongratulateCombo();

                    // A bomb that is already triggered goes first; dropping starts only when no
                    // bomb is waiting.
                    if (!TryStartBombing())
                        StartDropping();
                }
            }
        }

        /// <summary>
        /// Takes the first triggered bomb gift, explodes it through CoreLogic, detaches and removes
        /// it, and enters Bombing. It returns false and leaves the state unchanged when no bomb is
        /// triggered. It is called after burning, after bombing and after bugs move, and it starts
        /// one bomb per call.
        /// </summary>
        bool TryStartBombing()
        {
            bool HasBombing = false;
            Gift BombedGift = null;

            foreach (var gift in CoreLogic.Gifts)
            {
                if (gift.GiftType == GiftType.Bomb && gift.BombTriggered)
                {
                    BombedGift = gift;
                    break;
                }
            }
            if (BombedGift != null)
            {
                CoreLogic.BombExplode(BombedGift);
                BombedGift.PlayBombSoundEffect();
                // The gift leaves the list before the next search, so the same bomb cannot be
                // picked twice.
                CoreLogic.Gifts.Remove(BombedGift);
                BombedGift.AttachedToCell = null;
                this.Components.Remove(BombedGift);
                CoreLogic.CurrentGameState = GameState.Bombing;
                HasBombing = true;
            }
            return HasBombing;
        }

        /// <summary>
        /// Uses the same gathering pattern as UpdateBurn, keyed on Bombed and IsBeingBombed. When
        /// the blast settles, the removed bubbles leave the board, and another triggered bomb, if
        /// any, starts before anything falls.
        /// </summary>
        private void UpdateBombing()
        {
            if (CoreLogic.CurrentGameState == GameState.Bombing)
            {
                bool hasBombing = false;
                foreach (var bubble in CoreLogic.Bubbles)
                {
                    if (bubble == null)
                        continue;
                    if (bubble.Bombed && !RemovableBubbles.Contains(bubble))
                    {
                        RemovableBubbles.Add(bubble);
                    }
                    else if (bubble.IsBeingBombed)
                    {
                        hasBombing = true;
                        break;
                    }
                }
                if (!hasBombing)
                {
                    foreach (var bubble in RemovableBubbles)
                    {
                        this.Components.Remove(bubble);
                        CoreLogic.RemoveBubble(bubble);
                    }

                    RemovableBubbles.Clear();

                    if (!TryStartBombing())
                        StartDropping();
                }
            }
        }

        private void StartDropping()
        {
            //make bubbles droppable
            for (int x = 4; x >= 0; x--)
            {
                // Counts the holes seen so far below the current row; each bubble falls by that
                // many rows. For example, with rows 7 and 6 empty, a bubble in row 5 reaches a
                // count of 2 and moves to row 7.
                int emptyCellCount = 0;
                for (int y = 7; y >= 0; y--)
                {
                    Bubble bubble = CoreLogic.Bubbles[y, x];
                    if (bubble == null)
                    {
                        emptyCellCount++;
                    }
                    else
                    {
                        if (emptyCellCount > 0)
                        {
                            // Any other cell state a falling bubble had, such as Frozen, is
                            // replaced with Normal around the board move.
                            bubble.State = CellState.Normal;
                            CoreLogic.MoveBubble(bubble, bubble.Board_Y + emptyCellCount, bubble.Board_X);
                            bubble.MoveTo(bubble.WhereItShouldBe, Global.DROP_DURATION, null);
                            bubble.State = CellState.Normal;
                            DroppingBubbles.Add(bubble);
                            // A bug riding a falling bubble is told not to move forward.
                            if (bubble.AttachedBug != null)
                            {
                                bubble.AttachedBug.ShouldMoveForward = false;
                            }
                        }
                    }
                }
            }
            // The state changes even if no bubble moved; UpdateDrop then finds an empty list and
            // goes straight on to filling.
            CoreLogic.CurrentGameState = GameState.Dropping;
        }

        /// <summary>
        /// Removes finished bubbles in place, advancing the index only past bubbles still moving so
        /// that no entry is skipped, and starts filling once all have landed.
        /// </summary>
        private void UpdateDrop()
        {
            if (CoreLogic.CurrentGameState == GameState.Dropping)
            {
                for (int i = 0; i < DroppingBubbles.Count; )
                {
                    if (!DroppingBubbles[i].IsMoving)
                    {
                        DroppingBubbles.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                if (DroppingBubbles.Count <= 0)
                {
                    StartFilling();
                }
            }
        }

        /// <summary>
        /// Asks CoreLogic for the new bubbles, adds them to Components and animates each one from
        /// above the board into its cell.
        /// </summary>
        private void StartFilling()
        {
            BubblesToFill = CoreLogic.PopulateBubbles(this);
            foreach (var bubble in BubblesToFill)
            {
                // The start Y is (Board_Y - BOARD_ROW_COUNT) * 10, which is negative for any row
                // inside the board, so each bubble starts above the top edge.
                bubble.SetPosition(bubble.Board_X * bubble.Width + Global.BoardOffset_X, (bubble.Board_Y - Global.BOARD_ROW_COUNT) * 10);
                // The duration is (10 - Board_Y) * 99 ms: row 0 takes 990 ms and row 7 takes 297
                // ms, so lower cells finish sooner.
                bubble.MoveTo(bubble.Board_X * bubble.Width + Global.BoardOffset_X, bubble.Board_Y * bubble.Height + Global.BoardOffset_Y,
                    TimeSpan.FromMilliseconds((10 - bubble.Board_Y) * 99), null);
                this.Components.Add(bubble);
            }
            CoreLogic.CurrentGameState = GameState.Filling;
        }

        /// <summary>
        /// Bubbles from the last StartFilling, which UpdateFill removes as they settle.
        /// </summary>
        List<Bubble> BubblesToFill = new List<Bubble>();
        private void UpdateFill()
        {
            if (CoreLogic.CurrentGameState == GameState.Filling)
            {
                for (int i = 0; i < BubblesToFill.Count; )
                {
                    if (!BubblesToFill[i].IsMoving)
                    {
                        BubblesToFill.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                if (BubblesToFill.Count <= 0)
                {
                    // UpdateBoard(null) rechecks the board. A true result moves the round into
                    // Chain and, unless lightning started the round, adds one to ChainCount.
                    bool burnStarted = CoreLogic.UpdateBoard(null);
                    if (burnStarted)
                    {
                        CoreLogic.CurrentGameState = GameState.Chain;
                        if(!CoreLogic.LightningBurn)
                        CoreLogic.ChainCount++;
                    }
                    else
                    {
                        // With no new burn, bugs start moving and the chain bonus is paid before
                        // StartGifting later asks CoreLogic for gifts.
                        StartBugProcessing();
                        TryCongratulateChain();
                    }
                }
            }
        }

        /// <summary>
        /// Starts a move for every bug attached to a bubble, scanning each column from the bottom
        /// row up, then lets CoreLogic add bugs and enters BugMoving.
        /// </summary>
        void StartBugProcessing()
        {
            for (int x = 0; x < Global.BOARD_COLUMN_COUNT; x++)
            {
                for (int y = 7; y >= 0; y--)
                {
                    Bubble bubble = CoreLogic.Bubbles[y, x];
                    if (bubble != null && bubble.AttachedBug != null)
                    {
                        Bug bug = bubble.AttachedBug;
                        if (bug != null)
                        {
                            bug.MoveAround();
                            MovingBugs.Add(bug);
                        }
                    }
                }
            }

            // This runs after the scan, and MovingBugs is private to the page, so bugs added here
            // are not waited on by UpdateBugs.
            CoreLogic.AddBugs();

            CoreLogic.CurrentGameState = GameState.BugMoving;
        }

        /// <summary>
        /// Waits for the moving bugs to stop. After that, a triggered bomb, if any, takes priority
        /// over gifting.
        /// </summary>
        private void UpdateBugs()
        {
            if (CoreLogic.CurrentGameState == GameState.BugMoving)
            {
                for (int i = 0; i < MovingBugs.Count; )
                {
                    if (!MovingBugs[i].IsMoving)
                    {
                        MovingBugs.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                if (MovingBugs.Count <= 0)
                {
                    if (!TryStartBombing())
                        StartGifting();
                }
            }
        }

        /// <summary>
        /// Replaced on each StartGifting with CoreLogic's list; UpdateGift drains it.
        /// </summary>
        List<Gift> NewGifts = new List<Gift>();
        void StartGifting()
        {
            NewGifts = CoreLogic.GetGifts(this);
            foreach (var item in NewGifts)
            {
                this.Components.Add(item);
                // Each gift starts at Y -40 in its cell's column and slides to WhereItShouldBe, so
                // AttachedToCell must be set.
                item.SetPosition(item.AttachedToCell.Board_X * item.AttachedToCell.Width + Global.BoardOffset_X, -40);
                item.MoveTo(item.WhereItShouldBe, Global.GIFT_MOVEMENT_DURATION, null);
            }
            CoreLogic.CurrentGameState = GameState.Gifting;
        }

        /// <summary>
        /// Ends the round once the gifts settle. It clears LightningBurn, then chooses game over,
        /// level up or Idle, in that order of priority.
        /// </summary>
        private void UpdateGift()
        {
            if (CoreLogic.CurrentGameState == GameState.Gifting)
            {
                for (int i = 0; i < NewGifts.Count; )
                {
                    if (!NewGifts[i].IsMoving)
                    {
                        NewGifts.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                if (NewGifts.Count <= 0)
                {
                    CoreLogic.LightningBurn = false;

                    // Tolerance at or below zero ends the game even if the level goal has also
                    // been reached.
                    if (CoreLogic.CurrentGameLevel.Tolerance <= 0)
                    {
                        ShowGameOverPanel();
                        CoreLogic.CurrentGameState = GameState.LevelEnded;
                        return;
                    }

                    if (CoreLogic.CurrentGameLevel.Progress >= CoreLogic.CurrentGameLevel.Goal)
                    {
                        ShowLevelUpPanel();
                    }
                    else
                    {
                        CoreLogic.CurrentGameState = GameState.Idle;

                        // Only one of the enemy warning and the lightning-tutorial check runs on a
                        // given return to Idle, and the warning flag is cleared once it has been
                        // used.
                        if (PleaseShowEnemyWarning)
                        {
                            ShowEnemyWarning();
                            PleaseShowEnemyWarning = false;
                        }
                        else
                        CheckLightningTutorial();
                    }
                }
            }
        }

        /// <summary>
        /// Navigates to the trial page. When allowComingBack is false, the flag makes
        /// OnNavigatedFrom remove the newest back entry as this page is left.
        /// </summary>
        private void ShowTrialPanel(bool allowComingBack)
        {
            if (allowComingBack)
                PleaseRemoveBackEntry = false;
            else
                PleaseRemoveBackEntry = true;

            String path = "/Pages/TrialPage.xaml";
            this.NavigationService.Navigate(new System.Uri(path, System.UriKind.Relative));
        }

        /// <summary>
        /// Puts the round in LevelEnded, advances the level and refreshes the progress bar. At the
        /// trial boundary it leaves for the trial page with no way back; otherwise it shows the
        /// level-up panel, created on first use, whose close callback returns the round to Idle.
        /// </summary>
        private void ShowLevelUpPanel()
        {
            CoreLogic.CurrentGameState = GameState.LevelEnded;

            CoreLogic.CurrentGameLevel.LevelUp();
            CoreLogic.TopBar.UpdateProgressBar();

            if (CoreLogic.CurrentGameLevel.TrialBoundaryHit)
                ShowTrialPanel(false);
            else
            {
                if (this.LevelUpPanel == null)
                {
                    this.LevelUpPanel = new LevelUpPanel(this);
                }

                this.LevelUpPanel.Show(() => CoreLogic.CurrentGameState = GameState.Idle);
            }
        }

        /// <summary>
        /// Created once with handlers for its three buttons; later reloads keep the same panel.
        /// </summary>
        void InitGameOverPanel()
        {
            if (this.GameOverPanel == null)
            {
                this.GameOverPanel = new GameOverPanel(this, GameOverPanel_LeaderBoard_Click, GameOverPanel_RestartButton_Click, GameOverPanel_QuitButton_Click);
            }
        }

        void ShowGameOverPanel()
        {
            this.GameOverPanel.Show();
        }

        /// <summary>
        /// Acts only while the leaderboard session exists and is valid; otherwise the tap does
        /// nothing. The back entry is marked for removal before the leaderboard view opens.
        /// </summary>
        void GameOverPanel_LeaderBoard_Click(object sender)
        {
            if (OpenXLive.XLiveGameManager.CurrentSession != null && OpenXLive.XLiveGameManager.CurrentSession.IsValid)
            {
                GameOverPanel.HideImmediately();

                PleaseRemoveBackEntry = true;
                OpenXLive.Silverlight.XLiveSLFormManager.ShowLeaderboards(this);

            }
        }

        /// <summary>
        /// Restarts only the game logic once the panel has hidden. Unlike the pause-menu restart,
        /// content is not reloaded and the introduction does not replay.
        /// </summary>
        void GameOverPanel_RestartButton_Click(object sender)
        {
            this.GameOverPanel.Hide(() => { CoreLogic.Initialize(this, GameActivationType.New); });
        }

        /// <summary>
        /// Hides the panel without animation and leaves the page; OnNavigatedFrom then saves and
        /// stops the loop.
        /// </summary>
        void GameOverPanel_QuitButton_Click(object sender)
        {
            this.GameOverPanel.HideImmediately();
            this.NavigationService.GoBack();
        }

        /// <summary>
        /// Created once with handlers for its three buttons; PauseOrResume relies on it existing,
        /// which ReloadContent ensures.
        /// </summary>
        void InitPausePanel()
        {
            if (this.PausePanel == null)
            {
                this.PausePanel = new PausePanel(this, PausePanel_ResumeButton_Click, PausePanel_RestartButton_Click, PausePanel_QuitButton_Click);
            }
        }

        /// <summary>
        /// Pausing takes effect at once, but resuming waits until the panel's hide animation
        /// completes, so gameplay does not move under a closing panel.
        /// </summary>
        void PauseOrResume()
        {
            if (!this.PausePanel.IsShown)
            {
                this.PausePanel.Show();
                CoreLogic.GamePaused = true;
            }
            else
            {
                this.PausePanel.Hide(() => CoreLogic.GamePaused = false);
            }
        }

        void PausePanel_ResumeButton_Click(object sender)
        {
            this.PausePanel.Hide(() => CoreLogic.GamePaused = false);
        }

        /// <summary>
        /// Submits the current score before restarting. After the panel hides, the game is unpaused
        /// and fully rebuilt, and the rebuild includes a replay of the introduction.
        /// </summary>
        void PausePanel_RestartButton_Click(object sender)
        {
            this.App.SubmitLeaderboard(CoreLogic.CurrentGameLevel.Score);
            this.PausePanel.Hide(() => { CoreLogic.GamePaused = false; CoreLogic.Initialize(this, GameActivationType.New); ReloadContent(GameActivationType.New); });
        }

        /// <summary>
        /// Unlike Resume, the panel hides without animation and the pause flag clears at once
        /// because the page is being left.
        /// </summary>
        void PausePanel_QuitButton_Click(object sender)
        {
            this.PausePanel.HideImmediately();
            CoreLogic.GamePaused = false;
            this.NavigationService.GoBack();
        }
        #endregion


        #region Handling game player gesture, core
        /// <summary>
        /// Handles raw touch first, then every queued gesture.
        /// </summary>
        private void HandleGesture()
        {
            TouchCollection touchCollection = TouchPanel.GetState();

            // Only the first touch point is inspected. A state other than Pressed or Released,
            // such as Moved, reaches the final break and does nothing.
            foreach (TouchLocation tl in touchCollection)  //get pressed/released
            {
                if (tl.State == TouchLocationState.Pressed)
                {
                    HandlePress(tl);
                    break;
                }
                else if (tl.State == TouchLocationState.Released)
                {
                    HandleRelease(tl);
                    break;
                }
                break;
            }

            // The whole gesture queue is emptied on each Idle tick, so old gestures do not build
            // up.
            while (TouchPanel.IsGestureAvailable)  //get tap/drag
            {
                GestureSample gesture = TouchPanel.ReadGesture();
                if (gesture.GestureType == GestureType.Tap)
                {
                    HandleTap(gesture);
                }
                else if (gesture.GestureType == GestureType.FreeDrag)
                {
                    HandleFreeDrag(gesture);
                }
                else if (gesture.GestureType == GestureType.DragComplete)
                {
                    HandleDragComplete(gesture);
                }

            }
        }
        private Bubble GetTouchedCell(GestureSample gesture)
        {
            return GetCellAtPosition(gesture.Position);
        }

        /// <summary>
        /// Hit-tests bubbles by their centre Position and their size. A point matches when it lies
        /// strictly inside the Width-by-Height box around the centre; for example, a bubble 80 wide
        /// at X 100 covers 60 &lt; X &lt; 140. It returns the first hit in the array's row-major
        /// order, or null for a gap, a point on an edge or an empty cell.
        /// </summary>
        private Bubble GetCellAtPosition(Vector2 position)
        {
            Bubble result = null;
            foreach (var bubble in CoreLogic.Bubbles)
            {
                if (bubble == null)
                    continue;
                if (position.X > bubble.Position.X - bubble.Width / 2 && position.X < bubble.Position.X + bubble.Width / 2 && position.Y > bubble.Position.Y - bubble.Height / 2 && position.Y < bubble.Position.Y + bubble.Height / 2)
                {
                    result = bubble;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Starts aiming only when the press lands within 50 units of the battery centre (a
        /// 100-by-100 box, edges excluded), no aim is active and the aiming helper is ready. A
        /// battery that is not full shows a hint. A full battery dismisses the lightning tutorial,
        /// sends trial users to the trial page with Back allowed, and otherwise shows the bolt and
        /// starts aiming.
        /// </summary>
        private void HandlePress(TouchLocation tl)
        {
            if (tl.Position.X > Global.BATTERY_POSITION.X - 50 &&
                tl.Position.X < Global.BATTERY_POSITION.X + 50 &&
                tl.Position.Y > Global.BATTERY_POSITION.Y - 50 &&
                tl.Position.Y < Global.BATTERY_POSITION.Y + 50 &&
                (!AimingPointDragging) &&
                AimingHelper.ReadyToDrag)
            {
                if (!CoreLogic.TopBar.Battery.IsFull)
                {
                    CoreLogic.TopBar.Battery.ShowHint();
                }
                else
                {
                    if (TutorialIsPlaying)
                    {
                        // The tutorial panel is removed only after it has faded, and the shown
                        // flag is set on App so the hint is not offered again.
                        Tutorial_Lightning.Fade(255, 0, Global.TutorialFadingDuration, false, (x) => NonStopComponentsPost.Remove(Tutorial_Lightning));
                        App.LightningTutorialShown = true;
                        TutorialIsPlaying = false;
                    }

                    if (App.IsTrialMode)
                    {
                        ShowTrialPanel(true);
                        return;
                    }
                    ShowLightningEffect(tl.Position);
                    AimingPointDragging = true;
                }
            }
        }

        /// <summary>
        /// Ends an aim. Lightning strikes only if the aiming point is over a bubble carrying a bug:
        /// the battery discharges, every bug stops moving forward, and the bubble burns from its
        /// first antenna side in the order Top, Bottom, Left, Right, or from Top if it has none.
        /// Otherwise the bolt fades out and no charge is spent.
        /// </summary>
        private void HandleRelease(TouchLocation tl)
        {
            if (AimingPointDragging)
            {
                Bubble cell = GetCellAtPosition(this.AimingHelper.Position);
                if (cell != null && cell.AttachedBug != null)
                {
                    CoreLogic.TopBar.Battery.Discharge();
                    Direction FromDirection = Direction.Top;
                    if (cell.TopAntenna)
                        FromDirection = Direction.Top;
                    else if (cell.BottomAntenna)
                        FromDirection = Direction.Bottom;
                    else if (cell.LeftAntenna)
                        FromDirection = Direction.Left;
                    else if (cell.RightAntenna)
                        FromDirection = Direction.Right;

                    foreach (var bug in CoreLogic.Bugs)
                        bug.ShouldMoveForward = false;

                    cell.Burn(FromDirection, null);
                    PlayThunderSoundEffect();
                    CoreLogic.CurrentGameState = GameState.Burning;
                    // While this is set, refills in this round do not add to ChainCount;
                    // UpdateGift clears it.
                    CoreLogic.LightningBurn = true;
                }
                else
                {
                    HideLightningEffect();
                }

                AimingPointDragging = false;
            }
        }

        /// <summary>
        /// During a tutorial, only a tap inside the current step's target box counts; it advances
        /// the tutorial and also rotates the bubble underneath. Every other tap is ignored. Step 4
        /// has no target box, so taps do nothing until a battery press dismisses that hint. Frozen
        /// bubbles are never rotated.
        /// </summary>
        private void HandleTap(GestureSample gesture)
        {
            bool processTap = false;

            if (this.TutorialIsPlaying)
            {
                if (TutorialTapOK(gesture.Position))
                {
                    TutorialProceedOn();
                    processTap = true;
                }
            }
            else
            {
                processTap = true;
            }

            if (processTap)
            {
                Bubble bubble = GetTouchedCell(gesture);
                if (bubble != null && bubble.State != CellState.Frozen)
                {
                    bubble.Rotate();
                }
            }
        }

        /// <summary>
        /// On its first call it checks the touched bubble's whole row, and any empty or Frozen cell
        /// cancels the drag. A movable row is set to Normal, passed to UpdateBoard and expanded
        /// into drag targets that include wrap-around copies. Each call then shifts all targets by
        /// the gesture's X delta. If the touch is off every bubble, the call returns without moving
        /// anything.
        /// </summary>
        private void HandleHorizontalDrag(GestureSample gesture)
        {
            DraggedBubble = GetTouchedCell(gesture);
            if (DraggedBubble == null)
                return;

            if (!HorizontalDragging)
            {
                HorizontalDragging = true;
                List<Bubble> rowMembers = GetHorizontalSiblings(DraggedBubble);
                foreach (Bubble bubble in rowMembers)
                {
                    if (bubble == null || bubble.State == CellState.Frozen)
                    {
                        HorizontalDragging = false;
                        break;
                    }
                }
                if (HorizontalDragging)
                {
                    foreach (Bubble bubble in rowMembers)
                    {
                        bubble.State = CellState.Normal;
                    }
                    CoreLogic.UpdateBoard(rowMembers);
                    DragTargets = PrepareHorizontalDrag(DraggedBubble);
                }
            }
            if (HorizontalDragging)
            {
                foreach (Bubble bubble in DragTargets)
                {
                    bubble.SetPosition(bubble.Position.X + gesture.Delta.X, bubble.Position.Y);
                }
            }
        }

        /// <summary>
        /// Column counterpart of HandleHorizontalDrag: it checks the full column and moves the
        /// targets by the gesture's Y delta.
        /// </summary>
        private void HandleVerticalDrag(GestureSample gesture)
        {
            DraggedBubble = GetTouchedCell(gesture);
            if (DraggedBubble == null)
                return;

            if (!VerticalDragging)
            {
                VerticalDragging = true;
                List<Bubble> rowMembers = GetVerticalSiblings(DraggedBubble);

                foreach (Bubble bubble in rowMembers)
                {
                    if (bubble == null || bubble.State == CellState.Frozen)
                    {
                        VerticalDragging = false;
                        break;
                    }
                }
                if (VerticalDragging)
                {
                    foreach (Bubble bubble in rowMembers)
                    {
                        bubble.State = CellState.Normal;
                    }
                    CoreLogic.UpdateBoard(rowMembers);
                    DragTargets = PrepareVerticalDrag(DraggedBubble);
                }
            }
            if (VerticalDragging)
            {
                foreach (Bubble bubble in DragTargets)
                {
                    bubble.SetPosition(bubble.Position.X, bubble.Position.Y + gesture.Delta.Y);
                }
            }
        }

        /// <summary>
        /// During an aim, a free drag only moves the aiming point; UpdateLightningEffect reshapes
        /// the bolt to follow it.
        /// </summary>
        private void HandleFreeDrag(GestureSample gesture)
        {
            if (AimingPointDragging)
            {
                this.AimingHelper.SetPosition(gesture.Position);
            }
        }

        void HandleDragComplete(GestureSample gesture)
        {
        }


        /// <summary>
        /// Returns the bubble's full board row, nulls included, so callers can reject a row that
        /// has holes.
        /// </summary>
        List<Bubble> GetHorizontalSiblings(Bubble bubble)
        {
            List<Bubble> rowMembers = new List<Bubble>();
            rowMembers.Clear();
            for (int x = 0; x < Global.BOARD_COLUMN_COUNT; x++)
            {
                Bubble current = CoreLogic.Bubbles[bubble.Board_Y, x];
                rowMembers.Add(current);
            }
            return rowMembers;
        }

        /// <summary>
        /// Returns the bubble's full board column, nulls included, for the same check.
        /// </summary>
        List<Bubble> GetVerticalSiblings(Bubble bubble)
        {
            List<Bubble> rowMembers = new List<Bubble>();
            rowMembers.Clear();
            for (int y = 0; y < Global.BOARD_ROW_COUNT; y++)
            {
                Bubble current = CoreLogic.Bubbles[y, bubble.Board_X];
                rowMembers.Add(current);
            }
            return rowMembers;
        }

        /// <summary>
        /// Real bubbles and their copies moved by the active row or column drag, filled by the
        /// Prepare methods.
        /// </summary>
        List<Bubble> DragTargets = new List<Bubble>();

        /// <summary>
        /// Returns three entries per column: the real bubble, a copy one board width to the left
        /// and a copy one board width to the right, so sliding the row shows it wrapping. With a
        /// count of 5, for example, the bubble at X 0 gets copies at board X -5 and 5. The copies
        /// join Components and share the dragged bubble's Y. Every cell in the row must be filled,
        /// which HandleHorizontalDrag checks first.
        /// </summary>
        List<Bubble> PrepareHorizontalDrag(Bubble bubble)
        {
            List<Bubble> result = new List<Bubble>();
            for (int x = 0; x < Global.BOARD_COLUMN_COUNT; x++)
            {
                Bubble current = CoreLogic.Bubbles[bubble.Board_Y, x];
                result.Add(current);

                Bubble cloned = current.Clone();
                cloned.Board_X = current.Board_X - Global.BOARD_COLUMN_COUNT;
                cloned.Board_Y = bubble.Board_Y;
                cloned.SetPosition(cloned.Board_X * cloned.Width + Global.BoardOffset_X, bubble.Position.Y);
                result.Add(cloned);
                this.Components.Add(cloned);

                cloned = current.Clone();
                cloned.Board_X = current.Board_X + Global.BOARD_COLUMN_COUNT;
                cloned.Board_Y = bubble.Board_Y;
                cloned.SetPosition(cloned.Board_X * cloned.Width + Global.BoardOffset_X, bubble.Position.Y);
                result.Add(cloned);
                this.Components.Add(cloned);
            }
            return result;
        }

        /// <summary>
        /// Vertical counterpart: each column cell gets copies one board height above and one below,
        /// sharing the dragged bubble's X and joining Components.
        /// </summary>
        List<Bubble> PrepareVerticalDrag(Bubble bubble)
        {
            List<Bubble> result = new List<Bubble>();
            for (int y = 0; y < Global.BOARD_ROW_COUNT; y++)
            {
                Bubble current = CoreLogic.Bubbles[y, bubble.Board_X];
                result.Add(current);

                Bubble cloned = current.Clone();
                cloned.Board_X = bubble.Board_X;
                cloned.Board_Y = current.Board_Y - Global.BOARD_ROW_COUNT;
                cloned.SetPosition(bubble.Position.X, cloned.Board_Y * cloned.Height + Global.BoardOffset_Y);
                result.Add(cloned);
                this.Components.Add(cloned);

                cloned = current.Clone();
                cloned.Board_X = bubble.Board_X;
                cloned.Board_Y = current.Board_Y + Global.BOARD_ROW_COUNT;
                cloned.SetPosition(bubble.Position.X, cloned.Board_Y * cloned.Height + Global.BoardOffset_Y);
                result.Add(cloned);
                this.Components.Add(cloned);
            }
            return result;
        }
        #endregion

        #region Handling game core back ground drawing
        private void LoadBackground()
        {
            this.GameBoardBackgroundTexture = ContentManager.Load<Texture2D>("GameBoardBackground");
        }

        private void DrawBackground()
        {
            this.SpriteBatch.Draw(this.GameBoardBackgroundTexture, this.GameBoardBackgroundPosition, Color.White);
        }
        #endregion

        #region Handling Audio
        void LoadAudio()
        {
            BackgroundMusic = ContentManager.Load<Song>("Audio/MonsterCrisis");
            // Loads Burning1 through Burning7, giving seven burn clips; a reload replaces them.
            SEI_Burn_List.Clear();
            for (int j = 1; j < 8; j++)
            {
                var se = ContentManager.Load<SoundEffect>("Audio/Burning" + j);
                var sei = se.CreateInstance();
                SEI_Burn_List.Add(sei);
            }

            SE_Thunder = ContentManager.Load<SoundEffect>("Audio/Thunder");
            SEI_Thunder = SE_Thunder.CreateInstance();
            SE_EscapeWarning = ContentManager.Load<SoundEffect>("Audio/EscapeWarningSound");
            SEI_EscapeWarning = SE_EscapeWarning.CreateInstance();
        }

        /// <summary>
        /// Applies the sound-effect volume to the static Bubble instances only if they have been
        /// created; burn, thunder and escape sounds set their volume each time they play instead.
        /// </summary>
        void SetVolume()
        {
            if (Bubble.SEI_CellRotate != null)
                Bubble.SEI_CellRotate.Volume = App.SoundEffectVolume;

            if (Bubble.SEI_ConnectionHint != null)
                Bubble.SEI_ConnectionHint.Volume = App.SoundEffectVolume;
        }

        /// <summary>
        /// FrameworkDispatcher.Update runs before any MediaPlayer call, as XNA requires when driven
        /// from a Silverlight app; the track then loops at the App's music volume.
        /// </summary>
        void StartMusic()
        {
            FrameworkDispatcher.Update();
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Volume = this.App.MusicVolume;
            MediaPlayer.Play(BackgroundMusic);
        }

        void StopMusic()
        {
            MediaPlayer.Stop();
        }

        /// <summary>
        /// Asks Global.Random.NextOtherThan for an index below the clip count, passing the last
        /// index played, then remembers its choice. The volume is read from App on every play, so
        /// setting changes apply at once.
        /// </summary>
        public void PlayBurningSoundEffect()
        {
            int index = Global.Random.NextOtherThan(SEI_Burn_List.Count, _PreviousBurningEffectIndex);
            SoundEffectInstance sei = SEI_Burn_List[index];
            sei.Volume = App.SoundEffectVolume;
            sei.Play();

            _PreviousBurningEffectIndex = index;
        }

        void PlayThunderSoundEffect()
        {
            SEI_Thunder.Volume = App.SoundEffectVolume;
            SEI_Thunder.Play();
        }
        #endregion

        #region Handling game core back ground burning effect
        /// <summary>
        /// Drawn after the SpriteBatch pass and skipped while paused.
        /// </summary>
        void DrawBurningEffect(GameTimerEventArgs e)
        {
            if (!CoreLogic.GamePaused)
                CoreLogic.BurningEffect.ActualDraw(e.ElapsedTime, e.TotalTime);
        }

        void ClearBurningEffect()
        {
            CoreLogic.BurningEffect.ElectricEffect.ClearFlows();
        }
        #endregion

        #region Handling Lightning effect
        /// <summary>
        /// Creates a fresh wrapper and aiming helper on every reload; neither joins Components
        /// until aiming starts.
        /// </summary>
        void InitLightningEffect()
        {
            LightningEffect = new BurningEffectWrapper(this);
            AimingHelper = new AimingHelper(this);
        }

        /// <summary>
        /// Adds the bolt and the aiming helper to Components and builds a new flow of
        /// LIGHTNING_NODES_COUNT nodes from the battery towards the touch point.
        /// </summary>
        void ShowLightningEffect(Vector2 dragPosition)
        {
            this.Components.Add(LightningEffect);
            this.Components.Add(AimingHelper);
            AimingHelper.Show(dragPosition);
            LightningFlow = LightningEffect.ElectricEffect.AddFlow(null);
            for (int i = 0; i < LIGHTNING_NODES_COUNT; i++)
            {
                // Node i sits i/10 of the way from the battery to the touch, so the ten nodes
                // cover 0 to 0.9 and the last one stops short. UpdateLightningEffect later
                // stretches them to the full length.
                var p = Vector2.Lerp(Global.BATTERY_POSITION, dragPosition, (float)i / LIGHTNING_NODES_COUNT);
                // With 10 nodes the radius is 4.5 - |i - 4.5| when i is 0 or 9, but this formula
                // gives 0.5 there; more exactly it is 4.5 minus the distance from 4.5, so nodes 0
                // and 9 get 0.5 and nodes 4 and 5 get 4, making the bolt widest in the middle.
                var r = ((LIGHTNING_NODES_COUNT - 1) / 2f - Math.Abs(i - (LIGHTNING_NODES_COUNT - 1) / 2f)) * 1f;
                LightningFlow.AddNode(p, r);
            }
        }

        /// <summary>
        /// Hides the bolt either at once, for a finished strike, or through the helper's fade-out,
        /// for a cancelled aim.
        /// </summary>
        void HideLightningEffect(bool immediately = false)
        {
            if (immediately)
            {
                LightningEffect.ElectricEffect.ClearFlows();
                this.Components.Remove(LightningEffect);
                this.AimingHelper.Hide(true, null);
            }
            else
            {
                // The animated hide defers clearing the flow and removing the wrapper to the
                // helper's hide callback, so the bolt stays visible while the helper fades.
                AimingHelper.Hide(false, () => { LightningEffect.ElectricEffect.ClearFlows(); this.Components.Remove(LightningEffect); });
            }
        }

        /// <summary>
        /// Runs only while the helper is shown, and relies on LightningFlow having been built by
        /// ShowLightningEffect.
        /// </summary>
        private void UpdateLightningEffect(GameTimerEventArgs e)
        {
            if (!AimingHelper.Shown)
                return;

            var distance = Vector2.Distance(AimingHelper.Position, Global.BATTERY_POSITION);
            for (int j = 0; j < LightningFlow.ElectricNodes.Count; j++)
            {
                var n = LightningFlow.ElectricNodes[j];
                // Here t is j/(count-1), so the last node lands exactly on the aiming point.
                var p = Vector2.Lerp(Global.BATTERY_POSITION, AimingHelper.Position, (float)j / (LightningFlow.ElectricNodes.Count - 1));
                n.FiducialPoint = p;
                // The same tent shape, scaled by distance/100. At 200 units from the battery, the
                // middle nodes reach 4 × 2 = 8.
                var r = ((LightningFlow.ElectricNodes.Count - 1) / 2f - Math.Abs(j - (LightningFlow.ElectricNodes.Count - 1) / 2f)) * (distance / 100f);
                n.Radius = r;
            }
            // Density is distance/50 truncated, with a floor of 3: 120 units gives 2, which is
            // raised to 3, and 400 units gives 8.
            var d = (int)(distance / 50);
            LightningFlow.Density = d < 3 ? 3 : d;
        }

        private void DrawLightningEffect(GameTimerEventArgs e)
        {
            if (AimingHelper.Shown)
            {
                LightningEffect.ActualDraw(e.ElapsedTime, e.TotalTime);
            }
        }
        #endregion

        #region Handling combo chain feedback
        /// <summary>
        /// Builds the bonus visuals once. Both banners come from the same sprite sheet, the combo
        /// banner from the column at X 0 and the chain banner from X 480, and the row is chosen for
        /// each bonus level.
        /// </summary>
        void InitComboChain()
        {
            if (ComboCongratulations == null)
            {
                ComboCongratulations = new MovableGameComponent(this);
                ComboCongratulations.LoadSpriteSheet("Congratulations", 480, 150, 240, 75);
                ComboCongratulations.DrawOrder = Global.BONUS_DRAW_ORDER;
                ComboCongratulations.SourceRectangle.X = 0;
            }

            if (ChainCongratulations == null)
            {
                ChainCongratulations = new MovableGameComponent(this);
                ChainCongratulations.LoadSpriteSheet("Congratulations", 480, 150, 240, 75);
                ChainCongratulations.DrawOrder = Global.BONUS_DRAW_ORDER;
                ChainCongratulations.SourceRectangle.X = 480;
            }

            if (BonusFont == null)
            {
                BonusFont = ContentManager.Load<SpriteFont>("Fonts/OrangeLET_large");
            }

            if (ComboBonusScore == null)
            {
                ComboBonusScore = new MovableGameComponent(this);
                ComboBonusScore.DrawOrder = Global.BONUS_DRAW_ORDER;
                ComboBonusScore.DrawColor = BonusColor;
            }

            if (ChainBonusScore == null)
            {
                ChainBonusScore = new MovableGameComponent(this);
                ChainBonusScore.DrawOrder = Global.BONUS_DRAW_ORDER;
                ChainBonusScore.DrawColor = BonusColor;
            }
        }

        /// <summary>
        /// Pays a combo only when one burn round killed two or more enemies. The bonus is
        /// COMBO_UNIT_PRICE × (kills - 1), so 3 kills pay 2 units. It also queues a gift (One for 2
        /// kills, Two for 3, Three for 4 or more) and picks the matching banner row. The kill count
        /// is reset on every path.
        /// </summary>
        void TryCongratulateCombo()
        {
            if (CoreLogic.CurrentRoundEnemyKill <= 1)
            {
                CoreLogic.CurrentRoundEnemyKill = 0;
                return;
            }

            int bonus = Global.COMBO_UNIT_PRICE * (CoreLogic.CurrentRoundEnemyKill - 1);
            CoreLogic.TopBar.AddScore(bonus);

            ComboBonusScore.LoadText(BonusFont, "+" + bonus.ToString());
            ComboBonusScore.SetPosition(Global.BONUS_SCORE_POSITION);
            this.Components.Add(ComboBonusScore);
            // The score text blinks 5 times and then removes itself from Components.
            ComboBonusScore.Blink(5, Global.BonusBlinkInterval, (x) => { this.Components.Remove(ComboBonusScore); });

            if (CoreLogic.CurrentRoundEnemyKill == 2)
            {
                CoreLogic.CurrentGameLevel.GiftQueue.Add(GiftType.One);
                ComboCongratulations.SourceRectangle.Y = 0;
            }
            else if (CoreLogic.CurrentRoundEnemyKill == 3)
            {
                CoreLogic.CurrentGameLevel.GiftQueue.Add(GiftType.Two);
                ComboCongratulations.SourceRectangle.Y = ComboCongratulations.Height;
            }
            else if (CoreLogic.CurrentRoundEnemyKill >= 4)
            {
                CoreLogic.CurrentGameLevel.GiftQueue.Add(GiftType.Three);
                ComboCongratulations.SourceRectangle.Y = 2 * ComboCongratulations.Height;
            }

            this.Components.Add(ComboCongratulations);
            ComboCongratulations.SetPosition(
                (float)(ScreenWidth / 2f), (float)(ScreenHeight / 2f));
            // The banner scales from 0 to 1.3 and back to 1 while fading in. It then drifts up by
            // half its height while fading out, and it is removed when the move ends.
            ComboCongratulations.ScaleTransform(0f, 1.3f, Global.BUG_SCORE_FADING_DURATION, false, x =>
                ComboCongratulations.ScaleTransform(1.3f, 1f, Global.BUG_SCORE_FADING_DURATION, false, x2 =>
                {
                    ComboCongratulations.MoveBy(
                        0, -ComboCongratulations.Height / 2, Global.BUG_SCORE_FADING_DURATION, x3 => this.Components.Remove(ComboCongratulations));
                    ComboCongratulations.Fade(255, 0, Global.BUG_SCORE_FADING_DURATION, false, null);
                }));
            ComboCongratulations.Fade(0, 255, Global.BUG_SCORE_FADING_DURATION, false, null);

            CoreLogic.CurrentRoundEnemyKill = 0;
        }

        /// <summary>
        /// Trial mode discards the chain count with no reward. Otherwise the bonus is
        /// CHAIN_UNIT_PRICE × ChainCount, and one, two or three bombs are queued for 1, 2, or 3 or
        /// more chains, with the banner row matching. The count resets afterwards.
        /// </summary>
        void TryCongratulateChain()
        {
            if (this.App.IsTrialMode)
            {
                CoreLogic.ChainCount = 0;
                return;
            }

            if (CoreLogic.ChainCount <= 0)
                return;

            int bonus = Global.CHAIN_UNIT_PRICE * CoreLogic.ChainCount;
            CoreLogic.TopBar.AddScore(bonus);

            ChainBonusScore.LoadText(BonusFont, "+" + bonus.ToString());
            ChainBonusScore.SetPosition(Global.BONUS_SCORE_POSITION);
            this.Components.Add(ChainBonusScore);
            ChainBonusScore.Blink(5, Global.BonusBlinkInterval, (x) => { this.Components.Remove(ChainBonusScore); });

            if (CoreLogic.ChainCount == 1)
            {
                CoreLogic.CurrentGameLevel.GiftQueue.Add(GiftType.Bomb);
                ChainCongratulations.SourceRectangle.Y = 0;
            }
            else if (CoreLogic.ChainCount == 2)
            {
                CoreLogic.CurrentGameLevel.GiftQueue.Add(GiftType.Bomb);
                CoreLogic.CurrentGameLevel.GiftQueue.Add(GiftType.Bomb);
                ChainCongratulations.SourceRectangle.Y = ChainCongratulations.Height;
            }
            else if (CoreLogic.ChainCount >= 3)
            {
                CoreLogic.CurrentGameLevel.GiftQueue.Add(GiftType.Bomb);
                CoreLogic.CurrentGameLevel.GiftQueue.Add(GiftType.Bomb);
                CoreLogic.CurrentGameLevel.GiftQueue.Add(GiftType.Bomb);
                ChainCongratulations.SourceRectangle.Y = 2 * ChainCongratulations.Height;
            }

            this.Components.Add(ChainCongratulations);
            ChainCongratulations.SetPosition(
                (float)(ScreenWidth / 2f), (float)(ScreenHeight / 2f));
            ChainCongratulations.ScaleTransform(0f, 1.3f, Global.BUG_SCORE_FADING_DURATION, false, x =>
                ChainCongratulations.ScaleTransform(1.3f, 1f, Global.BUG_SCORE_FADING_DURATION, false, x2 =>
                {
                    ChainCongratulations.MoveBy(
                        0, -ComboCongratulations.Height / 2, Global.BUG_SCORE_FADING_DURATION, x3 => this.Components.Remove(ChainCongratulations));
                    ChainCongratulations.Fade(255, 0, Global.BUG_SCORE_FADING_DURATION, false, null);
                }));
            ChainCongratulations.Fade(0, 255, Global.BUG_SCORE_FADING_DURATION, false, null);

            CoreLogic.ChainCount = 0;
        }
        #endregion

        #region Tutorial
        /// <summary>
        /// Creates each tutorial sprite once, centred on screen. The arrow and the enemy warning
        /// use draw order 13, higher than the panels' 11.
        /// </summary>
        void InitTutorial()
        {
            if (Tutorial_1 == null)
            {
                Tutorial_1 = new MovableGameComponent(this);
                Tutorial_1.LoadBaseTexture("Tutorial1");
                Tutorial_1.DrawOrder = 11;
                Tutorial_1.SetPosition((float)(ScreenWidth / 2f), (float)(ScreenHeight / 2f));
            }

            if (Tutorial_2 == null)
            {
                Tutorial_2 = new MovableGameComponent(this);
                Tutorial_2.LoadBaseTexture("Tutorial2");
                Tutorial_2.DrawOrder = 11;
                Tutorial_2.SetPosition((float)(ScreenWidth / 2f), (float)(ScreenHeight / 2f));
            }

            if (Tutorial_3 == null)
            {
                Tutorial_3 = new MovableGameComponent(this);
                Tutorial_3.LoadBaseTexture("Tutorial3");
                Tutorial_3.DrawOrder = 11;
                Tutorial_3.SetPosition((float)(ScreenWidth / 2f), (float)(ScreenHeight / 2f));
            }

            if (Tutorial_Lightning == null)
            {
                Tutorial_Lightning = new MovableGameComponent(this);
                Tutorial_Lightning.LoadBaseTexture("TutorialLightning");
                Tutorial_Lightning.DrawOrder = 11;
                Tutorial_Lightning.SetPosition((float)(ScreenWidth / 2f), (float)(ScreenHeight / 2f));
            }

            if (TutorialArrow == null)
            {
                TutorialArrow = new MovableGameComponent(this);
                TutorialArrow.LoadBaseTexture("TutorialArrow");
                TutorialArrow.DrawOrder = 13;
                TutorialArrow.SetPosition(Global.TUTORIAL_TAP_POSITION_1);
            }

            if (Tutorial_EnemyWarning == null)
            {
                Tutorial_EnemyWarning = new MovableGameComponent(this);
                Tutorial_EnemyWarning.LoadBaseTexture("EnemyWarning");
                Tutorial_EnemyWarning.DrawOrder = 13;
                Tutorial_EnemyWarning.SetPosition(Global.TUTORIAL_ENEMY_WARNING_POSITION);
            }
        }

        /// <summary>
        /// Runs when the introduction ends. On the first classic game it switches CoreLogic to
        /// preset bubbles and starts step 1; step 2's end switches the presets off again.
        /// </summary>
        void CheckTutorial()
        {
            if (!App.ClassicGameTutorialShown)
            {
                CoreLogic.UsePresets = true;
                ShowInitialTutorial();
            }
        }

        /// <summary>
        /// Offers the lightning hint, outside trial mode, once the battery balance reaches capacity
        /// and the hint has not been shown before.
        /// </summary>
        void CheckLightningTutorial()
        {
            if (App.IsTrialMode)
                return;

            if (CoreLogic.CurrentGameLevel.BatteryBalance >= Battery.Capacity && !App.LightningTutorialShown)
            {
                ShowLightningTutorial();
            }
        }

        /// <summary>
        /// Step 1 starts invisible and fades in after a one-second delay, together with the arrow
        /// at the first tap target, which then starts rocking.
        /// </summary>
        void ShowInitialTutorial()
        {
            this.PleaseShowEnemyWarning=false;
            CurrentTutorial = Tutorial_1;
            TutorialIsPlaying = true;
            TutorialIndex = 1;
            this.NonStopComponentsPost.Add(Tutorial_1);
            Tutorial_1.SetOpacity(0);
            Tutorial_1.DelayExecute(TimeSpan.FromSeconds(1), (x) =>
            {
                Tutorial_1.Fade(0, 255, Global.TutorialFadingDuration, false, null);
                this.NonStopComponentsPost.Add(TutorialArrow);
                TutorialArrow.SetPosition(Global.TUTORIAL_TAP_POSITION_1);
                TutorialArrow.Fade(0, 255, Global.TutorialFadingDuration, false, null);
                RotateTutorialArrow();
            });
        }

        /// <summary>
        /// Step 3: the warning sprite is added only after the panel has faded in, and it then
        /// pulses; the arrow fades in at the third target straight away.
        /// </summary>
        public void ShowEnemyWarning()
        {
            CurrentTutorial = Tutorial_3;
            TutorialIsPlaying = true;
            TutorialIndex = 3;
            this.NonStopComponentsPost.Add(Tutorial_3);
            Tutorial_3.SetOpacity(0);
            Tutorial_3.Fade(0, 255, Global.TutorialFadingDuration, false, (x1) =>
            {
                this.NonStopComponentsPost.Add(Tutorial_EnemyWarning);
                WarnEnemy();
            });
            this.NonStopComponentsPost.Add(TutorialArrow);
            TutorialArrow.SetPosition(Global.TUTORIAL_TAP_POSITION_3);
            TutorialArrow.Fade(0, 255, Global.TutorialFadingDuration, false, null);
        }

        /// <summary>
        /// Step 4 has no arrow and no tap target; only a battery press in HandlePress closes it.
        /// </summary>
        public void ShowLightningTutorial()
        {
            CurrentTutorial = Tutorial_Lightning;
            TutorialIsPlaying = true;
            TutorialIndex = 4;
            this.NonStopComponentsPost.Add(Tutorial_Lightning);
            Tutorial_Lightning.Fade(0, 255, Global.TutorialFadingDuration, false, null);
        }

        void ClearTutorial()
        {
            this.NonStopComponentsPost.Remove(CurrentTutorial);
            this.NonStopComponentsPost.Remove(TutorialArrow);
            this.NonStopComponentsPost.Remove(Tutorial_EnemyWarning);
        }

        /// <summary>
        /// A tap counts when it is within 40 units of the current step's target on both axes, an
        /// 80-by-80 box with edges excluded. Step 4 and any other index return false.
        /// </summary>
        bool TutorialTapOK(Vector2 position)
        {
            if (TutorialIndex == 1)
            {
                if (position.X > Global.TUTORIAL_TAP_POSITION_1.X - 40 &&
                position.X < Global.TUTORIAL_TAP_POSITION_1.X + 40 &&
                position.Y > Global.TUTORIAL_TAP_POSITION_1.Y - 40 &&
                position.Y < Global.TUTORIAL_TAP_POSITION_1.Y + 40)
                {
                    return true;
                }
            }
            else if (TutorialIndex == 2)
            {
                if (position.X > Global.TUTORIAL_TAP_POSITION_2.X - 40 &&
                position.X < Global.TUTORIAL_TAP_POSITION_2.X + 40 &&
                position.Y > Global.TUTORIAL_TAP_POSITION_2.Y - 40 &&
                position.Y < Global.TUTORIAL_TAP_POSITION_2.Y + 40)
                {
                    return true;
                }
            }
            else if (TutorialIndex == 3)
            {
                if (position.X > Global.TUTORIAL_TAP_POSITION_3.X - 40 &&
                position.X < Global.TUTORIAL_TAP_POSITION_3.X + 40 &&
                position.Y > Global.TUTORIAL_TAP_POSITION_3.Y - 40 &&
                position.Y < Global.TUTORIAL_TAP_POSITION_3.Y + 40)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Step 1: the arrow fades, and after TutorialTapDelayDuration panel 1 fades out while
        /// panel 2 fades in and the arrow reappears at the second target. Step 2: everything fades,
        /// the tutorial stops, presets turn off and the enemy warning is queued for the next Idle.
        /// Step 3: everything fades and the classic tutorial is marked as shown.
        /// </summary>
        void TutorialProceedOn()
        {
            if (TutorialIndex == 1)
            {
                TutorialArrow.Fade(255, 0, Global.TutorialFadingDuration, false, null);
                Tutorial_1.DelayExecute(Global.TutorialTapDelayDuration, (x) =>
                {
                    Tutorial_1.Fade(255, 0, Global.TutorialFadingDuration, false, (x1) =>
                    {
                        this.NonStopComponentsPost.Remove(Tutorial_1);
                    });
                    this.NonStopComponentsPost.Add(Tutorial_2);
                    Tutorial_2.Fade(0, 255, Global.TutorialFadingDuration, false, (x1) =>
                    {
                        TutorialArrow.SetPosition(Global.TUTORIAL_TAP_POSITION_2);
                        TutorialArrow.Fade(0, 255, Global.TutorialFadingDuration, false, null);
                    });
                });
                // The index moves to 2 at once, so a tap at the second target counts even before
                // the arrow reappears there.
                TutorialIndex = 2;
                CurrentTutorial = Tutorial_2;
            }
            else if (TutorialIndex == 2)
            {
                TutorialArrow.Fade(255, 0, Global.TutorialFadingDuration, false, (x) =>
                {
                    this.NonStopComponentsPost.Remove(TutorialArrow);
                });
                Tutorial_2.Fade(255, 0, Global.TutorialFadingDuration, false, (x) =>
                {
                    this.NonStopComponentsPost.Remove(Tutorial_2);
                });
                TutorialIsPlaying = false;
                CoreLogic.UsePresets = false;
                this.PleaseShowEnemyWarning = true;
            }
            else if (TutorialIndex == 3)
            {
                Tutorial_3.Fade(255, 0, Global.TutorialFadingDuration, false, (x) =>
                {
                    this.NonStopComponentsPost.Remove(Tutorial_3);
                });
                Tutorial_EnemyWarning.Fade(255, 0, Global.TutorialFadingDuration, false, (x) =>
                {
                    this.NonStopComponentsPost.Remove(Tutorial_EnemyWarning);
                });
                TutorialArrow.Fade(255, 0, Global.TutorialFadingDuration, false, (x) =>
                {
                    this.NonStopComponentsPost.Remove(TutorialArrow);
                });
                App.ClassicGameTutorialShown = true;
                TutorialIsPlaying = false;
            }
        }

        /// <summary>
        /// Each cycle runs two timed rotations and starts the next cycle from the second rotation's
        /// callback.
        /// </summary>
        void RotateTutorialArrow()
        {
            TutorialArrow.Rotate(150, Global.TutorialArrowRotationDuration, false, (x) =>
            {
                TutorialArrow.Rotate(30, Global.TutorialArrowRotationDuration, false, (x2) => RotateTutorialArrow());
            });
        }

        /// <summary>
        /// Each pulse fades the warning in, then out, and starts the next pulse from the fade-out
        /// callback.
        /// </summary>
        void WarnEnemy()
        {
            Tutorial_EnemyWarning.Fade(0, 255, Global.TutorialFadingDuration, false, (x) =>
            {
                Tutorial_EnemyWarning.Fade(255, 0, Global.TutorialFadingDuration, false, (x2) => WarnEnemy());
            });
        }
        #endregion

        #region Introduction
        /// <summary>
        /// Places the two power-source bars just outside the left and right screen edges,
        /// vertically centred, using the same sheet at X 0 and X 60.
        /// </summary>
        void InitIntroduction()
        {
            PowerSourceLeft = new MovableGameComponent(this);
            PowerSourceLeft.LoadSpriteSheet("PowerSource", 60, 800, 30, 400);
            PowerSourceLeft.SourceRectangle.X = 0;
            PowerSourceLeft.SetPosition(-PowerSourceLeft.Width / 2, (float)this.ScreenHeight / 2f);
            PowerSourceLeft.DrawOrder = Global.POWER_SOURCE_DRAW_ORDER;

            PowerSourceRight = new MovableGameComponent(this);
            PowerSourceRight.LoadSpriteSheet("PowerSource", 60, 800, 30, 400);
            PowerSourceRight.SourceRectangle.X = 60;
            PowerSourceRight.SetPosition((float)ScreenWidth + PowerSourceRight.Width / 2, (float)ScreenHeight / 2f);
            PowerSourceRight.DrawOrder = Global.POWER_SOURCE_DRAW_ORDER;
        }

        /// <summary>
        /// The bars join the always-updated Pre set so they animate while gameplay is held back.
        /// Each slides 60 units inward, and the right bar's completion checks the tutorial and sets
        /// IntroductionPlayed, which lets OnUpdate run the game.
        /// </summary>
        void ShowIntroduction()
        {
            this.NonStopComponentsPre.Add(PowerSourceLeft);
            this.NonStopComponentsPre.Add(PowerSourceRight);
            PowerSourceLeft.MoveBy(60, 0, Global.IntroductionDuration, null);
            PowerSourceRight.MoveBy(-60, 0, Global.IntroductionDuration, x => { CheckTutorial(); IntroductionPlayed = true; });
            PowerSourceShine();
        }

        /// <summary>
        /// Both bars fade between 128 and 255, but only the left bar's callback restarts the cycle,
        /// which keeps the two bars in step.
        /// </summary>
        void PowerSourceShine()
        {
            PowerSourceLeft.Fade(128, 255, Global.POWER_SOURCE_SHINING_DURATION, true, (x) => PowerSourceShine());
            PowerSourceRight.Fade(128, 255, Global.POWER_SOURCE_SHINING_DURATION, true, null);
        }
        #endregion

        /// <summary>
        /// Shows the escape warning, created on first use, and plays its sound at the current
        /// volume. Any copy still in Components from an earlier warning is removed before it is
        /// added again. The warning fades in, then out, and removes itself at the end.
        /// </summary>
        public void WarnEscape()
        {
            if (this.EscapeWarning == null)
            {
                this.EscapeWarning = new MovableGameComponent(this);
                this.EscapeWarning.LoadBaseTexture("EscapeWarning");
                this.EscapeWarning.DrawOrder = Global.ESCAPE_WARNING_DRAW_ORDER;
                this.EscapeWarning.SetPosition(Global.ESCAPE_WARNING_POSITION);
            }
            else
            {
                this.Components.Remove(EscapeWarning);
            }

            this.Components.Add(EscapeWarning);
            this.EscapeWarning.Fade(0, 255, Global.TutorialFadingDuration, true, (x) =>
            {
                this.EscapeWarning.Fade(255, 0, Global.TutorialFadingDuration, true, (x2) =>
                {
                    this.Components.Remove(EscapeWarning);
                });
            });

            SEI_EscapeWarning.Volume = App.SoundEffectVolume;
            SEI_EscapeWarning.Play();
        }
    }
}
