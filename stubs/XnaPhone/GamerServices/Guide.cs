// Stand-in for XNA's GamerServices Guide on the phone (the store's license answer and the
// Marketplace page): the phone is not rebuilt here; only the members LightsUp uses. Not the
// original. The store answers trial (unpaid); nothing is ever bought.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>
        /// What the store answers. True (trial, unpaid) unless a test sets it false; the game and
        /// the host never set it.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;

        /// <summary>
        /// True while the app is an unpaid trial.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>
        /// On the phone this opens the game's page in the Marketplace. Here it says so and
        /// returns; nothing is bought and the license does not change.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("[store] The Marketplace page of this game would open here (player " + player + "); nothing is bought.");
        }
    }
}
