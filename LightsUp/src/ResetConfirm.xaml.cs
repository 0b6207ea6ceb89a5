/*
 * A Yes/No confirmation control shown as a popup. Each button records its answer in DialogResult
 * and then closes the popup through PopupManager. ResetDialogResult sets the answer back to No.
 * The host can release and reattach the image caches.
 */
using System.Windows;
using System.Windows.Controls;

using GartatiaTools;

namespace LightsUp
{
    public partial class ResetConfirm : UserControl
    {
        /// <summary>
        /// Read by the host to learn which button was pressed.
        /// </summary>
        public ConfirmResult DialogResult;

        public ResetConfirm()
        {
            InitializeComponent();
        }

        #region Public Methods
        public void ResetDialogResult()
        {
            DialogResult = ConfirmResult.No;
        }
        #endregion

        #region Event Handlers
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            // The answer is stored before the popup closes, so code that reacts to the close
            // already sees it.
            DialogResult = ConfirmResult.Yes;
            PopupManager.CloseMeAsPopup(this);
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = ConfirmResult.No;
            PopupManager.CloseMeAsPopup(this);
        }
        #endregion


        /// <summary>
        /// Release and reattach cover the same three images and must stay matched.
        /// </summary>
        public void ReleaseImageCache()
        {
            this.pageBackground.ReleaseCache();

            this.yesButton.ReleaseCache();
            this.noButton.ReleaseCache();
        }

        public void ReattachImages()
        {
            this.pageBackground.ReattachSource();

            this.yesButton.ReattachSource();
            this.noButton.ReattachSource();
        }

    }
}
