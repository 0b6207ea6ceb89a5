// Stand-in for OpenXLive's asynchronous call results (the game center's client, whose server is
// not here): only the members LightsUp uses. Not the original.
using System;

namespace OpenXLive
{
    /// <summary>
    /// Handed to the handler of a finished server call.
    /// </summary>
    public class AsyncEventArgs : EventArgs
    {
        public AsyncResult Result { get; private set; }

        internal AsyncEventArgs(bool returnValue)
        {
            Result = new AsyncResult(returnValue);
        }
    }

    /// <summary>
    /// What the server answered.
    /// </summary>
    public class AsyncResult
    {
        /// <summary>
        /// True when the server did what was asked.
        /// </summary>
        public bool ReturnValue { get; private set; }

        internal AsyncResult(bool returnValue)
        {
            ReturnValue = returnValue;
        }
    }
}
