/*
 * Makes a new bubble with the same page, type and quarter turns; the clone's board position, state
 * and attachments are not copied.
 */
using Microsoft.Xna.Framework;
using GameInfrastructure;

namespace LightsUp.GameComponents
{
    public static class BubbleExtension
    {
        public static Bubble Clone(this Bubble source)
        {
            return new Bubble(source.GamePage, source.BubbleType, source.RotationQuarterCount);
        }
    }
}
