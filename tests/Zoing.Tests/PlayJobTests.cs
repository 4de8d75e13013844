/*
 * Plays the game end to end through an App harness. Each test starts the app, waits for a screen
 * of a given type and state, then sends touches whose board coordinates are turned into window
 * pixels by BoardScreen.BoardToScreen. Screens, ships, mirrors and summaries are inspected through
 * App.Field, and most of these reads run inside app.Do so they happen on the game's thread.
 * WaitFor<T> polls the screen manager's current screen until it is a T that passes a predicate,
 * which lets entrances, countdowns and animations finish before the next touch. Tests that need an
 * earlier state write Settings.xml or Zoing Game.xml under a fresh temporary HOME before the App
 * starts there, and some read Scores.txt or the saved game back from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Gms.Ads;
using Android.Views;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing;
using Dalrovo.Zoing.GameUI;
using Dalrovo.Zoing.Levels;
using Dalrovo.Zoing.Screens;
using Dalrovo.Zoing.UI;
using Xunit;

namespace Zoing.Tests
{
    /// <summary>
    /// Jobs 2, 3, 4, 10 and 11 of JOBS.md: choosing, playing, finishing, unlocking, pausing and
    /// leaving a level, with touches placed where the game's own widgets are.
    /// </summary>
    public class PlayJobTests
    {
        [Fact]
        public void PlayLevel_ShipsBounceMirrorsComeAndGoIceFreezesTimeCounts()
        {
            using (App app = new App().Start())
            {
                // Level 4's layout is what the drags below rely on: a southbound hero that reaches
                // square (0,4) and an ice ship to its east.
                TapLevel(app, Carousel(app), 4);

                // The first level-4 board is caught while ScreenState is still below Main, which
                // depends on the entrance states ordering before Main in the enum.
                Board board = WaitFor<Board>(app, b => b.Level.Number == 4);
                Assert.True(app.Do(() => board.State) < ScreenState.Main, "the board plays its entrance");
                // Matching the same board instance in Main with the countdown still running
                // captures the score text before any frame is counted, so fullTime is the level's
                // full time.
                WaitFor<Board>(app, b => b == board && b.State == ScreenState.Main && (bool)App.Field(b, "CountdownInProgress"));
                string fullTime = app.Do(() => ScoreText(board));
                Assert.Equal(0, app.Do(() => board.FramesElapsed));
                // A drag during the countdown draws nothing.
                Drag(app, board, new Point(4, 2), new Point(5, 1));
                // Two frames give the touch time to be handled before the check that no mirror
                // appeared at (4,1).
                app.Frames(2);
                Assert.True(app.Do(() => (bool)App.Field(board, "CountdownInProgress") && Mirror(board, 4, 1) == null));
                // Real drags wait for the countdown to end, or they would be ignored like the one
                // above.
                WaitFor<Board>(app, b => b == board && !(bool)App.Field(b, "CountdownInProgress"));

                // "\" over square (0,4) turns the southbound hero east, into the ice ship.
                Drag(app, board, new Point(0, 4), new Point(1, 5));
                // "/" over square (4,1), out of every ship's way, and a tap on it takes it away.
                Drag(app, board, new Point(4, 2), new Point(5, 1));
                // Drag points are square corners: (0,4) to (1,5) runs down-right across square
                // (0,4), giving a southeast mirror, while (4,2) to (5,1) runs up-right and gives a
                // non-southeast mirror keyed by the square's top-left corner (4,1).
                app.WaitFor(() => app.Do(() => Mirror(board, 0, 4)?.IsSoutheast == true && Mirror(board, 4, 1)?.IsSoutheast == false));
                // (4.5, 1.5) is the centre of square (4,1); Tap is a zero-length Drag.
                Tap(app, board, new Point(4.5f, 1.5f));
                Assert.Null(app.Do(() => Mirror(board, 4, 1)));

                // Single throws unless the level has exactly one hero, and likewise one ice ship
                // below.
                Ship hero = app.Do(() => Ships(board).Single(s => s.ShipType == ShipType.Hero));
                Ship ice = app.Do(() => Ships(board).Single(s => s.ShipType == ShipType.Ice));
                app.WaitFor(() => app.Do(() => Effect(hero) == CollisionEffectState.Frozen));
                // GridY 4.5 is the centre of row 4, so the hero kept the mirror's row after
                // turning; the comparison uses 3 decimal places.
                Assert.Equal(4.5, app.Do(() => hero.GridY), 3);
                Assert.True(app.Do(() => hero.GridX) > 1.5, "the hero went east from the mirror");

                // The ice ship, sent back south, freezes a "/" over square (2,7), and a frozen
                // mirror stays when tapped.
                Assert.Equal(Direction.South, app.Do(() => ice.Direction));
                // Corner (2,8) to corner (3,7) runs up-right over square (2,7), so a "/" is placed
                // in the ice ship's southward path.
                Drag(app, board, new Point(2, 8), new Point(3, 7));
                app.WaitFor(() => app.Do(() => Mirror(board, 2, 7)?.IsFrozen == true));
                Tap(app, board, new Point(2.5f, 7.5f));
                Assert.NotNull(app.Do(() => Mirror(board, 2, 7)));

                // More than 150 counted frames and a changed score text together show that the
                // clock ran while the ships moved.
                Assert.True(app.Do(() => board.FramesElapsed) > 150);
                Assert.NotEqual(fullTime, app.Do(() => ScoreText(board)));

                // Gate 4500 leaves 6300 frames, 105 seconds: the whole minutes show, not rounded up.
                Level four = board.Level;
                // A Level copied from level 4's walls, goals, ships and diagonals but given gate
                // 4500; a Board built from it inside app.Do shows its starting time in the score
                // text without any frame being played.
                Level slow = new Level(() => { }, new LevelInfo(four.Width, four.Height, four.Walls, four.Goals, four.Ships, four.Diagonals, 4500, 0, s => s), 0, 4);
                Assert.Equal("1:45.0", app.Do(() => ScoreText(new Board(app.Game.ResourceProvider, slow, 0.05f, 7, true, false))));
            }
        }

        [Fact]
        public void FinishLevel_SummarySavesTheScoreQuitNextAndReplayLeadOn()
        {
            using (App app = new App().Start())
            {
                TapLevel(app, Carousel(app), 1);

                // Level 1 finishes with no input.
                Board board = WaitFor<Board>(app, b => b.Level.Number == 1 && Summary(b) != null);
                // Level 1's hero reaches its goals unaided, so waiting for the summary is enough
                // to finish it.
                ScoreSummary summary = app.Do(() => Summary(board));
                int frames = app.Do(() => board.FramesElapsed);
                // GetScoreString fills both out strings from the frame count and the gate 420, and
                // the summary's text fields must match them exactly.
                ScoreSummary.GetScoreString(frames, out string time, 420, out string gate);
                Assert.Equal(time, app.Do(() => ((TextString)App.Field(summary, "_scoreString")).Text));
                Assert.Equal(gate, app.Do(() => ((TextString)App.Field(summary, "_bestScoreString")).Text));
                Assert.Equal(Status.ThreeStars, app.Do(() => ((Stars)App.Field(summary, "_stars")).Status));
                // Scores.txt stores the raw frame count as the score, keyed by the level's
                // UniqueId.
                Assert.Equal(frames, Scores(app)[LevelId(app, 1)]);

                // While the screenshot is still being made, a touch outside the buttons does nothing.
                Assert.Equal(GameCompletionAction.None, app.Do(() => new ScoreSummary(board.AddAnimationElement, () => Direction.Down,
                    app.Game.ResourceProvider.TextureFactory, summary.Bounds.Value, (TextString)App.Field(summary, "_scoreString"), frames, 420,
                    (Stars)App.Field(summary, "_stars"), false, new System.Threading.Tasks.TaskCompletionSource<Image>().Task, () => { })
                    .DetermineContinueAction(new Point(-1, -1), new Point(-1, -1))));

                TapWidget(app, board, summary, "_quit");
                StartScreen start = Carousel(app);
                // After quitting, the carousel row for level 1 shows the time just saved.
                Assert.Equal(time, app.Do(() => ((TextString)App.Field(Row(start, 1), "Score")).Text));
            }

            // Left on the summary of the last level, the game comes back to it: Next level then
            // leads to the start screen, and Replay plays the level again.
            string home = Directory.CreateTempSubdirectory("zoing").FullName;
            // Each pass starts a fresh App on the same HOME and rewrites the saved game, since
            // resuming one removes the file, as LeaveAndReturn checks.
            foreach (string button in new[] { "_continue", "_replay" })
            {
                // Level 7 with all three goals marked Achieved, so the board opens straight onto
                // its summary.
                WriteGameFile(home, "Zoing Game.xml",
                    "<SavedGame level=\"7\" score=\"800\"><goal x=\"5\" y=\"0\" state=\"Achieved\" /><goal x=\"0\" y=\"0\" state=\"Achieved\" />" +
                    "<goal x=\"0\" y=\"5\" state=\"Achieved\" /><ship type=\"Hero\" direction=\"North\" x=\"0.5\" y=\"5.5\" speed=\"0.05\" " +
                    "effect=\"Normal,0,False,False,0\" tailLength=\"PT0.5S\" /></SavedGame>");
                using (App app = new App(home).Start())
                {
                    Board last = WaitFor<Board>(app, b => b.Level.Number == 7 && Summary(b) != null);
                    TapWidget(app, last, app.Do(() => Summary(last)), button);
                    // Continue must reach the carousel; Replay must bring a new level-7 board
                    // instance into Main.
                    if (button == "_continue")
                        Carousel(app);
                    else
                        WaitFor<Board>(app, b => b != last && b.Level.Number == 7 && b.State == ScreenState.Main);
                }
            }
        }

        [Fact]
        public void UnlockLevel_TooFewStarsShakeTheCounterEnoughFlyOverAndNextUnlocks()
        {
            // The carousel opens at the level last played: here level 6, which needs five stars.
            string home = Directory.CreateTempSubdirectory("zoing").FullName;
            // Player Level 6 makes the carousel open at level 6.
            WriteGameFile(home, "Settings.xml", "<Settings><Player Level=\"6\" /></Settings>");
            using (App app = new App(home).Start())
            {
                StartScreen start = Carousel(app);
                StarCounter counter = app.Do(() => (StarCounter)App.Field(start, "_starCounter"));
                // The counter starts at a single star.
                Assert.Equal(1, app.Do(() => counter.Count));

                TapLevel(app, start, 6);
                // Each poll records the counter's left edge until the pending unlock clears; more
                // than two distinct values means it moved back and forth.
                HashSet<float> lefts = new HashSet<float>();
                app.WaitFor(() => app.Do(() =>
                {
                    lefts.Add(counter.Bounds.Value.Left);
                    return App.Field(start, "_levelToUnlock") == null;
                }));
                Assert.True(lefts.Count > 2, "the star counter shakes");
                // A refused unlock stays on the start screen and leaves level 6 locked.
                Assert.Same(start, app.Do(() => CurrentScreen(app)));
                Assert.Equal(Status.Locked, app.Do(() => LevelOf(app, 6).Status));

                // One star is enough for level 1: it flies over, and the level starts unlocked.
                TapLevel(app, start, 1);
                // The counter reaching zero while one unlock star is in flight shows the star
                // leaving the counter for the row.
                app.WaitFor(() => app.Do(() => counter.Count == 0 && ((List<Symbol>)App.Field(start, "_unlockStars")).Count == 1));
                Board board = WaitFor<Board>(app, b => b.Level.Number == 1);
                // Unlocking records int.MaxValue - 1 as the level's score in Scores.txt before the
                // level is played.
                Assert.Equal(int.MaxValue - 1, Scores(app)[LevelId(app, 1)]);

                // Its three stars pay for level 2, which Next level unlocks and starts.
                WaitFor<Board>(app, b => b == board && Summary(b) != null);
                // Level 2 is still locked when the summary appears, so the Continue tap is what
                // unlocks it.
                Assert.Equal(Status.Locked, app.Do(() => LevelOf(app, 2).Status));
                TapWidget(app, board, app.Do(() => Summary(board)), "_continue");
                WaitFor<Board>(app, b => b.Level.Number == 2 && b.State == ScreenState.Main);
                Assert.Equal(int.MaxValue - 1, Scores(app)[LevelId(app, 2)]);
            }
        }

        [Fact]
        public void PauseMenu_StopsTimeShowsAdAndContinuesReplaysOrQuits()
        {
            using (App app = new App().Start())
            {
                TapLevel(app, Carousel(app), 1);
                // Any board qualifies here; later calls pick the same board or a new one.
                Board board = PauseWhenPlaying(app, b => true);
                // Pausing adds the continue button and four pause symbols.
                Assert.True(app.Do(() => App.Field(board, "_continue") != null && ((IEnumerable<Symbol>)App.Field(board, "_pauseSymbols")).Count() == 4));
                AdView ad = app.Do(() => PauseAd(app));
                Assert.Equal(ViewStates.Visible, app.Do(() => ad.Visibility));
                int frames = app.Do(() => board.FramesElapsed);
                app.Frames(30);
                // Thirty frames pass while paused without FramesElapsed moving.
                Assert.Equal(frames, app.Do(() => board.FramesElapsed));

                TapWidget(app, board, board, "_continue");
                // Unpausing is proven by the frame count passing its paused value.
                app.WaitFor(() => app.Do(() => !(bool)App.Field(board, "_paused") && board.FramesElapsed > frames));
                Assert.Equal(ViewStates.Gone, app.Do(() => PauseAd(app).Visibility));

                PauseWhenPlaying(app, b => b == board);
                // The pause menu shows the same banner again, not one more beside the hidden one.
                Assert.Same(ad, app.Do(() => PauseAd(app)));
                app.WaitFor(() => app.Do(() => ad.Visibility == ViewStates.Visible), 10);
                TapWidget(app, board, board, "_replay");
                // Replay builds a new Board; pausing it too makes its abort button available for
                // the next tap.
                Board replay = PauseWhenPlaying(app, b => b != board);
                Assert.Equal(1, app.Do(() => replay.Level.Number));

                TapWidget(app, replay, replay, "_abort");
                WaitFor<StartScreen>(app, s => true);
            }
        }

        [Fact]
        public void LeaveAndReturn_SavesTheGameAndResumesItPaused()
        {
            // Both values are declared outside the first using block so the second App can use
            // them.
            string home;
            int frames;
            using (App app = new App().Start())
            {
                home = app.Home;
                TapLevel(app, Carousel(app), 1);
                // After more than 30 counted frames the entrance is over and a game is in progress
                // to be saved.
                Board board = WaitFor<Board>(app, b => b.FramesElapsed > 30);
                // Closing the app is the leave step; nothing is saved until this point.
                app.Close();
                // Paused, the activity no longer listens to the sensors.
                Assert.Null(app.Activity);
                frames = board.FramesElapsed;
                // The saved score equals the frame count the board reached.
                Assert.Contains($"<SavedGame level=\"1\" score=\"{frames}\">", File.ReadAllText(app.GamePath("Zoing Game.xml")));
            }

            using (App app = new App(home).Start())
            {
                // With a saved game present the first screen is the resumed board, not the start
                // screen.
                Board board = WaitFor<Board>(app, b => true);
                Assert.Equal(1, app.Do(() => board.Level.Number));
                Assert.Equal(frames, app.Do(() => board.FramesElapsed));
                Assert.True(app.Do(() => (bool)App.Field(board, "_paused")));
                app.Frames(30);
                Assert.Equal(frames, app.Do(() => board.FramesElapsed));
                // Loading the saved game removes the file.
                Assert.False(File.Exists(app.GamePath("Zoing Game.xml")));
                Assert.DoesNotContain("StartScreen", app.Log);
            }
        }

        /// <summary>Leaves a file where the game keeps its files in the given HOME, before the app starts there.</summary>
        [Fact]
        public void LeaveDuringTheEntrance_SavesNoGame()
        {
            // Closing while the board is still in its entrance, before EntranceFinish, must leave
            // no saved game behind.
            using (App app = new App().Start())
            {
                TapLevel(app, Carousel(app), 1);
                WaitFor<Board>(app, b => b.State < ScreenState.EntranceFinish);
                app.Close();
                Assert.False(File.Exists(app.GamePath("Zoing Game.xml")));
            }
        }

        /// <summary>
        /// Directory.CreateDirectory makes every missing folder down to Zoing Files and returns it,
        /// so this works on a brand-new temporary HOME.
        /// </summary>
        private static void WriteGameFile(string home, string name, string text) =>
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(home, ".local", "share", "Zoing", "Zoing Files")).FullName, name), text);

        /// <summary>Waits for the start screen's carousel to show its rows.</summary>
        private static StartScreen Carousel(App app) =>
            WaitFor<StartScreen>(app, s => s.State == ScreenState.Main && ((IEnumerable<object>)App.Field(App.Field(s, "_levelSelector"), "_visibleRows")).Any());

        /// <summary>
        /// Reads the screen manager's current screen; call it inside app.Do.
        /// </summary>
        private static BoardScreen CurrentScreen(App app) => (BoardScreen)App.Field(App.Field(app.Game, "_screenManager"), "_screen");

        /// <summary>Waits until the current screen is a T that is ready, reading it on the main thread.</summary>
        private static T WaitFor<T>(App app, Func<T, bool> ready) where T : BoardScreen
        {
            // The screen is assigned inside the predicate, so the one returned is exactly the
            // instance that passed it.
            T screen = null;
            app.WaitFor(() => app.Do(() => (screen = CurrentScreen(app) as T) != null && ready(screen)));
            return screen;
        }

        /// <summary>Waits for a board past its countdown with the pause button shown, and taps that button.</summary>
        private static Board PauseWhenPlaying(App app, Func<Board, bool> which)
        {
            // Alpha 1 on the pause button and no countdown text mean the button is fully shown and
            // can be hit.
            Board board = WaitFor<Board>(app, b => which(b) && b.State == ScreenState.Main && !(bool)App.Field(b, "CountdownInProgress") &&
                App.Field(b, "_countdownText") == null && ((Symbol)App.Field(b, "_pause")).Alpha.Value == 1);
            TapWidget(app, board, board, "_pause");
            // Waits for the continue button to be fully shown so the next TapWidget can reach it.
            app.WaitFor(() => app.Do(() => (bool)App.Field(board, "_paused") && ((Symbol)App.Field(board, "_continue")).Alpha.Value == 1));
            return board;
        }

        private static IEnumerable<Ship> Ships(Board board) => (IEnumerable<Ship>)App.Field(board, "Ships");

        /// <summary>
        /// Diagonals are keyed by the top-left corner of their square; null means no mirror there.
        /// </summary>
        private static Diagonal Mirror(Board board, int x, int y) =>
            ((Dalrovo.Zoing.Collections.WidgetDictionary<Diagonal>)App.Field(board, "Diagonals")).TryGetValue(new Point(x, y), out Diagonal d) ? d : null;

        private static CollisionEffectState Effect(Ship ship) => ((CollisionEffect)App.Field(ship, "_collisionEffect")).State;

        private static string ScoreText(Board board) => ((TextString)App.Field(board, "_scoreString")).Text;

        private static ScoreSummary Summary(Board board) => (ScoreSummary)App.Field(board, "_scoreSummary");

        /// <summary>
        /// The dictionary indexer throws if the pause banner was never loaded.
        /// </summary>
        private static AdView PauseAd(App app) => ((Dictionary<AdUnit, AdView>)App.Field(app.View, "_loadedAds"))[AdUnit.Pause];

        private static Level LevelOf(App app, int number) => app.Game.ResourceProvider.LevelManager.GetLevel(number);

        private static string LevelId(App app, int number) => app.Do(() => LevelOf(app, number).UniqueId);

        /// <summary>Scores.txt as the game wrote it: level id to score.</summary>
        private static Dictionary<string, int> Scores(App app) =>
            File.ReadAllLines(app.GamePath("Scores.txt")).Select(line => line.Split(',')).ToDictionary(p => p[0], p => int.Parse(p[1]));

        private static void Tap(App app, BoardScreen screen, Point at) => Drag(app, screen, at, at);

        private static void Drag(App app, BoardScreen screen, Point from, Point to)
        {
            // Both ends are converted from board units to window pixels on the game thread before
            // the touch is sent.
            Point a = app.Do(() => screen.BoardToScreen(from)), b = app.Do(() => screen.BoardToScreen(to));
            app.Touch(a.X, a.Y, b.X, b.Y);
        }

        /// <summary>Taps the middle of a widget held in the given field of its owner.</summary>
        private static void TapWidget(App app, BoardScreen screen, object owner, string field) =>
            Tap(app, screen, app.Do(() => ((ControllableWidget)App.Field(owner, field)).Bounds.Value.Center));

        /// <summary>
        /// First throws if the level's row is not among the rows the carousel currently shows.
        /// </summary>
        private static object Row(StartScreen start, int number) =>
            ((IEnumerable<object>)App.Field(App.Field(start, "_levelSelector"), "_visibleRows")).First(r => ((Level)App.Field(r, "Level")).Number == number);

        /// <summary>Taps the carousel row of the given level where the start screen shows it.</summary>
        internal static void TapLevel(App app, StartScreen start, int number) =>
            Tap(app, start, app.Do(() => ((Rectangle)App.Field(Row(start, number), "Bounds")).Center));
    }
}
