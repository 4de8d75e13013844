using System.Collections.Generic;
using System.Linq;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.Levels;

namespace Dalrovo.Zoing.GameUI
{
    /// <summary>
    /// Everything a BoardScreen is built from. AreaForBoard is the part of the screen the board
    /// may use, in fractions of the screen from 0 to 1.
    /// </summary>
    public class BoardInfo
    {
        private BoardInfo(ResourceProvider resourceProvider, int width, int height, Rectangle areaForBoard, IEnumerable<Point> polePositions,
            IEnumerable<WallInfo> walls, IEnumerable<GoalInfo> goals, IEnumerable<ShipInfo> ships, IEnumerable<DiagonalInfo> diagonals)
        {
            ResourceProvider = resourceProvider;
            Width = width;
            Height = height;
            AreaForBoard = areaForBoard;
            PolePositions = polePositions;
            Walls = walls;
            Goals = goals;
            Ships = ships;
            Diagonals = diagonals;
        }

        public static BoardInfo FromDetails(ResourceProvider resourceProvider, int width, int height, Rectangle areaForBoard, IEnumerable<Point> polePositions,
            IEnumerable<WallInfo> walls, IEnumerable<GoalInfo> goals, IEnumerable<ShipInfo> ships, IEnumerable<DiagonalInfo> diagonals)
        {
            return new BoardInfo(resourceProvider, width, height, areaForBoard, polePositions, walls, goals, ships, diagonals);
        }

        public static BoardInfo FromLevel(ResourceProvider resourceProvider, Level level, Rectangle areaForBoard)
        {
            return new BoardInfo(resourceProvider, level.Width, level.Height, areaForBoard, GetPolePositions(level.Walls), level.Walls,
                level.Goals.Select(goal => new GoalInfo(goal, GoalState.Pending)), level.Ships, level.Diagonals);
        }

        /// <summary>
        /// The size and walls come from the saved level; everything that changes during play comes
        /// from the saved game.
        /// </summary>
        public static BoardInfo FromSavedGame(ResourceProvider resourceProvider, SavedGame savedGame, Rectangle areaForBoard)
        {
            Level level = resourceProvider.LevelManager.GetLevel(savedGame.LevelNumber);
            return new BoardInfo(resourceProvider, level.Width, level.Height, areaForBoard, GetPolePositions(level.Walls), level.Walls,
                savedGame.Goals, savedGame.Ships, savedGame.Diagonals);
        }

        /// <summary>
        /// For the screens that render the icon and launch images, which use the whole screen.
        /// </summary>
        public static BoardInfo ForAsset(ResourceProvider resourceProvider, int width, int height,
            IEnumerable<WallInfo> walls, IEnumerable<GoalInfo> goals, IEnumerable<ShipInfo> ships, IEnumerable<DiagonalInfo> diagonals)
        {
            return new BoardInfo(resourceProvider, width, height, new Rectangle(0, 0, 1, 1), GetPolePositions(walls), walls, goals, ships, diagonals);
        }

        /// <summary>
        /// A pole stands at both ends of every wall: a North wall at (x, y) runs from (x, y) to
        /// (x + 1, y), and a West wall from (x, y) to (x, y + 1).
        /// </summary>
        private static IEnumerable<Point> GetPolePositions(IEnumerable<WallInfo> walls)
        {
            var poles = new HashSet<Point>();
            foreach (WallInfo wall in walls)
            {
                poles.Add(wall.Position);
                if (wall.Mask.HasFlag(WallInfo.WallMask.North))
                    poles.Add(wall.Position + new Point(1, 0));
                if (wall.Mask.HasFlag(WallInfo.WallMask.West))
                    poles.Add(wall.Position + new Point(0, 1));
            }
            return poles;
        }

        public ResourceProvider ResourceProvider { get; }
        public int Width { get; }
        public int Height { get; }
        public Rectangle AreaForBoard { get; }
        public IEnumerable<Point> PolePositions { get; }
        public IEnumerable<WallInfo> Walls { get; }
        public IEnumerable<GoalInfo> Goals { get; }
        public IEnumerable<ShipInfo> Ships { get; }
        public IEnumerable<DiagonalInfo> Diagonals { get; }
    }
}
