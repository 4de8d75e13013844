/*
 * Immutable record of a ship meeting a diagonal at a given time; Obstacle is always Diagonal.
 */
namespace Dalrovo.Zoing.Physics
{
    using Dalrovo.Zoing.GameUI;

    public class ShipToDiagonalCollision : IShipCollision
    {
        public ShipToDiagonalCollision(Ship ship, Diagonal diagonal, double time)
        {
            this.Ship = ship;
            this.Diagonal = diagonal;
            this.Time = time;
        }

        public CollisionObstacle Obstacle
        {
            get
            {
                return CollisionObstacle.Diagonal;
            }
        }

        public Ship Ship { get; private set; }

        public Diagonal Diagonal { get; private set; }

        public double Time { get; private set; }
    }
}
