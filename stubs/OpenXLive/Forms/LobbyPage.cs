// Stand-in for the game center's lobby page (OpenXLive's own forms are not here): it shows the
// scores the stand-in server holds. Not the original.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace OpenXLive.Silverlight
{
    public class LobbyPage : PhoneApplicationPage
    {
        public const string LobbyUri = "/OpenXLive;component/Forms/LobbyPage.xaml";

        public LobbyPage()
        {
            Application.LoadComponent(this, new Uri(LobbyUri, UriKind.Relative));
            ((TextBlock)FindName("scores")).Text = GameCenterServer.Describe();
        }
    }
}
