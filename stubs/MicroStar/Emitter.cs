// Stand-in for the MicroStar particle library's emitters (outside code that can't be had here):
// only the members LightsUp's Flame and Twinkle use. Not the original.
using System;
using Microsoft.Xna.Framework;

namespace MicroStar
{
    /// <summary>
    /// Where particles start, how many per Emit, and how fast.
    /// </summary>
    public abstract class Emitter
    {
        /// <summary>
        /// Particles made by one Emit.
        /// </summary>
        public int EmitAmount { get; set; }

        /// <summary>
        /// The start speed of the particles.
        /// </summary>
        public EmitterForce Force { get; private set; }

        protected Emitter()
        {
            EmitAmount = 1;
            Force = new EmitterForce();
        }

        /// <summary>
        /// Where a new particle starts, relative to the emit position.
        /// </summary>
        internal abstract Vector2 NextOffset(Random random);
    }

    /// <summary>
    /// The start speed of an emitter's particles.
    /// </summary>
    public class EmitterForce
    {
        /// <summary>
        /// Top start speed, in pixels per 1/30 s (a phone frame).
        /// </summary>
        public float ParticleSpeed { get; set; }

        public EmitterForce()
        {
            ParticleSpeed = 1f;
        }
    }

    /// <summary>
    /// Starts particles anywhere in a Width x Height rectangle centred on the emit position.
    /// </summary>
    public class RectEmitter : Emitter
    {
        public float Width { get; set; }
        public float Height { get; set; }

        internal override Vector2 NextOffset(Random random)
        {
            return new Vector2((float)((random.NextDouble() - 0.5) * Width),
                               (float)((random.NextDouble() - 0.5) * Height));
        }
    }
}
