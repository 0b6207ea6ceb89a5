using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Controls;

namespace GartatiaTools
{
    /// <summary>
    /// Shows a user control in a popup over a page; one container serves any number of Shows.
    /// The content closes it through PopupManager.CloseMeAsPopup; the page's Back key closes it
    /// too, without leaving the page.
    /// </summary>
    public class PopupContainer
    {
        #region Fields

        private readonly PhoneApplicationPage page;
        private readonly Popup popup = new Popup();

        #endregion

        #region Events

        /// <summary>
        /// Raised while the popup is still open, before it goes.
        /// </summary>
        public event EventHandler OnClosing;

        /// <summary>
        /// Raised once the popup is gone.
        /// </summary>
        public event EventHandler OnClosed;

        #endregion

        public PopupContainer(PhoneApplicationPage page)
        {
            this.page = page;
        }

        /// <summary>
        /// The control shown now, or null while closed.
        /// </summary>
        internal UserControl Content { get; private set; }

        #region Public Methods

        /// <summary>
        /// Opens the popup with the content. A container already showing something closes it
        /// first.
        /// </summary>
        public void Show(UserControl content)
        {
            if (this.Content != null)
            {
                Close();
            }
            this.Content = content;
            this.popup.Child = content;
            PopupManager.Register(this);
            this.page.BackKeyPress += Page_BackKeyPress;
            this.popup.IsOpen = true;
        }

        /// <summary>
        /// Closes the popup: OnClosing, the popup goes, OnClosed. Does nothing while closed.
        /// </summary>
        internal void Close()
        {
            if (this.Content == null)
            {
                return;
            }
            if (this.OnClosing != null)
            {
                this.OnClosing(this, EventArgs.Empty);
            }
            this.page.BackKeyPress -= Page_BackKeyPress;
            PopupManager.Unregister(this);
            this.popup.IsOpen = false;
            this.popup.Child = null;
            this.Content = null;
            if (this.OnClosed != null)
            {
                this.OnClosed(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Back closes the popup only; the content's result stays as it was reset before Show.
        /// </summary>
        private void Page_BackKeyPress(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Close();
        }

        #endregion
    }
}
