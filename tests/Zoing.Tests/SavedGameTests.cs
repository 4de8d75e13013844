/*
 * Tests SavedGameManager against real files in a ScratchFolder. One test saves a game with frozen
 * and fizzling collision effects, a tail and fractional coordinates, reloads it through a second
 * manager and compares it field by field before deleting it. The other plants truncated XML and
 * expects an empty result, the file removed and the errors logged. Logger collects LocalLogger's
 * first callback into a list so the logged lines can be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing;
using Dalrovo.Zoing.GameUI;
using Xunit;

namespace Zoing.Tests
{
    public class SavedGameTests
    {
        [Fact]
        public void SavedGameRoundTripsThroughItsFile()
        {
            using var scratch = new ScratchFolder();
            var frozen = new CollisionEffectInfo(CollisionEffectState.Frozen, 180, 57, true, true);
            var fizzling = new CollisionEffectInfo(CollisionEffectState.Fizzling, 45, 3, false, false);
            var game = new SavedGame(7, 754,
                new[] { new DiagonalInfo(new Point(2, 0), true, frozen), new DiagonalInfo(new Point(1, 3), false) },
                new[] { new GoalInfo(new Point(2, 4), GoalState.Achieved), new GoalInfo(new Point(0, 1), GoalState.Pending) },
                new[]
                {
                    new ShipInfo(ShipType.Hero, Direction.South, 2.5, 1.0 / 3, 0.04, new CollisionEffectInfo(), new[] { new Point(2.5f, 0.5f), new Point(2.5f, 0.54f) }, TimeSpan.FromSeconds(0.75)),
                    new ShipInfo(ShipType.Fire, Direction.West, 3.123456789, 4.5, 0.1, fizzling, new Point[0], TimeSpan.FromSeconds(0.5)),
                });

            // Saving and loading through separate managers and file managers makes the loaded game
            // come from the file.
            new SavedGameManager(scratch.CreateFileManager(), Logger(new List<string>())).SaveGame(game);
            var manager = new SavedGameManager(scratch.CreateFileManager(), Logger(new List<string>()));
            var loaded = manager.GetSavedGame();

            // Comparing ToString output first checks the whole game in one assertion.
            Assert.Equal(game.ToString(), loaded.ToString());
            Assert.Equal(7, loaded.LevelNumber);
            Assert.Equal(754, loaded.Score);
            Assert.Equal(frozen, loaded.Diagonals.First().CollisionEffect);
            Assert.Equal(new[] { GoalState.Achieved, GoalState.Pending }, loaded.Goals.Select(g => g.State));
            var hero = loaded.Ships.First();
            // One third and 3.123456789 need the file to keep doubles at full precision.
            Assert.Equal(1.0 / 3, hero.GridY);
            Assert.Equal(TimeSpan.FromSeconds(0.75), hero.TailLength);
            Assert.Equal(new[] { new Point(2.5f, 0.5f), new Point(2.5f, 0.54f) }, hero.Tail);
            var fire = loaded.Ships.Last();
            Assert.Equal(new object[] { ShipType.Fire, Direction.West, 3.123456789, 0.1, fizzling }, new object[] { fire.ShipType, fire.Direction, fire.GridX, fire.Speed, fire.CollisionEffect });
            // The constructor took (Frozen, 180, 57, true, true), yet the text puts 57 last:
            // state, first number, both flags, then the second number, the layout the saved-game
            // XML uses.
            Assert.Equal("Frozen,180,True,True,57", frozen.ToString());

            manager.DeleteSavedGame();
            // After deletion GetSavedGame returns the default value.
            Assert.Equal(default(SavedGame), manager.GetSavedGame());
        }

        [Fact]
        public void UnreadableSavedGameIsLoggedAndDeleted()
        {
            using var scratch = new ScratchFolder();
            var lines = new List<string>();
            var manager = new SavedGameManager(scratch.CreateFileManager(), Logger(lines));
            // The opening tag is never closed, so the XML cannot be parsed.
            File.WriteAllText(scratch.PathOf("Zoing Game.xml"), "<SavedGame level='1'");

            Assert.Equal(default(SavedGame), manager.GetSavedGame());
            Assert.False(File.Exists(scratch.PathOf("Zoing Game.xml")));
            // Two exception lines are logged, and one logged line carries the unreadable file's
            // text.
            Assert.Equal(2, lines.Count(line => line.StartsWith("Exception")));
            Assert.Contains(lines, line => line.Contains("<SavedGame level='1'"));
        }

        private static LocalLogger Logger(List<string> lines)
        {
            // Only the line callback is recorded; the second callback is ignored.
            return new LocalLogger(lines.Add, (name, text) => { });
        }
    }
}
