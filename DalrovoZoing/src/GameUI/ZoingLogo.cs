using System.Collections.Generic;
using Dalrovo.MediaFramework.Graphics;

namespace Dalrovo.Zoing.GameUI
{
    /// <summary>
    /// The letters of the logo, drawn with walls along the cell edges and diagonals inside cells.
    /// Each letter is three rows high, with its top-left cell at (0, 0); the walls on its right and
    /// bottom edges lie at x == Width and y == 3. Rounded corners are diagonals.
    /// </summary>
    public static class ZoingLogo
    {
        public class LetterData
        {
            public LetterData(int width, IEnumerable<WallInfo> walls, IEnumerable<DiagonalInfo> diagonals)
            {
                Width = width;
                Walls = walls;
                Diagonals = diagonals;
            }

            public IEnumerable<WallInfo> Walls { get; }
            public IEnumerable<DiagonalInfo> Diagonals { get; }
            public int Width { get; }
        }

        /// <summary>
        /// Only the letters Z, O, I, N and G are defined; any other letter throws
        /// KeyNotFoundException.
        /// </summary>
        public static LetterData GetLetterData(char letter)
        {
            return _Letters[letter];
        }

        private static WallInfo North(int x, int y)
        {
            return new WallInfo(new Point(x, y), WallInfo.WallMask.North);
        }

        private static WallInfo West(int x, int y)
        {
            return new WallInfo(new Point(x, y), WallInfo.WallMask.West);
        }

        /// <summary>
        /// Southeast runs from the top-left corner of the cell to the bottom-right one ("\"), and
        /// otherwise from the bottom-left corner to the top-right one ("/").
        /// </summary>
        private static DiagonalInfo Diagonal(int x, int y, bool isSoutheast)
        {
            return new DiagonalInfo(new Point(x, y), isSoutheast);
        }

        // The widths add up to 13, so placed from column 1 with a blank column after each letter
        // the logo covers columns 1 to 17 of a board 20 columns wide. The O's centre cell and the mouth of
        // the G, (1, 1) and (2, 1), are where the start screen puts its goals.
        private static readonly Dictionary<char, LetterData> _Letters = new Dictionary<char, LetterData>
        {
            {
                'Z', new LetterData(3,
                    new[] { North(0, 0), North(1, 0), North(2, 0), North(0, 3), North(1, 3), North(2, 3) },
                    new[] { Diagonal(2, 0, false), Diagonal(1, 1, false), Diagonal(0, 2, false) })
            },
            {
                'O', new LetterData(3,
                    new[] { North(1, 0), West(0, 1), West(3, 1), North(1, 3) },
                    new[] { Diagonal(0, 0, false), Diagonal(2, 0, true), Diagonal(0, 2, true), Diagonal(2, 2, false) })
            },
            {
                'I', new LetterData(1,
                    new[] { North(0, 0), West(0, 0), West(1, 0), West(0, 1), West(1, 1), West(0, 2), West(1, 2), North(0, 3) },
                    new DiagonalInfo[0])
            },
            {
                'N', new LetterData(3,
                    new[] { West(0, 0), West(0, 1), West(0, 2), West(3, 0), West(3, 1), West(3, 2) },
                    new[] { Diagonal(0, 0, true), Diagonal(1, 1, true), Diagonal(2, 2, true) })
            },
            {
                // An O open on the right, with a bar from the lower-right corner in towards the
                // middle.
                'G', new LetterData(3,
                    new[] { North(1, 0), West(0, 1), North(1, 3), North(2, 2) },
                    new[] { Diagonal(0, 0, false), Diagonal(2, 0, true), Diagonal(0, 2, true), Diagonal(2, 2, false) })
            }
        };
    }
}
