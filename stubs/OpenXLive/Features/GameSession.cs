// Stand-in for OpenXLive's game session (the game center's client, whose server is not here): only
// the members LightsUp uses. Not the original.
namespace OpenXLive.Features
{
    /// <summary>
    /// The app's session with the game center: valid after Open until Close (and not while the app
    /// is deactivated).
    /// </summary>
    public class GameSession
    {
        private bool _IsOpen;
        private bool _IsSuspended;

        internal GameSession(string apiSecretKey)
        {
        }

        /// <summary>
        /// True when scores may be submitted and the game center shown.
        /// </summary>
        public bool IsValid
        {
            get { return _IsOpen && !_IsSuspended; }
        }

        /// <summary>
        /// Signs in. The stand-in server always accepts.
        /// </summary>
        public void Open()
        {
            _IsOpen = true;
            _IsSuspended = false;
        }

        /// <summary>
        /// Signs out.
        /// </summary>
        public void Close()
        {
            _IsOpen = false;
            _IsSuspended = false;
        }

        internal void Suspend()
        {
            if (_IsOpen)
                _IsSuspended = true;
        }

        internal void Resume()
        {
            _IsSuspended = false;
        }
    }
}
