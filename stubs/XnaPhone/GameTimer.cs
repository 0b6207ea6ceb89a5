// Stand-in for the Windows Phone XNA GameTimer (the phone's frame clock for XNA drawing on
// Silverlight pages): the phone is not rebuilt here; only the members LightsUp uses. Not the original.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// A frame clock. Started timers are driven by the host, which calls <see cref="Tick"/> once per
    /// frame: FrameAction, then Update for every UpdateInterval step that is due, then Draw once.
    /// </summary>
    public class GameTimer
    {
        #region Started timers

        /// <summary>
        /// The started timers, in the order they were started.
        /// </summary>
        private static readonly List<GameTimer> StartedTimers = new List<GameTimer>();

        /// <summary>
        /// Called by the host once per frame with the time the frame took. Each timer started
        /// before this call gets FrameAction, then as many Updates as UpdateInterval steps are due
        /// (one Update with the frame's time when UpdateInterval is zero), then one Draw.
        /// Timers started or stopped by the handlers are safe: a snapshot is walked, and a timer
        /// stopped on the way gets no further events.
        /// </summary>
        public static void Tick(TimeSpan elapsed)
        {
            if (elapsed < TimeSpan.Zero)
                elapsed = TimeSpan.Zero;

            GameTimer[] snapshot = StartedTimers.ToArray();
            foreach (GameTimer timer in snapshot)
            {
                timer.RunFrame(elapsed);
            }
        }

        #endregion

        #region Fields

        private bool _IsStarted;
        private TimeSpan _TotalTime = TimeSpan.Zero;
        private TimeSpan _Pending = TimeSpan.Zero;

        #endregion

        #region Properties

        /// <summary>
        /// The time between two Update events. Zero means one Update per frame. 30 per second
        /// unless set.
        /// </summary>
        public TimeSpan UpdateInterval { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised once per frame, before Update and Draw.
        /// </summary>
        public event EventHandler<EventArgs> FrameAction;

        /// <summary>
        /// Raised for every UpdateInterval step that is due.
        /// </summary>
        public event EventHandler<GameTimerEventArgs> Update;

        /// <summary>
        /// Raised once per frame, after Update.
        /// </summary>
        public event EventHandler<GameTimerEventArgs> Draw;

        #endregion

        #region Constructor

        public GameTimer()
        {
            UpdateInterval = TimeSpan.FromTicks(333333);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts raising events from the next frame on. TotalTime counts from here. Starting a
        /// started timer does nothing.
        /// </summary>
        public void Start()
        {
            if (_IsStarted)
                return;

            _IsStarted = true;
            _TotalTime = TimeSpan.Zero;
            _Pending = TimeSpan.Zero;
            StartedTimers.Add(this);
        }

        /// <summary>
        /// Stops raising events, also for the rest of the frame being run.
        /// </summary>
        public void Stop()
        {
            if (!_IsStarted)
                return;

            _IsStarted = false;
            StartedTimers.Remove(this);
        }

        #endregion

        #region Private Methods

        private void RunFrame(TimeSpan elapsed)
        {
            if (!_IsStarted)
                return;

            EventHandler<EventArgs> frameAction = FrameAction;
            if (frameAction != null)
                frameAction(this, EventArgs.Empty);

            if (UpdateInterval <= TimeSpan.Zero)
            {
                _Pending = TimeSpan.Zero;
                if (!_IsStarted)
                    return;
                _TotalTime += elapsed;
                RaiseUpdate(elapsed);
            }
            else
            {
                _Pending += elapsed;
                while (_IsStarted && _Pending >= UpdateInterval)
                {
                    TimeSpan step = UpdateInterval;
                    _Pending -= step;
                    _TotalTime += step;
                    RaiseUpdate(step);
                    if (UpdateInterval <= TimeSpan.Zero)
                        break;
                }
            }

            if (!_IsStarted)
                return;

            EventHandler<GameTimerEventArgs> draw = Draw;
            if (draw != null)
                draw(this, new GameTimerEventArgs(elapsed, _TotalTime));
        }

        private void RaiseUpdate(TimeSpan step)
        {
            EventHandler<GameTimerEventArgs> update = Update;
            if (update != null)
                update(this, new GameTimerEventArgs(step, _TotalTime));
        }

        #endregion
    }
}
