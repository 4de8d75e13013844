/*
 * Tests the file migration, experiment assignment and frame-rate tracking of the infrastructure
 * library directly, without starting the app. ScratchFolder gives each migration test its own
 * temporary root and builds a FileManager over System.IO. Constructing that manager is what runs
 * the migration, so each test writes old files first and checks the results after
 * CreateFileManager returns. Privates reads an Experiment's private fields to name the outcome it
 * chose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Dalrovo.Infrastructure.Analytics;
using Dalrovo.Infrastructure.Experiments;
using Dalrovo.Infrastructure.IO;
using Xunit;

namespace Zoing.Tests
{
    /// <summary>
    /// A fresh temporary root and a FileManager over System.IO built as GLView.CreateFileManager
    /// builds it; the folder is removed on Dispose.
    /// </summary>
    internal sealed class ScratchFolder : IDisposable
    {
        public ScratchFolder()
        {
            // The GUID in N format is 32 hex digits without hyphens, so each instance gets its own
            // folder name.
            Root = Path.Combine(Path.GetTempPath(), "zoing-rules-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
        }

        public string Root { get; }

        public string GameFolder => Path.Combine(Root, "Zoing Files");

        public string PathOf(string name) => Path.Combine(GameFolder, name);

        public FileManager CreateFileManager()
        {
            var hasher = MD5.Create();
            // Names are hashed as MD5 over the UTF-16 bytes of the text and written as lowercase
            // hex, two digits per byte and 32 in all. One MD5 instance is captured and reused by
            // every call. The remaining delegates pass System.IO calls straight through, with
            // directory deletion recursive.
            return new FileManager(text => string.Join(string.Empty, hasher.ComputeHash(Encoding.Unicode.GetBytes(text)).Select(b => b.ToString("x2", CultureInfo.InvariantCulture))),
                                   Directory.Exists, path => Directory.CreateDirectory(path), path => Directory.Delete(path, true),
                                   Directory.GetFiles, File.Exists, File.Delete, File.ReadAllText, File.WriteAllText, File.AppendAllText, Root);
        }

        public void Dispose()
        {
            // An IOException while deleting is swallowed, so cleanup cannot fail the test with
            // one.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    internal static class Privates
    {
        /// <summary>The outcome Experiment keeps for the player: "inactive", "control", a group name or null.</summary>
        public static string Outcome(Experiment experiment)
        {
            // Checked in this order: inactive wins over control, and a group name is returned only
            // when neither flag is set. Null means no group was assigned.
            if ((bool)App.Field(experiment, "_isInactive")) return "inactive";
            if ((bool)App.Field(experiment, "_isControl")) return "control";
            return (string)App.Field(experiment, "_assignedGroup");
        }
    }

    public class InfrastructureTests
    {
        [Fact]
        public void MigrationConvertsOldScoreFilesAndRemovesOldFiles()
        {
            using var scratch = new ScratchFolder();
            Directory.CreateDirectory(scratch.PathOf("Scores"));
            File.WriteAllText(Path.Combine(scratch.PathOf("Scores"), "062210ac33b13452b59b1ba097b80a00"), "1234");
            // Content that is not a number makes this score drop out, leaving a single line in
            // Scores.txt.
            File.WriteAllText(Path.Combine(scratch.PathOf("Scores"), "292714ff878e7bcb5531e3626d14084a"), "not a number");
            File.WriteAllText(scratch.PathOf("Log.txt"), "old log");
            File.WriteAllText(scratch.PathOf("Levels.xml"), "<old />");

            // Constructing the manager runs the migration, and the returned manager itself is not
            // needed.
            scratch.CreateFileManager();

            Assert.Equal("a193741923ed6d1215693afdc4ba7e7a,1234", File.ReadAllText(scratch.PathOf("Scores.txt")));
            Assert.False(Directory.Exists(scratch.PathOf("Scores")));
            Assert.False(File.Exists(scratch.PathOf("Log.txt")));
            Assert.False(File.Exists(scratch.PathOf("Levels.xml")));
        }

        [Fact]
        public void MigrationLeavesScoresAloneWhenAlreadyMigratedOrUnknown()
        {
            using var scratch = new ScratchFolder();
            // An existing Scores.txt wins: the old folder is not read or removed.
            Directory.CreateDirectory(scratch.PathOf("Scores"));
            File.WriteAllText(Path.Combine(scratch.PathOf("Scores"), "062210ac33b13452b59b1ba097b80a00"), "1234");
            File.WriteAllText(scratch.PathOf("Scores.txt"), "kept,5");
            scratch.CreateFileManager();
            Assert.Equal("kept,5", File.ReadAllText(scratch.PathOf("Scores.txt")));
            Assert.True(Directory.Exists(scratch.PathOf("Scores")));

            // A file name outside the map aborts before anything is written.
            File.Delete(scratch.PathOf("Scores.txt"));
            File.WriteAllText(Path.Combine(scratch.PathOf("Scores"), "unknown"), "7");
            // With Scores.txt gone, the folder is read again and the unknown name throws. The
            // known file beside it is not converted either.
            Assert.Throws<KeyNotFoundException>(() => scratch.CreateFileManager());
            Assert.False(File.Exists(scratch.PathOf("Scores.txt")));
            Assert.True(Directory.Exists(scratch.PathOf("Scores")));
        }

        [Theory]
        [InlineData(1, 0, "A:0,B:0", "inactive")]
        [InlineData(0, 1, "A:0", "control")]
        [InlineData(0, 0, "A:0,B:5,C:0", "B")]
        public void ExperimentAssignsThePlayerByWeight(int inactive, int control, string groups, string expected)
        {
            // Only one weight is non-zero in each case, so each case has a single possible
            // outcome. For example, A:0, B:5, C:0 with no inactive or control weight can only give
            // B.
            var experiment = new Experiment("player", "Test", inactive, control, ParseGroups(groups));

            Assert.Equal(expected, Privates.Outcome(experiment));
        }

        [Fact]
        public void PerformanceDataLogsCheckpointsOnlyWhileRunning()
        {
            // A checkpoint interval of zero, at most two kept entries, and collection turned on.
            var data = new PerformanceData(TimeSpan.Zero, 2, true);
            data.Clear();
            for (var i = 0; i < 3; i++)
            {
                // Sleeping gives each checkpoint an elapsed time above zero, so its rate is
                // positive. Three increments of 3 frames make 9.
                Thread.Sleep(5);
                data.IncrementFrames(3);
            }

            Assert.Equal(9, data.Frames);
            // The log is capped at two entries, the oldest dropped first.
            Assert.Equal(2, data.FpsEntries.Count());
            Assert.Same(data.FpsEntries.Last(), data.LatestFps);
            Assert.True(data.FpsEntries.First().Item1 < data.LatestFps.Item1);
            // Every kept rate lies between the recorded lowest and highest.
            Assert.All(data.FpsEntries, entry => Assert.InRange(entry.Item2, data.LowestFps, data.HighestFps));
            Assert.True(data.LowestFps > 0);

            // Paused or stopped, increments count frames but log no checkpoint.
            var latest = data.LatestFps;
            data.Paused = true;
            data.IncrementFrames(1);
            data.Paused = false;
            // The pause is lifted before stopping, so the next increment tests StopTracking on its
            // own. Frames still rise from 9 to 11.
            data.StopTracking();
            data.IncrementFrames(1);
            Assert.Same(latest, data.LatestFps);
            Assert.Equal(11, data.Frames);

            // A second Clear, for the next screen, counts its frames and its checkpoints from zero again.
            data.Clear();
            Thread.Sleep(5);
            data.IncrementFrames(2);
            Assert.Equal(2, data.Frames);
            Assert.True(data.LowestFps > 0);

            // A long interval gives no checkpoint, and without collection nothing is kept.
            var slow = new PerformanceData(TimeSpan.FromHours(1), 5, true);
            slow.Clear();
            slow.IncrementFrames(1);
            Assert.Null(slow.LatestFps);
            var uncollected = new PerformanceData(TimeSpan.Zero, 5, false);
            uncollected.Clear();
            Thread.Sleep(5);
            uncollected.IncrementFrames(1);
            Assert.Empty(uncollected.FpsEntries);
            Assert.Equal(uncollected.LowestFps, uncollected.HighestFps);
        }

        private static Tuple<string, int>[] ParseGroups(string groups)
        {
            // "A:0,B:5" becomes [(A, 0), (B, 5)]. A pair without a colon, or one with a
            // non-numeric weight, throws from the index or from int.Parse.
            return groups.Split(',').Select(g => g.Split(':')).Select(g => Tuple.Create(g[0], int.Parse(g[1]))).ToArray();
        }
    }
}
