using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GartatiaElectricEffect
{
    /// <summary>
    /// One bolt through its nodes in the order they were added. Between two neighbouring nodes
    /// the bolt is broken into Density straight pieces whose inner corners are pushed sideways at
    /// random. Flows are made by ElectricEffect.AddFlow.
    /// </summary>
    public class ElectricFlow
    {
        #region Fields
        /// <summary>
        /// How far an inner corner may leave the straight line, as a share of one piece's length.
        /// </summary>
        const float JAG_RATIO = 0.5f;

        private Random Random;

        /// <summary>
        /// Seeds the corners and textures of the current shape, so every Draw until the next
        /// re-pick draws the same bolt whatever the node count or Density is by then.
        /// </summary>
        private int PatternSeed;
        #endregion

        #region Constructors
        internal ElectricFlow(Random random, int density)
        {
            Random = random;
            Density = density;
            ElectricNodes = new List<ElectricNode>();
            PatternSeed = random.Next();
        }
        #endregion

        #region Properties
        /// <summary>
        /// The nodes in bolt order. A flow with fewer than two nodes draws nothing.
        /// </summary>
        public List<ElectricNode> ElectricNodes { get; private set; }

        /// <summary>
        /// Straight pieces between two neighbouring nodes; less than 1 counts as 1.
        /// </summary>
        public int Density { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Appends a node at position that wanders within radius of it (0 pins it).
        /// </summary>
        public ElectricNode AddNode(Vector2 position, float radius)
        {
            ElectricNode node = new ElectricNode(position, radius, Random);
            ElectricNodes.Add(node);
            return node;
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// A new shape: every node wanders afresh, and the corners and textures are re-picked.
        /// </summary>
        internal void Flicker()
        {
            foreach (ElectricNode node in ElectricNodes)
            {
                node.PickWander(Random);
            }
            PatternSeed = Random.Next();
        }

        internal bool CanDraw
        {
            get
            {
                return ElectricNodes.Count >= 2;
            }
        }

        /// <summary>
        /// Draws the bolt inside the caller's batch, one texture per straight piece, each stretched
        /// from its corner to the next.
        /// </summary>
        internal void DrawCornerToCorner(SpriteBatch spriteBatch, List<Texture2D> textures)
        {
            if (!CanDraw || textures.Count == 0)
                return;

            Random pattern = new Random(PatternSeed);
            int density = Density < 1 ? 1 : Density;
            for (int i = 1; i < ElectricNodes.Count; i++)
            {
                Vector2 from = ElectricNodes[i - 1].ActualPoint;
                Vector2 to = ElectricNodes[i].ActualPoint;
                Vector2 span = to - from;
                float length = span.Length();
                // The sideways unit vector; two nodes on the same point give a bolt of no length.
                Vector2 normal = length > 0 ? new Vector2(-span.Y, span.X) / length : Vector2.Zero;
                float amplitude = length / density * JAG_RATIO;

                Vector2 corner = from;
                for (int k = 1; k <= density; k++)
                {
                    Vector2 nextCorner = to;
                    if (k < density)
                    {
                        float offset = (float)(pattern.NextDouble() * 2 - 1) * amplitude;
                        nextCorner = from + span * ((float)k / density) + normal * offset;
                    }
                    Texture2D texture = textures[pattern.Next(textures.Count)];
                    DrawPiece(spriteBatch, texture, corner, nextCorner);
                    corner = nextCorner;
                }
            }
        }
        #endregion

        #region Private Methods
        private static void DrawPiece(SpriteBatch spriteBatch, Texture2D texture, Vector2 from, Vector2 to)
        {
            Vector2 span = to - from;
            float length = span.Length();
            if (texture == null || length <= 0)
                return;

            // Origin at the middle of the left edge, so the texture runs from 'from' along the
            // piece and its height is spread evenly on both sides.
            float rotation = (float)Math.Atan2(span.Y, span.X);
            Vector2 origin = new Vector2(0, texture.Height / 2f);
            Vector2 scale = new Vector2(length / texture.Width, 1f);
            spriteBatch.Draw(texture, from, null, Color.White, rotation, origin, scale, SpriteEffects.None, 0f);
        }
        #endregion
    }
}
