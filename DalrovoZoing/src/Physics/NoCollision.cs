/*
 * A single shared placeholder collision with no ship, obstacle None and time double.MaxValue, so
 * it compares later than any real collision time.
 */
namespace Dalrovo.Zoing.Physics
{
    using Dalrovo.Zoing.GameUI;

    public class NoCollision : IShipCollision
    {
        private static readonly NoCollision _Singleton = new NoCollision();

        /// <summary>
        /// The private constructor leaves Instance as the only object.
        /// </summary>
        private NoCollision()
        {
            this.Ship = null;
            this.Time = double.MaxValue;
        }

        public static NoCollision Instance
        {
            get
            {
                return _Singleton;
            }
        }

        public CollisionObstacle Obstacle
        {
            get
            {
                return CollisionObstacle.None;
            }
        }

        public Ship Ship { get; private set; }

        public double Time { get; private set; }
    }
}
