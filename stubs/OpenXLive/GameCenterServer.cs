// Stand-in for the OpenXLive game-center server, which is not here: scores are kept in memory for
// as long as the program runs. Not the original. The setting below exists for tests only (the game
// never touches it): it makes the server refuse scores, so the game's resubmission path can be
// exercised.
using System.Collections.Generic;
using System.Linq;
using OpenXLive.Features;

namespace OpenXLive
{
    public static class GameCenterServer
    {
        private static readonly Dictionary<string, List<long>> _Scores = new Dictionary<string, List<long>>();

        /// <summary>
        /// Test hook: the server refuses scores (keeps nothing, answers failure).
        /// </summary>
        public static bool FailSubmissions { get; set; }

        /// <summary>
        /// The scores kept on a leaderboard, in the order they arrived.
        /// </summary>
        public static IList<long> Scores(string leaderboardKey)
        {
            List<long> scores;
            if (leaderboardKey != null && _Scores.TryGetValue(leaderboardKey, out scores))
                return scores.AsReadOnly();
            return new List<long>().AsReadOnly();
        }

        /// <summary>
        /// Test hook: forgets all scores and the setting.
        /// </summary>
        public static void Reset()
        {
            _Scores.Clear();
            FailSubmissions = false;
        }

        /// <summary>
        /// The leaderboards with scores, each with its best first, for the game-center forms.
        /// </summary>
        internal static string Describe()
        {
            if (_Scores.Count == 0)
                return "no scores yet";
            return string.Join("; ", _Scores.Select(board =>
                "leaderboard \"" + board.Key + "\": " + string.Join(", ", board.Value.OrderByDescending(s => s))));
        }

        internal static void Submit(Leaderboard leaderboard, GameSession session, string key, long score)
        {
            bool success = session != null && session.IsValid && key != null && !FailSubmissions;
            if (success)
            {
                List<long> scores;
                if (!_Scores.TryGetValue(key, out scores))
                {
                    scores = new List<long>();
                    _Scores[key] = scores;
                }
                scores.Add(score);
            }

            leaderboard.RaiseSubmitScoreCompleted(success);
        }
    }
}
