using System;
using Microsoft.Xna.Framework;

namespace LightsUp.GameComponents
{
    /// <summary>
    /// Holds shared game constants; instances carry no state.
    /// </summary>
    public class Global
    {
        public Global()
        {

        }
        #region Defines
        #region Durations
        /// <summary>
        /// TimeSpan and Vector2 cannot be const, so these are mutable static fields, and any
        /// assignment changes them for the whole game.
        /// </summary>
        public static TimeSpan POWER_SOURCE_SHINING_DURATION = TimeSpan.FromMilliseconds(2000);
        public static TimeSpan POWER_SOURCE_SHINING_INTERVAL= TimeSpan.FromMilliseconds(2000);
        public static TimeSpan CONNECTION_HINT_DURATION = TimeSpan.FromMilliseconds(800);
        public static TimeSpan BURNING_DURATION = TimeSpan.FromSeconds(0.6);
        public static TimeSpan BOMBING_DURATION = TimeSpan.FromSeconds(1);
        public static TimeSpan DROP_DURATION = TimeSpan.FromSeconds(0.3);
        public static TimeSpan BUG_BURNING_INTERVAL = TimeSpan.FromSeconds(0.03);
        public static TimeSpan BUG_MOVING_DURATION = TimeSpan.FromSeconds(0.3);
        public static TimeSpan BUG_ANGRY_DURATION = TimeSpan.FromSeconds(0.5);
        public static TimeSpan BUG_SCORE_FADING_DURATION = TimeSpan.FromSeconds(0.5);
        public static TimeSpan BUG_SCORE_FLOATING_DURATION = TimeSpan.FromSeconds(1);
        public static TimeSpan ROTATION_DURATION = TimeSpan.FromSeconds(0.12);

        public static TimeSpan BATTERY_HINT_DURATION = TimeSpan.FromSeconds(0.3);
        public static TimeSpan GIFT_MOVEMENT_DURATION = TimeSpan.FromSeconds(0.5);
        /// <summary>
        /// One aiming-point rotation and one scale pass each take this long.
        /// </summary>
        public static TimeSpan AIMING_POINT_ROTATION_DURATION = TimeSpan.FromSeconds(1);
        /// <summary>
        /// AimingHelper.Hide treats this as the time to travel 800 px toward BATTERY_POSITION.
        /// </summary>
        public static TimeSpan LIGHTNING_HIDE_DURATION = TimeSpan.FromSeconds(1);
        public static TimeSpan PausePanelMovementDuration = TimeSpan.FromSeconds(0.2);
        public static TimeSpan ClapperBoardClappingDuration = TimeSpan.FromSeconds(0.3);
        public static TimeSpan LevelUpPanelHaltDuration = TimeSpan.FromSeconds(0.8);
        public static TimeSpan TutorialFadingDuration = TimeSpan.FromSeconds(0.5);
        public static TimeSpan TutorialArrowRotationDuration = TimeSpan.FromSeconds(1);
        public static TimeSpan TutorialTapDelayDuration = TimeSpan.FromSeconds(0.7);
        public static TimeSpan TutorialTapDuration = TimeSpan.FromSeconds(0.5);
        public static TimeSpan TutorialDragDuration = TimeSpan.FromSeconds(1);

        public static TimeSpan IntroductionDuration = TimeSpan.FromSeconds(0.5);
        public static TimeSpan BonusBlinkInterval = TimeSpan.FromSeconds(0.2);
         #endregion
        #region DrawOrders
        /// <summary>
        /// Several values repeat (1, 3, 4, 7, 8). These constants do not order components that
        /// share a value.
        /// </summary>
        public const int POWER_SOURCE_DRAW_ORDER = -2;
        /// <summary>
        /// Rotating Cell will be overlapped by "blackclouds" when its connection has reached the current cell, which is the effect we want
        /// </summary>
        public const int CELL_ROTATING_DRAW_ORDER = -1;
        /// <summary>
        /// Cell is located between Cell_ROTATING_DRAW_ORDER, hence can correctly display shining effect; Cell also has to be above background(0) to show correctly
        /// </summary>
        public const int CELL_NORMAL_DRAW_ORDER = 0;
        /// <summary>
        /// Cell Hint will be above Cell and Power Source, so hint will be displayed correctly
        /// </summary>
        public const int CELL_HINT_DRAW_ORDER = 1;
        /// <summary>
        /// Bombing Cell appears above Cell, to surprise player
        /// </summary>
        public const int BOMB_EXPLOSION_DRAW_ORDER = 1;

        /// <summary>
        /// TopBar defines the title area of game page, and in ITEM phase, it is a background of game items located above it
        /// </summary>
        public const int TOP_BAR_DRAW_ORDER = 2;

        /// <summary>
        /// Foreground
        /// </summary>
        public const int TOP_BAR_FOREGROUND_DRAW_ORDER = 3;

        /// <summary>
        /// Battery should be above TopBar, and react to player's tap
        /// </summary>
        public const int BATTERY_DRAW_ORDER = 3;

        public const int BATTERY_FOREGROUND_DRAW_ORDER = 4;
        /// <summary>
        /// Burning effect is playing near the light floor, which appear below TopBar also for better visual effect
        /// </summary>
        public const int BURNING_EFFECT_DRAW_ORDER = 4;

        /// <summary>
        /// Bug is located above TopBar title area, for better visual effect
        /// </summary>
        public const int BUG_DRAW_ORDER = 5;

        /// <summary>
        /// For bug eye to overlap with bug body's texture.
        /// </summary>
        public const int BUG_EYE_DRAW_ORDER = 6;

        /// <summary>
        /// Escaping warning will appear when bug appears, located above bug eye
        /// </summary>
        public const int ESCAPE_WARNING_DRAW_ORDER = 7;

        /// <summary>
        /// This is tied to ESCAPE_WARNING_DRAW_ORDER, so changing that value moves gifts too.
        /// </summary>
        public const int GIFT_DRAW_ORDER = ESCAPE_WARNING_DRAW_ORDER;

        public const int SPARKLE_DRAW_ORDER = 8;

        /// <summary>
        /// AimingHelper draws at this order, the same as SPARKLE_DRAW_ORDER.
        /// </summary>
        public const int LIGHTNING_DRAG_DRAW_ORDER = 8;

        /// <summary>
        /// Cell Burnt Score should be above Bug(since bug is located near it burnt cell)
        /// </summary>
        public const int CELL_BURNT_SCORE_DRAW_ORDER = 9;

        public const int BONUS_DRAW_ORDER = 10;

        public const int LEVEL_END_DRAW_ORDER = 11;

        public const int LEVEL_END_BACKGROUND_DRAW_ORDER = 12;
        public const int LEVEL_END_FOREGROUND_DRAW_ORDER = 13;
        #endregion

        #region Constants
        /// <summary>
        /// Game Board Size Defines
        /// </summary>
        public const int BOARD_ROW_COUNT = 8;
        /// <summary>
        /// 8 rows by 5 columns of 80 px cells make a 400 by 640 px board.
        /// </summary>
        public const int BOARD_COLUMN_COUNT = 5;
        /// <summary>
        /// The offsets give the centre of cell (0, 0), (80, 180), so the board's top-left is half a
        /// cell up and left at (40, 140), as AimingHelper assumes. Const fields may refer to
        /// CELL_WIDTH even though it is declared further down.
        /// </summary>
        public const float BoardOffset_X = Global.CELL_WIDTH;
        public const float BoardOffset_Y = Global.CELL_HEIGHT * 2.25f;

        /// <summary>
        /// Size Defines
        /// </summary>
        public const int CELL_WIDTH = 80;
        /// <summary>
        /// The board, tutorial points and aiming snap are all multiples of these sizes, so changing
        /// them moves all of those together.
        /// </summary>
        public const int CELL_HEIGHT = 80;
        public const int BUG_WIDTH = 80;
        public const int BUG_HEIGHT = 80;
        public const int GIFT_WIDTH = 80;
        public const int GIFT_HEIGHT = 80;
        public const int BOMB_WIDTH = 80;
        public const int BOMB_HEIGHT = 80;

        /// <summary>
        /// Price in different phase
        /// </summary>
        public const int LIGHTNING_UNIT_PRICE = 100;
        public const int COMBO_UNIT_PRICE = 200;
        public const int CHAIN_UNIT_PRICE = 500;

        /// <summary>
        /// Position Defines
        /// </summary>
        public static Vector2 BATTERY_POSITION = new Vector2(240, 50);
        /// <summary>
        /// This and BATTERY_POSITION are fixed pixels and do not follow the cell sizes.
        /// </summary>
        public static Vector2 TOLERANCE_POSITION = new Vector2(400, 50);
        /// <summary>
        /// Cell centres are (80 + 80 × column, 180 + 80 × row). This one is column 1, row 5, at
        /// (160, 580).
        /// </summary>
        public static Vector2 TUTORIAL_TAP_POSITION_1 = new Vector2(CELL_WIDTH * 2, CELL_HEIGHT * 7.25f);
        /// <summary>
        /// Centre of column 2, row 4.
        /// </summary>
        public static Vector2 TUTORIAL_TAP_POSITION_2 = new Vector2(CELL_WIDTH * 3, CELL_HEIGHT * 6.25f);
        /// <summary>
        /// Centre of column 1, row 4.
        /// </summary>
        public static Vector2 TUTORIAL_TAP_POSITION_3 = new Vector2(CELL_WIDTH * 2, CELL_HEIGHT * 6.25f);
        /// <summary>
        /// Same point as BATTERY_POSITION, (240, 50).
        /// </summary>
        public static Vector2 TUTORIAL_TAP_POSITION_LIGHTNING = new Vector2(CELL_WIDTH * 3, 50);
        /// <summary>
        /// Centre of column 3, row 4.
        /// </summary>
        public static Vector2 TUTORIAL_ENEMY_WARNING_POSITION = new Vector2(CELL_WIDTH * 4, CELL_HEIGHT * 6.25f);
        public static Vector2 ESCAPE_WARNING_POSITION = new Vector2(CELL_WIDTH * 3, CELL_HEIGHT * 9.375f);
        public static Vector2 BONUS_SCORE_POSITION = new Vector2(CELL_WIDTH * 3, CELL_HEIGHT * 3.75f);
        #endregion
        /// <summary>
        /// One instance is shared by the whole game. System.Random is not thread-safe, so draw from
        /// it on one thread.
        /// </summary>
        public static Random Random = new Random();
        #endregion

        #region Interface Defines

        /// <summary>
        /// These are keys for persisted settings, and renaming one leaves values stored under the
        /// old name unread. The options reset writes null under CLASSIC_GAME_DATA.
        /// </summary>
        public const string CLASSIC_GAME_DATA = "ClassicGameData";
        public const string CLASSIC_GAME_TUTORIAL_SHOWN = "ClassicGameTutorialShown";
        public const string LIGHTNING_TUTORIAL_SHOWN = "LightningTutorialShown";
        public const string CLASSIC_LOCAL_HIGH_SCORE = "ClassicLocalHighScore";
        public const string MUSIC_VOLUME = "MusicVolume";
        public const string SOUND_EFFECT_VOLUME = "SoundEffectVolume";
        public const string CLASSIC_LAST_SUBMITTED_HIGH_SCORE = "ClassicLastSubmittedHighScore";
        #endregion
    }
}
