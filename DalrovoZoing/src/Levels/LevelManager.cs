/*
 * Builds the numbered list of levels and keeps their scores on disk. Normally it reads an XML
 * index of file names and fetches each file's XML through the supplied providers. It parses every
 * level element into a LevelInfo and pairs it with a saved score from Scores.txt. In the
 * TestLevels run mode it generates sixteen open grid levels instead and leaves the providers
 * unset. Each Level gets SaveScores as a callback, which rewrites Scores.txt in the id,score
 * format that loading reads.
 */
using Dalrovo.Infrastructure.Extensions;
using Dalrovo.Infrastructure.IO;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.GameUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Dalrovo.Zoing.Levels {
    public class LevelManager {
        private readonly FileManager _fileManager;
        private readonly List<Level> _levels;
        private readonly Func<string> _indexProvider;
        private readonly Func<string, string> _levelProvider;

        public LevelManager(FileManager fileManager, Func<string> indexProvider, Func<string, string> levelProvider) {
            if(fileManager == null) {
                throw new ArgumentNullException("fileManager");
            }

            this._fileManager = fileManager;

            if(Constants.HasMode(RunModes.TestLevels)) {
                this._levels = new List<Level>();
                var count = 1;
                // Widths 6, 8, 10 and 12 are paired with heights 10, 12, 14 and 16, giving levels
                // from 6x10 to 12x16.
                for(var j = 0; j < 4; ++j) {
                    for(var i = 0; i < 4; ++i) {
                        var testLevel = GetTestLevel(6 + j * 2, 10 + i * 2);
                        // The gate value is passed where loaded levels pass a saved score;
                        // numbering starts at 1, as in LoadLevels.
                        this._levels.Add(new Level(SaveScores, testLevel, testLevel.Gate, count));
                        ++count;
                    }
                }
            }
            else {
                this._indexProvider = indexProvider;
                this._levelProvider = levelProvider;
                this._levels = new List<Level>();
                this.LoadLevels();
            }
        }

        /// <summary>
        /// Makes an open width by height grid with a goal in every cell and a hero ship centred in
        /// each cell except (0, 0), at a random speed from 0.01 up to 0.05. Wall entries cover grid
        /// points 0..width by 0..height except the far corner: the last column gets only west
        /// walls, the last row only north walls, and the rest get both.
        /// </summary>
        private static LevelInfo GetTestLevel(int width, int height) {
            var walls = new List<WallInfo>();
            var goals = new List<Point>();
            var ships = new List<ShipInfo>();
            for(var x = 0; x <= width; ++x) {
                for(var y = 0; y <= height; ++y) {
                    if(x != width || y != height) {
                        walls.Add(new WallInfo(new Point(x, y), (x == width) ? WallInfo.WallMask.West : ((y == height) ? WallInfo.WallMask.North : WallInfo.WallMask.West | WallInfo.WallMask.North)));
                    }

                    if(x < width && y < height) {
                        goals.Add(new Point(x, y));
                        if(x > 0 || y > 0) {
                            ships.Add(new ShipInfo(ShipType.Hero, Direction.None, x + 0.5, y + 0.5, 0.01 + (Constants.Random.NextDouble() * 0.04)));
                        }
                    }
                }
            }

            // For 6x10 this gives 60 goals, 59 ships, 76 wall entries and a gate of 600. The last
            // argument returns the size text whatever it is given, where loaded levels pass the
            // MD5 hash function.
            return new LevelInfo(width, height, walls, goals, ships, new DiagonalInfo[0], (width * height) * 10, 1, levelString => string.Format("{0}x{1}", width, height));
        }

        private void LoadLevels() {
            this._levels.Clear();

            var scores = new Dictionary<string, int>();

            var scoresPath = this._fileManager.GetPathToFile("Scores.txt");
            if(this._fileManager.FileExists(scoresPath)) {
                // Each non-empty line is an id and a score separated by a comma. A line without a
                // comma or with a non-numeric score throws, and a repeated id makes ToDictionary
                // throw; without the file the dictionary stays empty.
                scores = (from line in this._fileManager.ReadTextFile(scoresPath).Split(new[] { Environment.NewLine }, StringSplitOptions.None) where !string.IsNullOrEmpty(line) select new { line, split = line.Split(',') }).Select(c => new { id = c.split[0], score = int.Parse(c.split[1]) }).ToDictionary(score => score.id, score => score.score);
            }

            var indexXml = XDocument.Parse(this._indexProvider());
            var fileNames = indexXml.Root.Elements("file").Select(file => file.Attribute("name").Value);
            // Lazy: the level provider is only called, file by file, when the foreach below
            // flattens the query. Walls, goals and ships elements are required, since First throws
            // when one is missing, while diagonals may be absent.
            var levels = from file in fileNames
                         let doc = XDocument.Parse(this._levelProvider(file))
                         select from levelXml in doc.Root.Elements("level")
                                let width = levelXml.Attribute("width").Value.ToInt32()
                                let height = levelXml.Attribute("height").Value.ToInt32()
                                select new LevelInfo(width, height, ParseWalls(width, height, levelXml.Elements("walls").First()), ParseGoals(levelXml.Elements("goals").First()), ParseShips(levelXml.Elements("ships").First()), ParseDiagonals(levelXml.Elements("diagonals").FirstOrDefault()), levelXml.Attribute("gate").Value.ToInt32(), levelXml.Attribute("stars").Value.ToInt32(), this._fileManager.GetMD5Hash);
            var count = 1;
            // Numbers run on across files in index order, so two files of 10 levels give numbers 1
            // to 20; a level with no saved score gets 0.
            foreach(var levelInfo in from c in levels from c2 in c select c2) {
                int score;
                scores.TryGetValue(levelInfo.UniqueId, out score);

                this._levels.Add(new Level(this.SaveScores, levelInfo, score, count));
                ++count;
            }
        }

        public int LevelCount {
            get { return this._levels.Count; }
        }

        /// <summary>
        /// Takes a 1-based number. In the ReloadLevels run mode all levels are rebuilt from the
        /// providers and the scores file before the lookup, so a new Level object is returned.
        /// </summary>
        public Level GetLevel(int number) {
            if(number < 1) {
                throw new ArgumentOutOfRangeException("number", "The given level number is less than one, the first level.");
            }
            if(number > this._levels.Count) {
                throw new ArgumentOutOfRangeException("number", "The given level number is greater than the total number of levels.");
            }

            if(Constants.HasMode(RunModes.ReloadLevels)) {
                this.LoadLevels();
            }

            return this._levels[number - 1];
        }

        public Level GetNextLevel(Level level) {
            // Wraps around: with 16 levels, level 16 gives 16 % 16 + 1 = 1.
            return this.GetLevel(level.Number % this.LevelCount + 1);
        }

        public int CalculateAccruedStars() {
            // Starts from 1 and adds, for each level that is neither locked nor unplayed, its
            // status as an integer minus its required stars; a level with status value 3 that
            // requires 1 star adds 2.
            return 1 + (from level in this._levels
                        let status = level.Status
                        where status != Status.Locked && status != Status.NotYetPlayed
                        select (int)status - level.RequiredStars).Sum();
        }

        public void Unlock(Level level) {
            level.Unlock();
        }

        private void SaveScores() {
            this._fileManager.WriteTextFile(this._fileManager.GetPathToFile("Scores.txt"), string.Join(Environment.NewLine, from c in this._levels select c.UniqueId + "," + c.Score.ToString(System.Globalization.CultureInfo.InvariantCulture)), false);
        }

        private static IEnumerable<ShipInfo> ParseShips(XElement shipElement) {
            // Type and direction must be names of ShipType and Direction; Enum.Parse here is
            // case-sensitive and throws on any other text.
            return from ship in shipElement.Elements("ship") select new ShipInfo((ShipType)Enum.Parse(typeof(ShipType), ship.Attribute("type").Value), (Direction)Enum.Parse(typeof(Direction), ship.Attribute("direction").Value), ship.Attribute("x").Value.ToDouble(), ship.Attribute("y").Value.ToDouble(), ship.Attribute("speed").Value.ToDouble());
        }


        private static IEnumerable<DiagonalInfo> ParseDiagonals(XElement diagonalsElement) {
            // A missing diagonals element yields no diagonals; each diagonal reads its orientation
            // from isSoutheast and gets a default collision effect.
            return from diagonal in (diagonalsElement == null) ? new XElement[0] : diagonalsElement.Elements("diagonal") select new DiagonalInfo(new Point(diagonal.Attribute("x").Value.ToInt32(), diagonal.Attribute("y").Value.ToInt32()), diagonal.AsBoolean("isSoutheast"), default(CollisionEffectInfo));
        }


        private static IEnumerable<Point> ParseGoals(XElement goalElement) {
            return from goal in goalElement.Elements("goal") select new Point(goal.Attribute("x").Value.ToInt32(), goal.Attribute("y").Value.ToInt32());
        }

        /// <summary>
        /// Reads the walls text as a grid, one row per line and one column per character, starting
        /// at (0, 0). N, ─, ┴ and └ mark a north wall; W, │, ┤ and ┐ mark a west wall; B, ┼, ┬, ├
        /// and ┌ mark both. Any other character only advances the column.
        /// </summary>
        private static IEnumerable<WallInfo> ParseWalls(int width, int height, XElement wallsElement) {
            var list = new List<WallInfo>();
            using(var stringReader = new StringReader(wallsElement.Value.Trim())) {
                var row = 0;
                string line;
                while((line = stringReader.ReadLine()) != null) {
                    var column = 0;
                    // Trimming drops indentation, so blank cells at the start of a row need a
                    // non-whitespace character, and an empty line still counts as a row. The line
                    // B─┐ in row 0 gives both walls at (0, 0), north at (1, 0) and west at (2, 0).
                    var trimmedLine = line.Trim();
                    for(var i = 0; i < trimmedLine.Length; ++i) {
                        switch(trimmedLine[i]) {
                            case 'N':
                            case '─':
                            case '┴':
                            case '└':
                                list.Add(new WallInfo(new Point(column, row), WallInfo.WallMask.North));
                                break;
                            case 'W':
                            case '│':
                            case '┤':
                            case '┐':
                                list.Add(new WallInfo(new Point(column, row), WallInfo.WallMask.West));
                                break;
                            case 'B':
                            case '┼':
                            case '┬':
                            case '├':
                            case '┌':
                                list.Add(new WallInfo(new Point(column, row), WallInfo.WallMask.West | WallInfo.WallMask.North));
                                break;
                        }

                        ++column;
                    }

                    ++row;
                }
            }

            return list;
        }
    }
}
