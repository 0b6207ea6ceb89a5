// Stand-in for the MicroStar particle library's modifiers (outside code that can't be had here):
// only the members LightsUp's Flame and Twinkle use. Not the original.
using Microsoft.Xna.Framework;

namespace MicroStar
{
    /// <summary>
    /// Acts on every living particle on every Update.
    /// </summary>
    public abstract class Modifier
    {
        /// <param name="ageFraction">The particle's age over its lifespan, 0 to 1.</param>
        /// <param name="seconds">The time of this Update.</param>
        internal abstract void Apply(Particle particle, float ageFraction, float seconds);
    }

    /// <summary>
    /// Fades particles over their life: out (opaque to transparent) by default, in when FadeIn.
    /// </summary>
    public class AlphaAgeTransform : Modifier
    {
        public bool FadeIn { get; set; }

        internal override void Apply(Particle particle, float ageFraction, float seconds)
        {
            float alpha = FadeIn ? ageFraction : 1f - ageFraction;
            particle.Alpha = MathHelper.Clamp(alpha, 0f, 1f);
        }
    }

    /// <summary>
    /// Pulls particles with a constant acceleration, in pixels per second per second.
    /// </summary>
    public class DirectionalPull : Modifier
    {
        public Vector2 Gravity { get; set; }

        internal override void Apply(Particle particle, float ageFraction, float seconds)
        {
            particle.Velocity += Gravity * seconds;
        }
    }
}
