/*
 * Contract for objects updated with elapsed and total time, exposing enabled state, update order
 * and change events.
 */
using System;

namespace GameInfrastructure
{
    public interface IUpdateable
    {
        bool Enabled { get; }
        int UpdateOrder { get; }

        event EventHandler<EventArgs> EnabledChanged;
        event EventHandler<EventArgs> UpdateOrderChanged;

        void Update(TimeSpan elapsedTime, TimeSpan totalTime);
    }
}
