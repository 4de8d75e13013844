/*
 * The kind of obstacle an IShipCollision reports its ship will hit.
 */
namespace Dalrovo.Zoing.Physics
{
    public enum CollisionObstacle
    {
        None,
        Wall,
        Diagonal,
        Ship
    }
}
