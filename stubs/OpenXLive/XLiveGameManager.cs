// Stand-in for OpenXLive's game manager (the game center's client, whose server is not here): only
// the members LightsUp uses. Not the original.
using OpenXLive.Features;

namespace OpenXLive
{
    /// <summary>
    /// Holds the app's game-center session and follows the app's lifecycle: a session open when
    /// the app is deactivated is not valid until the app is activated again.
    /// </summary>
    public static class XLiveGameManager
    {
        /// <summary>
        /// The session made by the last CreateSession, or null.
        /// </summary>
        public static GameSession CurrentSession { get; private set; }

        /// <summary>
        /// Makes the app's session (not open yet) and makes it CurrentSession.
        /// </summary>
        public static GameSession CreateSession(string apiSecretKey)
        {
            CurrentSession = new GameSession(apiSecretKey);
            return CurrentSession;
        }

        /// <summary>
        /// The app is in front again: a session suspended by Deactivated is valid again.
        /// </summary>
        public static void Activated()
        {
            if (CurrentSession != null)
                CurrentSession.Resume();
        }

        /// <summary>
        /// The app goes to the background: an open session is suspended.
        /// </summary>
        public static void Deactivated()
        {
            if (CurrentSession != null)
                CurrentSession.Suspend();
        }
    }
}
