using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace GartatiaElectricEffect
{
    /// <summary>
    /// Lightning bolts (flows) drawn with the given textures. Update re-shapes every bolt a few
    /// times a second; Draw begins and ends its own additive batch, so it is called outside any
    /// other batch, after the sprites it should light up.
    /// </summary>
    public class ElectricEffect
    {
        #region Fields
        /// <summary>
        /// How long one shape of the bolts stays before nodes and corners are re-picked.
        /// </summary>
        static readonly TimeSpan FLICKER_INTERVAL = TimeSpan.FromMilliseconds(50);

        private SpriteBatch SpriteBatch;
        /// <summary>
        /// The caller's list itself, so textures it adds later are used too.
        /// </summary>
        private List<Texture2D> Textures;
        private Random Random = new Random();
        private TimeSpan FlickerTime = TimeSpan.Zero;
        #endregion

        #region Constructors
        public ElectricEffect(SpriteBatch spriteBatch, List<Texture2D> textures)
        {
            SpriteBatch = spriteBatch;
            Textures = textures ?? new List<Texture2D>();
            ElectricFlows = new List<ElectricFlow>();
            EffectType = ElectricEffectType.CornerToCorner;
            Density = 1;
        }
        #endregion

        #region Properties
        public ElectricEffectType EffectType { get; set; }

        /// <summary>
        /// The Density each new flow starts with; flows already added keep theirs.
        /// </summary>
        public int Density { get; set; }

        /// <summary>
        /// The flows in the order they were added.
        /// </summary>
        public List<ElectricFlow> ElectricFlows { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Adds an empty flow, or one through the given nodes in their order (null: none).
        /// </summary>
        public ElectricFlow AddFlow(IEnumerable<ElectricNode> electricNodes = null)
        {
            ElectricFlow flow = new ElectricFlow(Random, Density);
            if (electricNodes != null)
                flow.ElectricNodes.AddRange(electricNodes);
            ElectricFlows.Add(flow);
            return flow;
        }

        public void ClearFlows()
        {
            ElectricFlows.Clear();
        }

        public void Update(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            FlickerTime += elapsedTime;
            if (FlickerTime >= FLICKER_INTERVAL)
            {
                FlickerTime = TimeSpan.Zero;
                foreach (ElectricFlow flow in ElectricFlows)
                {
                    flow.Flicker();
                }
            }
        }

        /// <summary>
        /// Nothing is begun when there is nothing to draw: no textures or no flow of two nodes.
        /// </summary>
        public void Draw(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            if (SpriteBatch == null || Textures.Count == 0 || !ElectricFlows.Exists(flow => flow.CanDraw))
                return;

            // Additive, so crossing bolts and their glow brighten what lies beneath.
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            foreach (ElectricFlow flow in ElectricFlows)
            {
                switch (EffectType)
                {
                    case ElectricEffectType.CornerToCorner:
                        flow.DrawCornerToCorner(SpriteBatch, Textures);
                        break;
                }
            }
            SpriteBatch.End();
        }
        #endregion
    }
}
