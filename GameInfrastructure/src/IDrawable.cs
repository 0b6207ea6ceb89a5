/*
 * Contract for objects drawn each frame, exposing visibility and draw order with events when
 * either changes.
 */
using System;

namespace GameInfrastructure
{
    public interface IDrawable
    {
        bool Visible { get; }
        int DrawOrder { get; }

        event EventHandler<EventArgs> VisibleChanged;
        event EventHandler<EventArgs> DrawOrderChanged;

        void Draw(TimeSpan elapsedTime, TimeSpan totalTime);
    }
}
