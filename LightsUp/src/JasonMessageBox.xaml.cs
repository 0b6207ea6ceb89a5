/*
 * A popup control that shows a message and closes itself through PopupManager when OK is clicked.
 * The Message setter writes straight to the text block, so it needs InitializeComponent first,
 * which both constructors run. The host can free and restore the background and button images.
 */
using System.Windows;
using System.Windows.Controls;
using GartatiaTools;

namespace LightsUp
{
    public partial class JasonMessageBox : UserControl
    {
        public string Message
        {
            get { return _Message; }
            set
            {
                _Message = value;
                messageTextBlock.Text = _Message;
            }
        }
        private string _Message = string.Empty;

        public JasonMessageBox()
        {
            InitializeComponent();
        }

        public JasonMessageBox(string message)
        {
            InitializeComponent();
            Message = message;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            PopupManager.CloseMeAsPopup(this);
        }

        public void ReleaseImageCache()
        {
            pageBackground.ReleaseCache();
            okButton.ReleaseCache();
        }

        public void ReattachImages()
        {
            pageBackground.ReattachSource();
            okButton.ReattachSource();
        }
    }
}
