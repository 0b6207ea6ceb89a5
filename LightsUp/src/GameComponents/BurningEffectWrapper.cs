/*
 * Holds an electric effect built from three loaded textures and forwards frame updates to it. Draw
 * is not overridden, so the effect is drawn only when another component calls ActualDraw.
 */
using GameInfrastructure;
using GartatiaElectricEffect;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace LightsUp.GameComponents
{
    public class BurningEffectWrapper : DrawableGameComponent
    {
        public BurningEffectWrapper(IGamePage gamePage)
        {
            this.GamePage = gamePage;
            Init();
        }

        /// <summary>
        /// The Count check loads ElectricTexture1 to ElectricTexture3 only on the first call. Every
        /// call builds a new ElectricEffect over the same list, replacing the previous one.
        /// </summary>
        public void Init()
        {
            if (ElectricTextures.Count == 0)
            {
                for (int i = 1; i < 4; i++)
                {
                    Texture2D texture = this.GamePage.ContentManager.Load<Texture2D>("ElectricTexture" + i);
                    ElectricTextures.Add(texture);
                }
            }

            ElectricEffect = new ElectricEffect(this.GamePage.SpriteBatch, ElectricTextures);
            ElectricEffect.EffectType = ElectricEffectType.CornerToCorner;
            ElectricEffect.Density = 3;
        }


        #region Overrides
        public override void Update(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            // Both Update and ActualDraw skip the effect while the public field is null.
            if (ElectricEffect != null)
                ElectricEffect.Update(elapsedTime, totalTime);
            base.Update(elapsedTime, totalTime);
        }

        public void ActualDraw(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            if (ElectricEffect != null)
                ElectricEffect.Draw(elapsedTime, totalTime);
        }
        #endregion

        public ElectricEffect ElectricEffect;
        private IGamePage GamePage { get; set; }
        private List<Texture2D> ElectricTextures = new List<Texture2D>();
    }
}
