/*
 * Prompt outcomes, numbered from 1: New 1, Continue 2, Hide 3.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace LightsUp {
    public enum ContinueOrNewResult {
        New = 1, Continue, Hide
    }
}
