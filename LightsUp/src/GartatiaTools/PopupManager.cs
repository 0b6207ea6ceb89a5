using System.Collections.Generic;
using System.Windows.Controls;

namespace GartatiaTools
{
    /// <summary>
    /// Knows the open PopupContainers, so a control shown in one can close it.
    /// </summary>
    public static class PopupManager
    {
        private static readonly List<PopupContainer> openContainers = new List<PopupContainer>();

        /// <summary>
        /// Closes the container showing the content; nothing happens when none shows it. The
        /// second argument is accepted for the callers that pass one and is not used.
        /// </summary>
        public static void CloseMeAsPopup(UserControl content, object arg = null)
        {
            PopupContainer container = openContainers.Find(c => c.Content == content);
            if (container != null)
            {
                container.Close();
            }
        }

        internal static void Register(PopupContainer container)
        {
            openContainers.Add(container);
        }

        internal static void Unregister(PopupContainer container)
        {
            openContainers.Remove(container);
        }
    }
}
