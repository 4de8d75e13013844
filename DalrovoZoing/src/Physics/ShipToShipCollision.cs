/*
 * Records one ship colliding with one or more other ships at a given time, flagged when the
 * contact is tangential; Obstacle is always Ship.
 */
namespace Dalrovo.Zoing.Physics
{
    using System.Collections.Generic;
    using System.Linq;

    using Dalrovo.Zoing.GameUI;

    public class ShipToShipCollision : IShipCollision
    {
        /// <summary>
        /// Wraps the single other ship in a one-element array.
        /// </summary>
        public ShipToShipCollision(Ship ship, Ship other, bool isTangential, double time)
            : this(ship, new[] { other }, isTangential, time)
        {
        }

        public ShipToShipCollision(Ship ship, IEnumerable<Ship> others, bool isTangential, double time)
        {
            this.Ship = ship;
            this.Time = time;
            // Copied to an array, so later changes to the source sequence do not show here; a null
            // sequence throws.
            this.Others = others.ToArray();
            this.IsTangential = isTangential;
        }

        public CollisionObstacle Obstacle
        {
            get
            {
                return CollisionObstacle.Ship;
            }
        }

        public IEnumerable<Ship> Others { get; }

        public bool IsTangential { get; }

        public Ship Ship { get; }

        public double Time { get; }
    }
}
