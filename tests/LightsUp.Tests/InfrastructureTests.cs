/*
 * Tests the board's component drawing, changes to a component collection made while the collection
 * updates, and settings kept across a restart. The drawing test stacks two cards on the same board
 * point and reads back that pixel after one frame, so the colour shows which card was drawn on
 * top. The settings test writes values, calls BoardTest's Restart to close the app and reload
 * storage, then reads them back with their types.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using GameInfrastructure;
using GartatiaTools;
using LightsUp.GameComponents;
using LightsUp.GameLogics;
using Microsoft.Xna.Framework;
using Xunit;

namespace LightsUp.Tests
{
    /// <summary>
    /// The game's infrastructure as the board uses it: GamePage's component collections and the
    /// settings kept between runs.
    /// </summary>
    public class InfrastructureTests : BoardTest
    {
        public InfrastructureTests(ScreenFixture screen) : base(screen) { }

        [Fact]
        public void TheBoardDrawsItsComponentsByDrawOrderAndOnlyTheVisibleOnes()
        {
            StartGame();
            // Both cards sit at 240,420; the one with the higher DrawOrder (21) is drawn last, so
            // its colour is the one read back.
            MovableGameComponent upper = Card("Tutorial1", 21), lower = Card("Tutorial3", 20);
            GamePage.Current.Components.Add(upper);
            GamePage.Current.Components.Add(lower);
            Assert.Equal(Colour(upper), DrawnColour());

            // An order changed after Add counts at once; a hidden component is not drawn.
            upper.DrawOrder = 19;
            // Lowering upper to 19 puts lower (20) last, so the collection must re-sort when an
            // order changes after Add.
            Assert.Equal(Colour(lower), DrawnColour());
            lower.Visible = false;
            Assert.Equal(Colour(upper), DrawnColour());

            GamePage.Current.Components.Remove(lower);
            // A second Remove of a component already gone must neither throw nor disturb the rest;
            // setting Visible afterwards must not bring back a removed card.
            GamePage.Current.Components.Remove(lower);
            lower.Visible = true;
            Assert.Equal(Colour(upper), DrawnColour());
        }

        [Fact]
        public void ComponentsMayChangeTheirCollectionFromInsideTheirUpdate()
        {
            StartGame();
            var post = GamePage.Current.NonStopComponentsPost;
            MovableGameComponent first = Card("Tutorial1", 0), second = Card("Tutorial2", 0), late = Card("Tutorial3", 0);
            var log = new List<string>();
            post.Add(first);
            post.Add(second);
            // first removes itself, removes late (not yet added, so a no-op) and then adds late at
            // the end, so late's action runs after second's.
            first.DelayExecute(TimeSpan.Zero, x => { log.Add("first"); post.Remove(first); post.Remove(late); post.Add(late); });
            second.DelayExecute(TimeSpan.Zero, x => log.Add("second"));
            late.DelayExecute(TimeSpan.Zero, x =>
            {
                log.Add("late");
                // Clearing and re-adding only second leaves first outside the collection, so the
                // "first again" action never runs and is absent from the expected log.
                post.Clear();
                post.Add(second);
                // A delayed action may schedule the component's next one.
                second.DelayExecute(TimeSpan.Zero, y => { log.Add("second again"); second.DelayExecute(TimeSpan.Zero, z => log.Add("second last")); });
                first.DelayExecute(TimeSpan.Zero, y => log.Add("first again"));
            });

            // Zero delays still need a frame each; 0.2 s gives enough frames for the chained
            // actions of second to run one after another.
            Phone.Wait(TimeSpan.FromSeconds(0.2));
            Assert.Equal(new[] { "first", "second", "late", "second again", "second last" }, log);
        }

        [Fact]
        public void SettingsKeepTheirTypesAcrossARestart()
        {
            App.MusicVolume = 0.25f;
            App.LightningTutorialShown = true;
            App.SubmitLeaderboard(1234);
            // A null value is stored under the key rather than the key being left out; the asserts
            // on 81 and 82 check both.
            IsolatedStorageHelper.SetSetting("ClassicGameData", null);
            Restart();

            Assert.Equal(0.25f, App.MusicVolume);
            Assert.True(App.LightningTutorialShown);
            Assert.Equal(1234L, App.ClassicLocalHighScore);
            // The raw setting must come back as a boxed long, since Assert.Equal on objects would
            // fail against an int.
            Assert.Equal(1234L, IsolatedStorageHelper.GetSetting("ClassicLastSubmittedHighScore"));
            Assert.True(IsolatedStorageSettings.ApplicationSettings.Contains("ClassicGameData"));
            Assert.Null(IsolatedStorageHelper.GetSetting("ClassicGameData"));
            // GetSetting gives null both for a stored null and for an unknown key; only Contains
            // tells them apart.
            Assert.Null(IsolatedStorageHelper.GetSetting("NoSuchSetting"));

            // A game is kept whole as it is left.
            StartGame();
            GameLevel game = CoreLogic.CurrentGameLevel;
            game.Score = game.Progress = 700;
            game.BatteryBalance = 2;
            game.GiftQueue.Add(GiftType.Bomb);
            Restart();
            var kept = (GameLevel)IsolatedStorageHelper.GetSetting("ClassicGameData");
            // Level 1, tolerance 3 and goal 1000 come from the new game; progress and score (700)
            // and battery (2) are the values set above.
            Assert.Equal(new long[] { 1, 3, 1000, 700, 700, 2 }, new long[] { kept.Level, kept.Tolerance, kept.Goal, kept.Progress, kept.Score, kept.BatteryBalance });
            Assert.Equal(new[] { GiftType.Bomb }, kept.GiftQueue);
            Assert.Equal(GameState.Idle, kept.CurrentGameState);
            // 40 is every cell of the 5 by 8 board.
            Assert.Equal(40, kept.SavedCells.Count);
            Assert.Equal(game.SavedBugs[0].Board_X, Assert.Single(kept.SavedBugs).Board_X);
        }

        #region Helpers

        /// <summary>A plain card of the game's art, over the middle of the board.</summary>
        private static MovableGameComponent Card(string texture, int drawOrder)
        {
            var card = new MovableGameComponent(GamePage.Current) { DrawOrder = drawOrder };
            card.LoadBaseTexture(texture);
            card.SetPosition(240, 420);
            return card;
        }

        /// <summary>The colour the card's art is filled with.</summary>
        private static Color Colour(MovableGameComponent card)
        {
            var pixel = new Color[1];
            // Reads only the top-left texel, so this relies on the card's art being one flat
            // colour.
            card.BaseTexture.GetData(0, new Rectangle(0, 0, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        /// <summary>The colour drawn in the middle of the board on the next frame.</summary>
        private Color DrawnColour()
        {
            // One frame is stepped first so the back buffer holds the components' current state.
            Phone.Step(Host.Phone.FrameTime);
            var pixel = new Color[1];
            // Same point as Card's SetPosition, so both cards cover the pixel.
            Screen.Game.GraphicsDevice.GetBackBufferData(new Rectangle(240, 420, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        #endregion
    }
}
