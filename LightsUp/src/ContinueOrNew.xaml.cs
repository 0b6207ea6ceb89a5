/*
 * Records which choice the user made in a popup asking whether to continue or start a new game,
 * and frees or restores the page's three images. Each button stores its choice in DialogResult and
 * then closes the popup, so the caller reads DialogResult after the popup closes and calls
 * ResetDialogResult before showing it again.
 */
using System.Windows;
using System.Windows.Controls;
using GartatiaTools;

namespace LightsUp
{
    public partial class ContinueOrNew : UserControl
    {
        public ContinueOrNewResult DialogResult = ContinueOrNewResult.Hide;

        public ContinueOrNew()
        {
            InitializeComponent();
        }

        public void ResetDialogResult()
        {
            DialogResult = ContinueOrNewResult.Hide;
        }

        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = ContinueOrNewResult.Continue;
            PopupManager.CloseMeAsPopup(this, null);
        }

        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = ContinueOrNewResult.New;
            PopupManager.CloseMeAsPopup(this, null);
        }

        public void ReleaseImageCache()
        {
            pageBackground.ReleaseCache();
            newGameButton.ReleaseCache();
            continueButton.ReleaseCache();
        }

        public void ReattachImages()
        {
            pageBackground.ReattachSource();
            newGameButton.ReattachSource();
            continueButton.ReattachSource();
        }
    }
}
