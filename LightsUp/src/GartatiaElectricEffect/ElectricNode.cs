using System;
using Microsoft.Xna.Framework;

namespace GartatiaElectricEffect
{
    /// <summary>
    /// A point a bolt passes through. The bolt does not pass through FiducialPoint itself but
    /// through a point that wanders within Radius of it; a Radius of 0 pins the bolt there.
    /// </summary>
    public class ElectricNode
    {
        #region Fields
        /// <summary>
        /// The current wander as a point in the unit disc. It is scaled by Radius when read, so a
        /// moved FiducialPoint or a changed Radius counts at once, before the next re-pick.
        /// </summary>
        private Vector2 Wander;
        #endregion

        #region Constructors
        internal ElectricNode(Vector2 fiducialPoint, float radius, Random random)
        {
            FiducialPoint = fiducialPoint;
            Radius = radius;
            PickWander(random);
        }
        #endregion

        #region Properties
        public Vector2 FiducialPoint { get; set; }

        public float Radius { get; set; }

        /// <summary>
        /// The point the bolt passes through now: never farther than Radius from FiducialPoint.
        /// </summary>
        public Vector2 ActualPoint
        {
            get
            {
                return FiducialPoint + Wander * Radius;
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Picks a new wander, uniform over the unit disc (the square root keeps points from
        /// crowding the centre).
        /// </summary>
        internal void PickWander(Random random)
        {
            double angle = random.NextDouble() * Math.PI * 2;
            double distance = Math.Sqrt(random.NextDouble());
            Wander = new Vector2((float)(Math.Cos(angle) * distance), (float)(Math.Sin(angle) * distance));
        }
        #endregion
    }
}
