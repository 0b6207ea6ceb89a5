// Stand-in for OpenXLive's Silverlight forms (the game center's own pages, which are not here):
// only the members LightsUp uses. Not the original. The forms are not shown; what they would show
// is printed.
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using OpenXLive.Features;

namespace OpenXLive.Silverlight
{
    public class XLiveSLFormManager
    {
        /// <summary>
        /// The image behind the game-center forms (a path in the app).
        /// </summary>
        public static string BackgroundImage { get; set; }

        public XLiveSLFormManager(Application application, GameSession session)
        {
        }

        /// <summary>
        /// On the phone this opens the game center's lobby over the page. Here it prints it.
        /// </summary>
        public static void ShowGameCenter(PhoneApplicationPage page)
        {
            Console.WriteLine("[game center] The game center would open here over " + PageName(page)
                + " (" + GameCenterServer.Describe() + ").");
        }

        /// <summary>
        /// On the phone this opens the leaderboards over the page. Here it prints the scores held.
        /// </summary>
        public static void ShowLeaderboards(PhoneApplicationPage page)
        {
            Console.WriteLine("[game center] The leaderboards would open here over " + PageName(page)
                + " (" + GameCenterServer.Describe() + ").");
        }

        private static string PageName(PhoneApplicationPage page)
        {
            return page == null ? "no page" : page.GetType().Name;
        }
    }
}
