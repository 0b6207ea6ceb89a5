/*
 * Wraps a looping sound effect instance and ramps its volume linearly between zero and MaxVolume
 * over a set time. FadeIn and FadeOut only reset the timer and set the state. The caller must call
 * Update every frame: it advances the ramp by the elapsed time and moves to Playing or Stopped
 * once the duration has passed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace GameInfrastructure
{
    public enum AudioState
    {
        FadingIn = 1,
        Playing = 2,
        FadingOut = 3,
        Stopped = 4
    }

    public class FadableSoundEffectInstance
    {
        public AudioState AudioState { get { return _AudioState; } }

        public double FadeInMilliseconds = 500;
        public double FadeOutMilliseconds = 500;
        public float MaxVolume = 1f;

        private double FadingTime = 0;
        private SoundEffectInstance Sound;

        private AudioState _AudioState = AudioState.Stopped;

        public FadableSoundEffectInstance(SoundEffectInstance sound, long fadeInMilliseconds = 500, long fadeOutMilliseconds = 500)
        {
            Sound = sound;
            // Looping is set here, so playback continues until a fade-out ends in Stop.
            Sound.IsLooped = true;
            FadeInMilliseconds = fadeInMilliseconds;
            FadeOutMilliseconds = fadeOutMilliseconds;
        }

        /// <summary>
        /// In Playing or Stopped this does nothing; only the two fading states change volume or
        /// state.
        /// </summary>
        public void Update(GameTimerEventArgs e)
        {
            if (_AudioState == AudioState.FadingIn)
            {
                if (FadingTime < FadeInMilliseconds)
                {
                    // On the first fading frame, playback starts at volume 0, so the ramp begins
                    // from silence.
                    if (Sound.State != SoundState.Playing)
                    {
                        Sound.Volume = 0;
                        Sound.Play();
                    }
                    float vol = Sound.Volume;
                    // The step is proportional to elapsed time: with MaxVolume 1 and 500 ms, a 16
                    // ms frame adds 0.032.
                    vol += (float)((MaxVolume * e.ElapsedTime.TotalMilliseconds) / FadeInMilliseconds);
                    if (vol > MaxVolume)
                        vol = MaxVolume;
                    Sound.Volume = vol;
                    FadingTime += e.ElapsedTime.TotalMilliseconds;
                }
                else
                {
                    // Runs on the first Update after the duration has passed, snapping to
                    // MaxVolume and resetting the timer.
                    Sound.Volume = MaxVolume;
                    _AudioState = AudioState.Playing;
                    FadingTime = 0;
                }
            }
            else if (_AudioState == AudioState.FadingOut)
            {
                if (FadingTime < FadeOutMilliseconds)
                {
                    float vol = Sound.Volume;
                    // The step is scaled by MaxVolume, not the starting volume, so a fade-out from
                    // a lower level reaches 0 early, while Stop still waits for the full duration.
                    vol -= (float)((MaxVolume * e.ElapsedTime.TotalMilliseconds) / FadeOutMilliseconds);
                    if (vol < 0)
                        vol = 0;
                    Sound.Volume = vol;
                    FadingTime += e.ElapsedTime.TotalMilliseconds;
                }
                else
                {
                    Sound.Stop();
                    FadingTime = 0;
                    _AudioState = AudioState.Stopped;
                }
            }
        }

        public void FadeIn()
        {
            FadingTime = 0;
            _AudioState = AudioState.FadingIn;
        }

        public void FadeOut()
        {
            FadingTime = 0;
            _AudioState = AudioState.FadingOut;
        }
    }
}
