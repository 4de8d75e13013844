/*
 * Immutable record of a ship reaching a wall at a given time; Obstacle is always Wall.
 */
namespace Dalrovo.Zoing.Physics
{
    using Dalrovo.MediaFramework;
    using Dalrovo.Zoing.GameUI;

    public class ShipToWallCollision : IShipCollision
    {
        public ShipToWallCollision(Ship ship, Direction wallDirection, double time)
        {
            this.Ship = ship;
            this.Time = time;
            this.WallDirection = wallDirection;
        }

        public CollisionObstacle Obstacle
        {
            get
            {
                return CollisionObstacle.Wall;
            }
        }

        /// <summary>
        /// The wall direction is stored but can only be read inside this class.
        /// </summary>
        private Direction WallDirection { set; get; }

        public Ship Ship { get; private set; }

        public double Time { get; private set; }
    }
}
