/*
 * Pairs a screen position with an arbitrary value to show there; both fields are public.
 */
using Microsoft.Xna.Framework;

namespace LightsUp.GameComponents
{
    public class DisplayItem
    {
        public Vector2 Position;
        public object Value;

        public DisplayItem(Vector2 position, object value)
        {
            Position = position;
            Value = value;
        }
    }
}
