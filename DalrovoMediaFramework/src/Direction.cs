namespace Dalrovo.MediaFramework
{
    /// <summary>
    /// Compass names for the board and screen names for layout. The first four are 0 to 3, so
    /// they can index tables, and the screen names are the same values: Up is North, Down is
    /// South, Left is West and Right is East.
    /// </summary>
    public enum Direction
    {
        North = 0,
        South = 1,
        East = 2,
        West = 3,
        None,

        Up = North,
        Down = South,
        Left = West,
        Right = East
    }

    public static class DirectionExtensions
    {
        /// <summary>
        /// None has no opposite and stays None.
        /// </summary>
        public static Direction Opposite(this Direction direction)
        {
            switch (direction)
            {
                case Direction.North:
                    return Direction.South;
                case Direction.South:
                    return Direction.North;
                case Direction.East:
                    return Direction.West;
                case Direction.West:
                    return Direction.East;
                default:
                    return direction;
            }
        }
    }
}
