namespace Dalrovo.Zoing.Physics
{
    using Dalrovo.Zoing.GameUI;

    /// <summary>
    /// A collision a ship will have, Time frames from now, with the kind of obstacle it hits.
    /// </summary>
    public interface IShipCollision
    {
        CollisionObstacle Obstacle { get; }

        Ship Ship { get; }

        double Time { get; }
    }
}
