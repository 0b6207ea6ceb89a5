// Stand-in for the Windows Phone XNA GameTimerEventArgs: the phone is not rebuilt here; only the
// members LightsUp uses. Not the original.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The times handed to GameTimer's Update and Draw handlers.
    /// </summary>
    public class GameTimerEventArgs : EventArgs
    {
        /// <summary>
        /// The time this event covers: one UpdateInterval for Update, the frame's time for Draw.
        /// </summary>
        public TimeSpan ElapsedTime { get; private set; }

        /// <summary>
        /// The game time of the timer since it was started.
        /// </summary>
        public TimeSpan TotalTime { get; private set; }

        public GameTimerEventArgs(TimeSpan elapsedTime, TimeSpan totalTime)
        {
            ElapsedTime = elapsedTime;
            TotalTime = totalTime;
        }
    }
}
