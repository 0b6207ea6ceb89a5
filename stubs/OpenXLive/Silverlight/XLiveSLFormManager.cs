// Stand-in for OpenXLive's Silverlight forms (the game center's own pages, which are not here):
// only the members LightsUp uses. Not the original. Both forms open the stand-in LobbyPage.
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
        /// Opens the game center's lobby from the page.
        /// </summary>
        public static void ShowGameCenter(PhoneApplicationPage page)
        {
            page.NavigationService.Navigate(new Uri(LobbyPage.LobbyUri, UriKind.Relative));
        }

        /// <summary>
        /// Opens the leaderboards (the lobby, with the scores held) from the page.
        /// </summary>
        public static void ShowLeaderboards(PhoneApplicationPage page)
        {
            ShowGameCenter(page);
        }
    }
}
