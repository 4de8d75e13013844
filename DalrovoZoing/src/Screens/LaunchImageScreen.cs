/*
 * Builds a fixed 20 by 5 board with the ZOING logo made of walls and diagonals, a goal in each
 * corner and four moving ships, then runs it and saves one screenshot. The constructor drives the
 * animation loop itself until the screen reaches Exit. DoMain runs the normal board step until
 * some ship's position floors to cell (3,3). At that point it queues a screenshot save to run
 * after rendering and stops stepping the board from then on.
 */
using Dalrovo.Zoing.GameUI;
using Dalrovo.MediaFramework.Graphics;
using System.Collections.Generic;
using System.Linq;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Infrastructure;


namespace Dalrovo.Zoing.Screens {
    public class LaunchImageScreen : BoardScreen {
        /// <summary>
        /// Set once and never cleared, so at most one screenshot is queued and the board is frozen
        /// afterwards.
        /// </summary>
        private bool gettingScreenshot = false;

        public LaunchImageScreen(ResourceProvider resourceProvider)
                : base(BoardInfo.ForAsset(resourceProvider, 20, 5, GetWalls(20, 5), GetGoals(20, 5), GetShips(), GetDiagonals()), true, false) {
            // Construction blocks here, so the whole run happens before the constructor returns.
            while (State != ScreenState.Exit) {
                Animate();
            }
        }

        private static IEnumerable<WallInfo> GetWalls(int width, int height) {
            for (int x = 0; x < width; x++) {
                yield return new WallInfo(new Point(x, 0), WallInfo.WallMask.North);
                // North walls at row 0 and at row height close the top and bottom edges, since row
                // height lies just past the last row.
                yield return new WallInfo(new Point(x, height), WallInfo.WallMask.North);
            }
            for (int y = 0; y < height; y++) {
                yield return new WallInfo(new Point(0, y), WallInfo.WallMask.West);
                yield return new WallInfo(new Point(width, y), WallInfo.WallMask.West);
            }

            int xOffset = 1;
            foreach (char c in "ZOING") {
                ZoingLogo.LetterData letter = ZoingLogo.GetLetterData(c);
                foreach (WallInfo data in letter.Walls) {
                    yield return new WallInfo(new Point(xOffset, 1) + data.Position, data.Mask);
                }
                // Leaves a one-column gap after each letter. A letter 3 wide starting at x 1 puts
                // the next letter at x 5.
                xOffset += letter.Width + 1;
            }
        }

        private static IEnumerable<GoalInfo> GetGoals(int width, int height) {
            yield return new GoalInfo(new Point(0, 0), GoalState.Pending);
            // Goals sit at the corners, so with 20 by 5 they are (0,0), (19,0), (0,4) and (19,4).
            yield return new GoalInfo(new Point(width - 1, 0), GoalState.Pending);
            yield return new GoalInfo(new Point(0, height - 1), GoalState.Pending);
            yield return new GoalInfo(new Point(width - 1, height - 1), GoalState.Pending);
        }

        private static IEnumerable<ShipInfo> GetShips() {
            yield return new ShipInfo(ShipType.Hero, Direction.East, 4.5, 1.5, 0.08);
            yield return new ShipInfo(ShipType.Ice, Direction.North, 5.5, 2.5, 0.08);
            yield return new ShipInfo(ShipType.Fire, Direction.West, 13.5, 4.5, 0.08);
            yield return new ShipInfo(ShipType.Hero, Direction.West, 16.5, 2.5, 0.08);
        }

        private static IEnumerable<DiagonalInfo> GetDiagonals() {
            Point origin = new Point(1, 1);
            foreach (char c in "ZOING") {
                ZoingLogo.LetterData letter = ZoingLogo.GetLetterData(c);
                foreach (DiagonalInfo diagonal in letter.Diagonals) {
                    yield return new DiagonalInfo(diagonal.Position + origin, diagonal.IsSoutheast);
                }
                // Uses the same advance as GetWalls, so each letter's diagonals line up with its
                // walls.
                origin += new Point(letter.Width + 1, 0);
            }
        }
        
        protected override bool DoMain() {
            if (!gettingScreenshot) {
                // Floor turns a position like 3.7 into cell 3, so this fires as soon as a ship
                // enters cell (3,3).
                if (Ships.Any((ship) => ship.Position.Floor.X == 3 && ship.Position.Floor.Y == 3)) {
                    gettingScreenshot = true;
                    EnqueuePostRenderAction(() => {
                        ResourceProvider.SaveImage(ResourceProvider.GraphicsManager.GetScreenshotImage().Result);
                    });
                    return true;
                }
            }

            if (!gettingScreenshot) {
                base.DoMain();
                return false;
            }
            return true;
        }

        public override bool CanPause { get { return false; } }
    }
}
