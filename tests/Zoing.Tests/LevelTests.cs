/*
 * Checks that LevelManager reads an index of level files, numbers their levels in index order,
 * loads and saves per-level scores in Scores.txt, and throws from its constructor on malformed
 * input. Level files reach the manager as XML strings from the Files table and the Box helper;
 * only the scores file is written to disk, in a scratch folder. Separate theories pin how a score
 * maps to a star status against a level's gate, and which statuses each LevelFilter matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.GameUI;
using Dalrovo.Zoing.Levels;
using Dalrovo.Zoing.UI;
using Xunit;

namespace Zoing.Tests
{
    public class LevelTests
    {
        /// <summary>
        /// Sits at the centre of cell (0,0) heading East; every level built here with Box uses it
        /// as its only ship.
        /// </summary>
        private const string Hero = "<ship type='Hero' direction='East' x='0.5' y='0.5' speed='0.05' />";

        // Level 1 is the sample level whose id assets.md gives; level 3 is the same board with a
        // diagonal, another gate and other stars, which the id leaves out.
        private static readonly Dictionary<string, string> Files = new Dictionary<string, string>
        {
            ["A"] = "<levels>" + Box(4, 6, 300, 1, "<goal x='3' y='0' />", Hero) +
                    "<level width='2' height='1' gate='100' stars='0'><walls>\n   BNW\n\t NN.\n</walls><goals><goal x='1' y='0' /></goals>" +
                    "<ships><ship type='Ice' direction='North' x='0.5' y='0.75' speed='0.1' /><ship type='Fire' direction='West' x='1.25' y='0.5' speed='0.025' /></ships>" +
                    "<diagonals><diagonal x='0' y='0' isSoutheast='true' /><diagonal x='1' y='0' isSoutheast='0' /></diagonals></level></levels>",
            ["B"] = "<levels>" + Box(4, 6, 600, 2, "<goal x='3' y='0' />", Hero, "<diagonals><diagonal x='2' y='0' isSoutheast='true' /></diagonals>") + "</levels>",
        };

        /// <summary>
        /// The index lists A then B, so A's two levels become 1 and 2 and B's single level becomes
        /// 3. Level 1 is a 4 by 6 box with gate 300 needing 1 star, level 2 is a 2 by 1 board
        /// written in letters, and level 3 is the level 1 box with gate 600, 2 stars and one
        /// diagonal.
        /// </summary>
        [Fact]
        public void LevelManagerParsesIndexAndLevelFilesInPlayOrder()
        {
            using var scratch = new ScratchFolder();
            // The first lambda supplies the index text and the second the text of a named level
            // file; the manager reads both while it is constructed.
            var levels = new LevelManager(scratch.CreateFileManager(), () => "<index><file name='A' /><file name='B' /></index>", name => Files[name]);

            Assert.Equal(3, levels.LevelCount);
            var first = levels.GetLevel(1);
            var second = levels.GetLevel(2);
            var third = levels.GetLevel(3);
            Assert.Equal(new[] { 1, 2, 3 }, new[] { first.Number, second.Number, third.Number });
            Assert.Equal(new[] { 4, 6, 300, 1 }, new[] { first.Width, first.Height, first.Gate, first.RequiredStars });
            // Top row 5, five side rows 2 each, bottom row 4 (its last corner is empty).
            Assert.Equal(19, first.Walls.Count());
            // A cell's mask holds only the walls on its own north and west edges. So the corner
            // (0,0) carries both, the right border lands as West walls in column 4, and the bottom
            // border as North walls in row 6.
            Assert.Contains(first.Walls, w => w.Position == new Point(0, 0) && w.Mask == (WallInfo.WallMask.North | WallInfo.WallMask.West));
            Assert.Contains(first.Walls, w => w.Position == new Point(4, 3) && w.Mask == WallInfo.WallMask.West);
            Assert.Contains(first.Walls, w => w.Position == new Point(3, 6) && w.Mask == WallInfo.WallMask.North);
            Assert.Empty(first.Diagonals);
            // Pins the exact id string, so any change to how the id is derived from the board
            // breaks this check.
            Assert.Equal("63f8d4c6f01af2b591bbc1c988b325fd", first.UniqueId);

            // Letters, leading whitespace trimmed per line, '.' as an empty cell.
            Assert.Equal(new[] { "0,0,North, West", "1,0,North", "2,0,West", "0,1,North", "1,1,North" },
                         second.Walls.Select(w => w.Position.X + "," + w.Position.Y + "," + w.Mask));
            // In the walls just checked, B gives North plus West, N gives North and W gives West.
            // The newline right after <walls> starts no row, so BNW is row 0.
            Assert.Equal(new[] { new Point(1, 0) }, second.Goals);
            // Ship values come through unchanged, including positions off the cell centre along
            // the line of travel (Ice at y 0.75, Fire at x 1.25).
            Assert.Equal(new[] { "Ice North 0.5 0.75 0.1", "Fire West 1.25 0.5 0.025" },
                         second.Ships.Select(s => FormattableString.Invariant($"{s.ShipType} {s.Direction} {s.GridX} {s.GridY} {s.Speed}")));
            // 'true' reads as True and '0' as False.
            Assert.Equal(new[] { "0,0,True", "1,0,False" }, second.Diagonals.Select(d => d.Position.X + "," + d.Position.Y + "," + d.IsSoutheast));

            // Diagonals, gate and stars are not part of the id; the board is.
            Assert.Equal(first.UniqueId, third.UniqueId);
            // Level 2 is a different board, so its id differs.
            Assert.NotEqual(first.UniqueId, second.UniqueId);
            Assert.Single(third.Diagonals);

            // Level numbers run from 1 to LevelCount, so 0 and 4 are both out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => levels.GetLevel(0));
            Assert.Throws<ArgumentOutOfRangeException>(() => levels.GetLevel(4));
            // After the last level, play wraps back to the first.
            Assert.Same(first, levels.GetNextLevel(third));
            Assert.Same(third, levels.GetNextLevel(second));
        }

        [Fact]
        public void ScoresAreLoadedCountedImprovedUnlockedAndSaved()
        {
            using var scratch = new ScratchFolder();
            // Four different boards, gate 100, costing 0, 1, 1 and 2 stars.
            var file = "<levels>" + string.Concat(new[] { 0, 1, 1, 2 }.Select((stars, i) => Box(i + 1, 2, 100, stars, "<goal x='0' y='0' />", Hero))) + "</levels>";
            // Each call builds a fresh manager over the same scratch folder, so a reload shows
            // exactly what was saved.
            Func<LevelManager> load = () => new LevelManager(scratch.CreateFileManager(), () => "<index><file name='P' /></index>", _ => file);
            var fresh = load();
            // Ids come from a manager built before Scores.txt exists, because the file written
            // next must name them.
            var ids = Enumerable.Range(1, 4).Select(n => fresh.GetLevel(n).UniqueId).ToArray();
            var path = scratch.PathOf("Scores.txt");
            // Each line is 'id,score'. The blank line is skipped, int.MaxValue - 1 marks a level
            // not yet played, and the fourth level has no line at all.
            File.WriteAllText(path, string.Join(Environment.NewLine, ids[0] + ",100", "", ids[1] + ",2147483646", ids[2] + ",0"));

            var levels = load();
            var level = Enumerable.Range(1, 4).Select(levels.GetLevel).ToArray();
            Assert.Equal(new[] { Status.ThreeStars, Status.NotYetPlayed, Status.Locked, Status.Locked }, level.Select(l => l.Status));
            // 1 + (3 stars - 0 required); levels not yet played or locked do not count.
            Assert.Equal(4, levels.CalculateAccruedStars());

            // With gate 100, a score of 120 is exactly the two-star limit; 2 stars minus the 1
            // required adds one to the total.
            level[1].Score = 120;
            Assert.Equal(5, levels.CalculateAccruedStars());
            // Setting a better score rewrites the whole file in level order. Each locked level,
            // including the fourth that had no line, is written as int.MaxValue.
            Assert.Equal(new[] { ids[0] + ",100", ids[1] + ",120", ids[2] + ",2147483647", ids[3] + ",2147483647" },
                         File.ReadAllText(path).Split(Environment.NewLine));

            // A worse score, or unlocking a played level, changes and writes nothing.
            File.Delete(path);
            level[0].Score = 150;
            levels.Unlock(level[0]);
            // Lower scores are better, so 150 loses to the stored 100.
            Assert.Equal(100, level[0].Score);
            // The deleted file is not recreated, which shows that no save happened.
            Assert.False(File.Exists(path));

            // Unlocking a locked level saves at once, and the reload sees it as not yet played.
            levels.Unlock(level[2]);
            var reloaded = load();
            Assert.Equal(new[] { Status.ThreeStars, Status.TwoStars, Status.NotYetPlayed, Status.Locked }, Enumerable.Range(1, 4).Select(n => reloaded.GetLevel(n).Status));
        }

        /// <summary>
        /// Each row makes the constructor throw. The rows cover empty level XML, a level with no
        /// &lt;walls&gt; element, a scores line with no comma, a score that is not a number, the
        /// same id twice, an unknown ship type, and an East-bound ship at y 0.7 instead of its
        /// row's centre 0.5.
        /// </summary>
        [Theory]
        [InlineData("", "", typeof(XmlException))]
        [InlineData("<levels><level width='1' height='1' gate='1' stars='0'><goals /><ships /></level></levels>", "", typeof(InvalidOperationException))]
        [InlineData(null, "no comma", typeof(IndexOutOfRangeException))]
        [InlineData(null, "id,soon", typeof(FormatException))]
        [InlineData(null, "id,1\nid,2", typeof(ArgumentException))]
        [InlineData("<levels><level width='1' height='1' gate='1' stars='0'><walls>B</walls><goals /><ships><ship type='Laser' direction='East' x='0.5' y='0.5' speed='0.1' /></ships></level></levels>", "", typeof(ArgumentException))]
        [InlineData("<levels><level width='1' height='1' gate='1' stars='0'><walls>B</walls><goals /><ships><ship type='Hero' direction='East' x='0.5' y='0.7' speed='0.1' /></ships></level></levels>", "", typeof(ArgumentOutOfRangeException))]
        public void BadLevelOrScoresFileFailsAtStart(string levelXml, string scores, Type expected)
        {
            using var scratch = new ScratchFolder();
            var fileManager = scratch.CreateFileManager();
            // Newlines become Environment.NewLine, so each row's lines split as a real file's
            // would.
            File.WriteAllText(scratch.PathOf("Scores.txt"), scores.Replace("\n", Environment.NewLine));

            // A null level file falls back to file B, which is valid, so in those rows only the
            // scores can fail.
            var exception = Record.Exception(() => new LevelManager(fileManager, () => "<index><file name='P' /></index>", _ => levelXml ?? Files["B"]));

            // IsType requires the exact exception type, not a derived one.
            Assert.IsType(expected, exception);
        }

        /// <summary>
        /// With gate 100 the limits are 100, 120 and 140, each a fifth of the gate above the last.
        /// The two largest ints act as markers, not scores.
        /// </summary>
        [Theory]
        [InlineData(50, Status.ThreeStars)]
        [InlineData(100, Status.ThreeStars)]
        [InlineData(101, Status.TwoStars)]
        [InlineData(120, Status.TwoStars)]
        [InlineData(121, Status.OneStar)]
        [InlineData(140, Status.OneStar)]
        [InlineData(141, Status.ZeroStars)]
        [InlineData(100000, Status.ZeroStars)]
        [InlineData(int.MaxValue - 1, Status.NotYetPlayed)]
        [InlineData(int.MaxValue, Status.Locked)]
        public void StarsDropOneForEachFifthOfTheGateOver(int score, Status expected)
        {
            // A 1 by 1 level with no walls, goals, ships or diagonals and a gate of 100, against
            // which each score is judged.
            var level = new Level(() => { }, new LevelInfo(1, 1, new WallInfo[0], new Point[0], new ShipInfo[0], new DiagonalInfo[0], 100, 0, s => s), 0, 1);

            Assert.Equal(expected, level.GetStatus(score));
            // No stored score reads as locked, and the one-star limit is 40% over the gate.
            Assert.Equal(Status.Locked, level.Status);
            Assert.Equal(140, level.RequiredScore);
        }

        /// <summary>
        /// ZeroStars also matches a level not yet played but not a locked one, and a star filter
        /// does not match a higher status.
        /// </summary>
        [Theory]
        [InlineData(LevelFilter.All, Status.Locked, true)]
        [InlineData(LevelFilter.All, Status.TwoStars, true)]
        [InlineData(LevelFilter.Locked, Status.Locked, true)]
        [InlineData(LevelFilter.Locked, Status.NotYetPlayed, false)]
        [InlineData(LevelFilter.ZeroStars, Status.NotYetPlayed, true)]
        [InlineData(LevelFilter.ZeroStars, Status.ZeroStars, true)]
        [InlineData(LevelFilter.ZeroStars, Status.Locked, false)]
        [InlineData(LevelFilter.OneStar, Status.TwoStars, false)]
        [InlineData(LevelFilter.ThreeStars, Status.ThreeStars, true)]
        public void LevelFilterMatchesItsStatus(LevelFilter filter, Status status, bool expected)
        {
            Assert.Equal(expected, filter.EqualsStatus(status));
        }

        /// <summary>A walled width x height board drawn with box characters, as in the sample levels.</summary>
        private static string Box(int width, int height, int gate, int stars, string goals, string ships, string diagonals = "")
        {
            // The border spans width + 1 columns and height + 1 rows of cells; the last column and
            // row hold only the right and bottom edges. For width 4 the top row is ┌───┐.
            var rows = new[] { "┌" + new string('─', width - 1) + "┐" }
                .Concat(Enumerable.Repeat("│" + new string('.', width - 1) + "│", height - 1))
                .Concat(new[] { "└" + new string('─', width - 1) + "┘" });
            // The walls text starts with a newline, like file A's hand-written level, and
            // diagonals follow the ships only when given.
            return $"<level width='{width}' height='{height}' gate='{gate}' stars='{stars}'><walls>\n{string.Join("\n", rows)}\n</walls>" +
                   $"<goals>{goals}</goals><ships>{ships}</ships>{diagonals}</level>";
        }
    }
}
