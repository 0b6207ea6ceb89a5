/*
 * Draws the battery frame and a stack of up to three clouds plus a twinkling lightning sprite
 * whose visibility follows CoreLogic.CurrentGameLevel.BatteryBalance. Charge and Discharge change
 * that shared balance and then call SetCloud. SetCloud adds or removes the child sprites, using
 * the *_added flags so each sprite is added to GamePage.Components at most once. Added sprites get
 * a looping shake or fade driven by completion callbacks, and removed ones shrink before leaving
 * the component list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameInfrastructure;
using LightsUp.GameLogics;
using System.Windows;

namespace LightsUp.GameComponents
{
    /// <summary>
    /// The battery registers itself with the page, but the clouds and lightning are separate page
    /// components that SetCloud adds and removes on their own.
    /// </summary>
    public class Battery : MovableGameComponent
    {
        private readonly Vector2 CloudPosition1 = new Vector2(248, 45);
        private readonly Vector2 CloudPosition2 = new Vector2(213, 57);
        private readonly Vector2 CloudPosition3 = new Vector2(275, 66);
        private readonly TimeSpan ShakeInterval = TimeSpan.FromSeconds(0.3);
        private readonly TimeSpan TwinkleInterval = TimeSpan.FromSeconds(1);

        private App App { get { return Application.Current as App; } }

        /// <summary>
        /// Public, static and writable, so every battery shares it. SetCloud only reacts to
        /// balances 0 to 3, so a larger capacity would add no visuals above 3.
        /// </summary>
        public static int Capacity = 3;
        /// <summary>
        /// Uses &gt;= so a balance above capacity still reads as full.
        /// </summary>
        public bool IsFull { get { return CoreLogic.CurrentGameLevel.BatteryBalance >= Battery.Capacity; } }

        private MovableGameComponent Cloud1;
        private MovableGameComponent Cloud2;
        private MovableGameComponent Cloud3;
        private MovableGameComponent Lightning;

        bool Cloud1_added = false;
        bool Cloud2_added = false;
        bool Cloud3_added = false;
        bool Lightning_added = false;

        public Battery(IGamePage gamePage)
            : base(gamePage)
        {
            this.LoadBaseTexture("CloudFrame");
            this.DrawOrder = Global.BATTERY_DRAW_ORDER;
            this.SetPosition(Global.BATTERY_POSITION);
            this.GamePage.Components.Add(this);

            this.InitClouds();
            // Brings the visuals in line with a balance the level may already hold when the
            // battery is built, such as 2 shows clouds 1 and 2.
            this.SetCloud();
        }

        private void InitClouds()
        {
            this.Cloud1 = new MovableGameComponent(this.GamePage);
            this.Cloud1.LoadBaseTexture("Cloud");
            // Draw orders 4 to 7 stack the clouds in order, with the lightning drawn on top.
            this.Cloud1.DrawOrder = 4;
            this.Cloud1.SetPosition(this.CloudPosition1);

            this.Cloud2 = new MovableGameComponent(this.GamePage);
            this.Cloud2.LoadBaseTexture("Cloud");
            this.Cloud2.DrawOrder = 5;
            this.Cloud2.SetPosition(this.CloudPosition2);

            this.Cloud3 = new MovableGameComponent(this.GamePage);
            this.Cloud3.LoadBaseTexture("Cloud");
            this.Cloud3.DrawOrder = 6;
            this.Cloud3.SetPosition(this.CloudPosition3);

            this.Lightning = new MovableGameComponent(this.GamePage);
            this.Lightning.LoadSpriteSheet("Lightning", 80, 80, 40, 40);
            this.Lightning.SourceRectangle.X = 80;
            this.Lightning.DrawOrder = 7;
            // The lightning is placed on the battery's own position rather than at a cloud offset.
            this.Lightning.SetPosition(this.Position);
        }

        /// <summary>
        /// Handles one unit per loop pass, so a zero or negative quantity does nothing. Starting at
        /// balance 1 with Charge(3): pass one raises it to 2; pass two raises it to 3, shows cloud
        /// 3 and the lightning, and runs the hint; pass three finds it full, adds
        /// LIGHTNING_UNIT_PRICE to the score and runs the hint again.
        /// </summary>
        public void Charge(int electricQuantity)
        {
            while (electricQuantity > 0)
            {
                if (CoreLogic.CurrentGameLevel.BatteryBalance < Battery.Capacity)//If battery is not full
                {
                    CoreLogic.CurrentGameLevel.BatteryBalance++;
                    SetCloud();
                }
                else//If battery is full
                {
                    CoreLogic.TopBar.AddScore(Global.LIGHTNING_UNIT_PRICE);
                }

                // Checked after the increment, so the unit that fills the battery also triggers
                // the hint.
                if (CoreLogic.CurrentGameLevel.BatteryBalance >= Battery.Capacity)//If battery is full
                {
                    this.ShowHint();
                }

                electricQuantity--;
            }
        }

        /// <summary>
        /// Resets the balance to 0, so SetCloud takes its removal branch and shrinks every shown
        /// sprite.
        /// </summary>
        public void Discharge()
        {
            CoreLogic.CurrentGameLevel.BatteryBalance = 0;
            SetCloud();
        }

        /// <summary>
        /// Applies the same scale pulse to the frame and to each cloud currently added. The
        /// lightning is left unscaled.
        /// </summary>
        public void ShowHint()
        {
            //Scale hint
            this.ScaleTransform(1, 1.3f, Global.BATTERY_HINT_DURATION, true);
            if (this.Cloud1_added)
            {
                this.Cloud1.ScaleTransform(1, 1.3f, Global.BATTERY_HINT_DURATION, true);
            }
            if (this.Cloud2_added)
            {
                this.Cloud2.ScaleTransform(1, 1.3f, Global.BATTERY_HINT_DURATION, true);
            }
            if (this.Cloud3_added)
            {
                this.Cloud3.ScaleTransform(1, 1.3f, Global.BATTERY_HINT_DURATION, true);
            }
        }

        /// <summary>
        /// Balances 1 to 3 only add missing sprites and never remove any, so removal happens only
        /// when the balance reaches 0. The flags stop a sprite from being added twice when the same
        /// balance is seen again.
        /// </summary>
        private void SetCloud()
        {
            //Remove cloud/lightning
            if (CoreLogic.CurrentGameLevel.BatteryBalance == 0)
            {
                if (this.Cloud1_added)
                {
                    this.ShrinkAndRemove(this.Cloud1);
                    this.Cloud1_added = false;
                }
                if (this.Cloud2_added)
                {
                    this.ShrinkAndRemove(this.Cloud2);
                    this.Cloud2_added = false;
                }
                if (this.Cloud3_added)
                {
                    this.ShrinkAndRemove(this.Cloud3);
                    this.Cloud3_added = false;
                }
                if (this.Lightning_added)
                {
                    this.ShrinkAndRemove(this.Lightning);
                    this.Lightning_added = false;
                }
            }
            else if (CoreLogic.CurrentGameLevel.BatteryBalance == 1)
            {
                if (!this.Cloud1_added)
                {
                    this.ExpandToShow(this.Cloud1);
                    this.Cloud1_added = true;
                }
            }
            else if (CoreLogic.CurrentGameLevel.BatteryBalance == 2)
            {
                if (!this.Cloud1_added)
                {
                    this.ExpandToShow(this.Cloud1);
                    this.Cloud1_added = true;
                }
                if (!this.Cloud2_added)
                {
                    this.ExpandToShow(this.Cloud2);
                    this.Cloud2_added = true;
                }
            }
            else if (CoreLogic.CurrentGameLevel.BatteryBalance == 3)
            {
                if (!this.Cloud1_added)
                {
                    this.ExpandToShow(this.Cloud1);
                    this.Cloud1_added = true;
                }
                if (!this.Cloud2_added)
                {
                    this.ExpandToShow(this.Cloud2);
                    this.Cloud2_added = true;
                }
                if (!this.Cloud3_added)
                {
                    this.ExpandToShow(this.Cloud3);
                    this.Cloud3_added = true;
                }
                if (!this.Lightning_added)
                {
                    this.ShowAndTwinkle(this.Lightning);
                    this.Lightning_added = true;
                }
            }
        }

        /// <summary>
        /// Chains two rotations through completion callbacks, and the second one calls Shake again,
        /// so the wobble repeats for as long as those callbacks keep firing.
        /// </summary>
        private void Shake(MovableGameComponent component)
        {
            component.Rotate(8, ShakeInterval, true, (sender) => { component.Rotate(8, ShakeInterval, false, (sender2) => { this.Shake(component); }); });
        }

        private void ExpandToShow(MovableGameComponent component)
        {
            this.GamePage.Components.Add(component);
            // Grows the sprite from scale 0 to 1 over the same 0.3 s used by the shake.
            component.ScaleTransform(0, 1, ShakeInterval, false);
            this.Shake(component);
        }

        private void ShrinkAndRemove(MovableGameComponent component)
        {
            // The sprite stays in the component list while it shrinks to 0.1. It is removed only
            // in the completion callback, so it stays visible for the whole shrink.
            component.ScaleTransform(1, 0.1f, ShakeInterval,false, (sender)=>
            {
                this.GamePage.Components.Remove(component);
            });
        }

        private void ShowAndTwinkle(MovableGameComponent component)
        {
            this.GamePage.Components.Add(component);
            // Sets the scale straight to 1, because an earlier ShrinkAndRemove may have left the
            // lightning at 0.1.
            component.Scale = 1;
            this.Twinkle(component);
        }

        private void Twinkle(MovableGameComponent component)
        {
            // Fades alpha from the full white value down to 64 over one second, then restarts from
            // the callback, which gives a continuous flicker.
            component.Fade(Color.White.A, 64, TwinkleInterval, true, (sender) =>
            {
                this.Twinkle(component);
            });
        }
    }
}
