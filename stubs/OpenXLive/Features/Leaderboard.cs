// Stand-in for OpenXLive's leaderboard (the game center's client, whose server is not here): only
// the members LightsUp uses. Not the original. Scores go to the in-memory GameCenterServer.
namespace OpenXLive.Features
{
    /// <summary>
    /// Handler of a finished server call.
    /// </summary>
    public delegate void AsyncEventHandler(object sender, OpenXLive.AsyncEventArgs e);

    /// <summary>
    /// One leaderboard of the game, named by its key.
    /// </summary>
    public class Leaderboard
    {
        private readonly GameSession _Session;
        private readonly string _Key;

        public Leaderboard(GameSession session, string key)
        {
            _Session = session;
            _Key = key;
        }

        /// <summary>
        /// Raised when the server has answered a SubmitScore: at once, inside the SubmitScore call.
        /// </summary>
        public event AsyncEventHandler SubmitScoreCompleted;

        /// <summary>
        /// Sends a score. The server keeps it and answers success, or answers failure (keeping
        /// nothing) when the session is not valid or GameCenterServer.FailSubmissions is set.
        /// </summary>
        public void SubmitScore(long score)
        {
            GameCenterServer.Submit(this, _Session, _Key, score);
        }

        internal void RaiseSubmitScoreCompleted(bool success)
        {
            AsyncEventHandler handler = SubmitScoreCompleted;
            if (handler != null)
                handler(this, new OpenXLive.AsyncEventArgs(success));
        }
    }
}
