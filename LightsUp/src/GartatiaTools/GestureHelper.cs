using Microsoft.Xna.Framework.Input.Touch;

// In namespace LightsUp, not GartatiaTools: the pages and the game panels of LightsUp and
// LightsUp.GameComponents call it without importing the tools.
namespace LightsUp
{
    public static class GestureHelper
    {
        /// <summary>
        /// Reads and discards every pending TouchPanel gesture, so taps made on one screen are not
        /// taken by the next.
        /// </summary>
        public static void DumpGestures()
        {
            while (TouchPanel.IsGestureAvailable)
            {
                TouchPanel.ReadGesture();
            }
        }
    }
}
