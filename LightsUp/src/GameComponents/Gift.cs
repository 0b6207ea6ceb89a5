/*
 * Models a gift sitting on a board cell, which is either collected into the battery or swallowed.
 * The constructor loads the shared sprite sheet and sounds once, sets the type (which picks the
 * sprite column and the charge amount) and links the gift to its bubble both ways. Collect flies a
 * non-bomb gift to the battery with a twinkle following it on each Update, then charges the
 * battery; a bomb is only marked by TriggerAsBomb instead. Collect and Abort remove the gift from
 * CoreLogic.Gifts at once, and remove it from the page when their animation ends.
 */
using System;
using System.Collections.Generic;
using GameInfrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using LightsUp.GameLogics;

namespace LightsUp.GameComponents
{
    public class Gift : MovableGameComponent
    {
        #region Members
        /// <summary>
        /// Charge added to the battery when a collected gift lands; the GiftType setter keeps it in
        /// step with the type.
        /// </summary>
        private int ElectricQuantity = 1;

        /// <summary>
        /// The static assets are shared by every gift: the first constructor call loads them, and
        /// later gifts reuse them.
        /// </summary>
        private static Texture2D SpriteSheet_Gift { get; set; }

        private static SoundEffect SE_Collection;
        private static SoundEffectInstance SEI_Collection;
        private static SoundEffect SE_Bomb;
        private static SoundEffect SE_Swallow;
        private Twinkle _Twinkle;

        private App App { get { return (App.Current as App); }}

        private GiftType _GiftType = GiftType.One;
        public GiftType GiftType
        {
            get
            {
                return _GiftType;
            }
            set
            {
                _GiftType = value;
                // Each type selects an 80 px wide frame in the sprite sheet; e.g. Three uses X =
                // 160 and charges 3. A triggered bomb later switches to X = 320.
                switch (_GiftType)
                {
                    case GiftType.One:
                        SourceRectangle.X = 0;
                        ElectricQuantity = 1;
                        break;

                    case GiftType.Two:
                        SourceRectangle.X = 80;
                        ElectricQuantity = 2;
                        break;

                    case GiftType.Three:
                        SourceRectangle.X = 160;
                        ElectricQuantity = 3;
                        break;

                    case GiftType.Bomb:
                        SourceRectangle.X = 240;
                        ElectricQuantity = 0;   // No electric side-effect when collecting a bomb
                        break;
                }
            }
        }

        private Bubble _AttachedToCell;
        public Bubble AttachedToCell
        {
            get
            {
                return _AttachedToCell;
            }
            set
            {
                // Keeps the link two-way: the old bubble's AttachedGift is cleared before the new
                // bubble points here, and the board coordinates follow the new bubble. Setting
                // null leaves Board_X and Board_Y as they were.
                if (_AttachedToCell != value)
                {
                    if (_AttachedToCell != null)
                    {
                        _AttachedToCell.AttachedGift = null;
                    }

                    _AttachedToCell = value;
                    if (_AttachedToCell != null)
                    {
                        _AttachedToCell.AttachedGift = this;

                        Board_X = _AttachedToCell.Board_X;
                        Board_Y = _AttachedToCell.Board_Y;
                    }
                }
            }
        }

        public int Board_X;
        public int Board_Y;

        public bool BombTriggered;

        private Vector2 _WhereItShouldBe = new Vector2(0, 0);
        public Vector2 WhereItShouldBe
        {
            // Screen position computed from the board coordinates; e.g. Board_X = 2 gives 2 *
            // CELL_WIDTH + BoardOffset_X. Vector2 is a struct, so callers get a copy of the reused
            // field.
            get
            {
                _WhereItShouldBe.X = Global.CELL_WIDTH * Board_X + Global.BoardOffset_X;
                _WhereItShouldBe.Y = Global.CELL_HEIGHT * Board_Y + Global.BoardOffset_Y;

                return _WhereItShouldBe;
            }
        }

        #endregion

        #region Ctors

        public Gift(IGamePage gamePage, GiftType giftType, Bubble cellToAttach)
            : base(gamePage)
        {
            if (Gift.SpriteSheet_Gift == null)
            {
                Gift.SpriteSheet_Gift = GamePage.ContentManager.Load<Texture2D>("Gifts");
            }

            if (SE_Bomb == null)
            {
                SE_Bomb = GamePage.ContentManager.Load<SoundEffect>("Audio/Bomb");
            }

            // Only one collection sound instance exists, and every gift plays that same instance.
            if (SEI_Collection == null)
            {
                SE_Collection = GamePage.ContentManager.Load<SoundEffect>("Audio/GiftCollection");
                SEI_Collection = SE_Collection.CreateInstance();
            }

            if (SE_Swallow == null)
            {
                SE_Swallow = GamePage.ContentManager.Load<SoundEffect>("Audio/Swallow");
            }

            LoadSpriteSheet(SpriteSheet_Gift, 80, 80, 40, 40);

            GiftType = giftType;
            AttachedToCell = cellToAttach;

            DrawOrder = Global.GIFT_DRAW_ORDER;
        }

        #endregion

        #region Update and Draw

        public override void Update(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            // Keeps the twinkle on the gift while it flies; _Twinkle is only set between Collect
            // and its landing callback.
            if (_Twinkle != null) _Twinkle.SetPosition(Position);

            base.Update(elapsedTime, totalTime);
        }

        #endregion

        #region Collection behaviours

        /// <summary>
        /// Flies the gift to the battery and charges it
        /// </summary>
        public void Collect()
        {
            if (GiftType == GiftType.Bomb)
            {
                TriggerAsBomb();
                return;
            }

            // Estimate flying distance
            double dX = 2 - AttachedToCell.Board_X;
            int dY = AttachedToCell.Board_Y + 1;

            double distance = Math.Sqrt(dX * dX + dY * dY);

            TimeSpan flyingTime = TimeSpan.FromMilliseconds((Global.GIFT_MOVEMENT_DURATION.TotalMilliseconds * (distance / 3d)));

            _Twinkle = PickUpATwinkle();
            // Leaves CoreLogic.Gifts right away, while the component itself stays on the page
            // until the landing callback runs.
            CoreLogic.Gifts.Remove(this);

            MoveTo(
                CoreLogic.TopBar.Battery.Position,
                flyingTime,
                new Action<Object>(sender =>
                {
                    // On landing the gift detaches from its bubble, drops the twinkle, leaves the
                    // page and then charges the battery by ElectricQuantity; a bomb's zero never
                    // reaches this point, because bombs return earlier.
                    AttachedToCell = null;
                    ReturnATwinkle(_Twinkle);
                    _Twinkle = null;

					GamePage.Components.Remove(this);

                    CoreLogic.TopBar.Battery.Charge(ElectricQuantity);
                })
            );

            PlayGiftCollectionSoundEffect();
        }

        public void Abort()
        {
            CoreLogic.Gifts.Remove(this);

            // Grows to twice its size while fading out over the same duration; the scale callback
            // detaches the gift and removes it from the page.
            ScaleTransform(1, 2,
                Global.GIFT_MOVEMENT_DURATION,
                true,
                new Action<Object>(sender =>
                {
                    AttachedToCell = null;
					GamePage.Components.Remove(this);
                })
            );

            Fade(255, 0, Global.GIFT_MOVEMENT_DURATION, false, null);

            PlaySwallowSoundEffect();
        }

        private void PlaySwallowSoundEffect()
        {
            // Creates a new instance on each call, so several swallow sounds can play at once.
            SoundEffectInstance sei = SE_Swallow.CreateInstance();
            sei.Volume = App.SoundEffectVolume;
            sei.Play();
        }

        /// <summary>
        /// Put a twinkle in the game page and play it
        /// </summary>
        /// <returns></returns>
        private Twinkle PickUpATwinkle()
        {
            Twinkle twinkle = new Twinkle(GamePage, GiftType);
            twinkle.Visible = true;

            // Added to the page at the gift's current position; ReturnATwinkle undoes both the
            // adding and the visibility.
            GamePage.Components.Add(twinkle);
            twinkle.SetPosition(Position.X, Position.Y);

            return twinkle;
        }

        private void ReturnATwinkle(Twinkle twinkle)
        {
            GamePage.Components.Remove(twinkle);
            twinkle.Visible = false;
        }

        private void PlayGiftCollectionSoundEffect()
        {
            SEI_Collection.Volume = App.SoundEffectVolume;
            SEI_Collection.Play();
        }

        public void TriggerAsBomb()
        {
            // Switches to the triggered-bomb frame and starts a scale from 1 to 0.5. Unlike
            // Collect and Abort, this leaves the gift in CoreLogic.Gifts and on the page.
            SourceRectangle.X = 320;
            ScaleTransform(1, 0.5f, Global.GIFT_MOVEMENT_DURATION, false, new Action<Object>(sender => { }));
            BombTriggered = true;
        }

        public void PlayBombSoundEffect()
        {
            // Like the swallow sound, it creates a fresh instance on each call, so bomb sounds can
            // overlap.
            SoundEffectInstance sei = SE_Bomb.CreateInstance();
            sei.Volume = App.SoundEffectVolume;
            sei.Play();
        }

        #endregion
    }
}
