using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace LightsUp {
    // Summary:
    //     Specifies the action try to confirm
    public enum ConfirmResult {
        /// <summary>
        /// No is 0, so an unset result reads as No.
        /// </summary>
        No, Yes
    }

}
