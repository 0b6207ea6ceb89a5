// Stand-in for the MicroStar particle library (outside code that can't be had here): a small
// particle system of its own with only the members LightsUp's Flame and Twinkle use. Not the original.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MicroStar
{
    /// <summary>
    /// A set of particles: Emit puts EmitAmount particles around a position (see the Emitter),
    /// Update moves them by their speed, lets the Modifiers act on them and drops those older than
    /// ParticleLifespan, Draw draws them with the caller's SpriteBatch (between its Begin and End).
    /// At most MaxParticles live at once; emits beyond that are dropped.
    /// </summary>
    public class ParticleEffect
    {
        #region Fields

        internal static readonly Random Random = new Random();

        private readonly List<Particle> _Particles = new List<Particle>();

        #endregion

        #region Properties

        /// <summary>
        /// How long a particle lives, in milliseconds.
        /// </summary>
        public int ParticleLifespan { get; set; }

        /// <summary>
        /// How many particles may live at once.
        /// </summary>
        public int MaxParticles { get; set; }

        /// <summary>
        /// Each particle is drawn with one of these, picked at random when it is emitted.
        /// </summary>
        public List<Texture2D> Textures { get; private set; }

        /// <summary>
        /// Applied to every living particle on every Update, in order.
        /// </summary>
        public List<Modifier> Modifiers { get; private set; }

        /// <summary>
        /// Where and how fast particles start.
        /// </summary>
        public Emitter Emitter { get; set; }

        #endregion

        #region Constructor

        public ParticleEffect()
        {
            ParticleLifespan = 1000;
            MaxParticles = 100;
            Textures = new List<Texture2D>();
            Modifiers = new List<Modifier>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Readies the effect once its settings are made: room for MaxParticles, and an emitter if
        /// none was given.
        /// </summary>
        public void LoadContent()
        {
            if (Emitter == null)
                Emitter = new RectEmitter();
            if (_Particles.Capacity < MaxParticles)
                _Particles.Capacity = MaxParticles;
        }

        /// <summary>
        /// Emits the emitter's EmitAmount particles around position.
        /// </summary>
        public void Emit(TimeSpan totalTime, Vector2 position)
        {
            if (Emitter == null)
                LoadContent();

            for (int i = 0; i < Emitter.EmitAmount && _Particles.Count < MaxParticles; i++)
            {
                Particle particle = new Particle();
                particle.Position = position + Emitter.NextOffset(Random);
                // ParticleSpeed is in pixels per 1/30 s (a phone frame); each particle flies off in
                // its own direction at up to that speed.
                double angle = Random.NextDouble() * MathHelper.TwoPi;
                float speed = Emitter.Force.ParticleSpeed * 30f * (float)(0.25 + 0.75 * Random.NextDouble());
                particle.Velocity = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * speed;
                particle.Age = TimeSpan.Zero;
                particle.Alpha = 1f;
                particle.Rotation = (float)(Random.NextDouble() * MathHelper.TwoPi);
                if (Textures.Count > 0)
                    particle.Texture = Textures[Random.Next(Textures.Count)];
                _Particles.Add(particle);
            }
        }

        /// <summary>
        /// Ages and moves the particles by elapsedTime; those past ParticleLifespan are removed.
        /// </summary>
        public void Update(TimeSpan totalTime, TimeSpan elapsedTime)
        {
            float seconds = (float)elapsedTime.TotalSeconds;
            TimeSpan lifespan = TimeSpan.FromMilliseconds(ParticleLifespan);

            for (int i = _Particles.Count - 1; i >= 0; i--)
            {
                Particle particle = _Particles[i];
                particle.Age += elapsedTime;
                if (particle.Age >= lifespan)
                {
                    _Particles.RemoveAt(i);
                    continue;
                }

                float ageFraction = lifespan > TimeSpan.Zero
                    ? (float)(particle.Age.TotalMilliseconds / lifespan.TotalMilliseconds)
                    : 1f;
                foreach (Modifier modifier in Modifiers)
                {
                    modifier.Apply(particle, ageFraction, seconds);
                }
                particle.Position += particle.Velocity * seconds;
            }
        }

        /// <summary>
        /// Draws the living particles, centred on their positions, faded by their Alpha. The caller
        /// has begun the batch and ends it.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            foreach (Particle particle in _Particles)
            {
                if (particle.Texture == null || particle.Alpha <= 0f)
                    continue;
                Vector2 origin = new Vector2(particle.Texture.Width / 2f, particle.Texture.Height / 2f);
                spriteBatch.Draw(particle.Texture, particle.Position, null, Color.White * particle.Alpha,
                    particle.Rotation, origin, 1f, SpriteEffects.None, 0f);
            }
        }

        #endregion
    }

    /// <summary>
    /// One living particle.
    /// </summary>
    internal class Particle
    {
        public Vector2 Position;
        public Vector2 Velocity;
        public TimeSpan Age;
        public float Alpha;
        public float Rotation;
        public Texture2D Texture;
    }
}
