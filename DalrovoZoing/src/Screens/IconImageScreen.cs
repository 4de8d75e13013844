namespace Dalrovo.Zoing.Screens
{
    using System.Collections.Generic;
    using System.Linq;
    using Dalrovo.MediaFramework;
    using Dalrovo.MediaFramework.Graphics;
    using Dalrovo.Zoing.GameUI;




    /// <summary>
    /// Renders a fixed 5x5 board showing the Z letter with the hero ship, and saves a screenshot of
    /// it as the icon image.
    /// </summary>
    public class IconImageScreen : BoardScreen
    {
        


        #region Constructor



        /// <summary>
        /// The board is 5x5 with no goals; the ship row count passed to GetShips matches the board
        /// width.
        /// </summary>
        public IconImageScreen(ResourceProvider resourceProvider)
            : base(BoardInfo.ForAsset(resourceProvider, 5, 5, GetWalls(5, 5), new GoalInfo[0], GetShips(5), GetDiagonals()), true, false)
        {
            
        }



        /// <summary>
        /// Only the north and west outer edges get walls here; the Z letter walls are shifted one
        /// cell right and down.
        /// </summary>
        private static IEnumerable<WallInfo> GetWalls(int width, int height)
        {
            


            // outer walls
            for (int x = 0; x < width; x++)
            {
                yield return new WallInfo(new Point(x, 0), WallInfo.WallMask.North);
            } // for (int x = 0; x < width; x++)



            for (int y = 0; y < height; y++)
            {
                yield return new WallInfo(new Point(0, y), WallInfo.WallMask.West);
            } // for (int y = 0; y < height; y++)



            // Z
            var offset = new Point(1f, 1f);
            // Letter data is positioned from the origin, so each wall is offset by (1, 1) to sit
            // inside the outer border.
            foreach (var wall in ZoingLogo.GetLetterData('Z').Walls)
            {
                yield return new WallInfo(wall.Position + offset, wall.Mask);
            } // foreach (var wall in ZoingLogo.GetLetterData('Z').Walls)
        }



        private static IEnumerable<ShipInfo> GetShips(int width)
        {
            // Places the hero in the centre of the last column, e.g. width 5 gives x = 3.5, y =
            // 0.5, heading west along the top row to the corner diagonal at (0, 0).
            yield return new ShipInfo(ShipType.Hero, Direction.West, width - 1.5, 0.5, 0.13);
        }



        private static IEnumerable<DiagonalInfo> GetDiagonals()
        {
            foreach (var diagonal in ZoingLogo.GetLetterData('Z').Diagonals)
            {
                // Uses the same (1, 1) offset as the walls so the diagonals line up with the
                // letter.
                yield return new DiagonalInfo(diagonal.Position + new Point(1f, 1f), diagonal.IsSoutheast);
            } // foreach (var diagonal in ZoingLogo.GetLetterData('Z').Diagonals)

            yield return new DiagonalInfo(new Point(0, 0), false);
        }



        #endregion // Constructor



        #region Overrides



        protected override bool DoMain()
        {
            // Captures once the hero has reached the centre of the first column below y = 1.6;
            // until then the board keeps animating.
            if (Ships.Any(ship => ship.Position.X == 0.5 && ship.Position.Y > 1.6))
            {
                // Blocks on the screenshot task so the image is saved before the screen reports it
                // is done.
                ResourceProvider.SaveImage(ResourceProvider.GraphicsManager.GetScreenshotImage().Result);
                
                return true;
            } // if (Ships.Any(ship => ship.Position.X == 0.5 && ship.Position.Y > 1.6))
            else
            {
                base.DoMain();
                return false;
            } // IF
        }



        #endregion // Overrides



        #region Properties



        public override bool CanPause
        {
            get { return false; }
        }



        #endregion // Properties
    }
}
