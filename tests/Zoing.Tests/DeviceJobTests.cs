/*
 * Runs each device-facing job of the game end to end. Most tests start the app in a fresh home
 * through App, drive it with taps and sensor reports, and read its private state with App.Field
 * inside App.Do, so every read happens on the app's main thread between frames. Screen,
 * StartScreen, Tap and Turn build on each other: StartScreen waits until the current screen is the
 * start screen in its Main state, Tap converts a widget's board centre to window pixels, and Turn
 * reads a widget's rotation. The last two tests need no running app and call the logger and the
 * download directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Android.Hardware;
using Android.Media;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing;
using Dalrovo.Zoing.GameUI;
using Dalrovo.Zoing.Screens;
using Dalrovo.Zoing.UI;
using Dalrovo.ZoingAndroid;
using Xunit;

namespace Zoing.Tests
{
    /// <summary>
    /// Jobs 13 to 18 (analytics, orientation, sound, low memory, cloud settings, old data), one
    /// test each through the running app, and the rules of the Firebase logger and the download.
    /// </summary>
    public class DeviceJobTests
    {
        /// <summary>
        /// Reads the screen manager's current screen through two private fields. The cast throws
        /// InvalidCastException if that screen is not a BoardScreen. Callers run it inside app.Do.
        /// </summary>
        private static BoardScreen Screen(App app) => (BoardScreen)App.Field(App.Field(app.Game, "_screenManager"), "_screen");

        /// <summary>The start screen once its entrance is over and its buttons answer.</summary>
        private static StartScreen StartScreen(App app)
        {
            // WaitFor polls from the test thread, but each poll runs on the main thread, so the
            // screen's type and state are read between frames. The entrance must have reached
            // ScreenState.Main before any button is tapped.
            app.WaitFor(() => app.Do(() => Screen(app) is StartScreen screen && screen.State == ScreenState.Main));
            return app.Do(() => (StartScreen)Screen(app));
        }

        /// <summary>Taps the middle of one of the start screen's widgets.</summary>
        private static void Tap(App app, string widget)
        {
            StartScreen screen = StartScreen(app);
            // Widget bounds are in board coordinates, and BoardToScreen maps their centre to the
            // window pixels Touch expects. The lookup and conversion run on the main thread. The
            // touch is sent from the test thread, because Touch posts each of its events
            // separately.
            Point center = app.Do(() => screen.BoardToScreen(((ControllableWidget)App.Field(screen, widget)).Bounds.Value.Center));
            app.Touch(center.X, center.Y);
        }

        /// <summary>The cosine and sine of a widget's turn: (1, 0) upright, (0, 1) a quarter turn clockwise.</summary>
        private static (double, double) Turn(App app, string widget) => app.Do(() =>
        {
            // Value is read rather than TargetValue, so a wait on Turn lasts until the animation
            // has actually reached the angle.
            float angle = ((Dalrovo.MediaFramework.AnimatedValue<float>)App.Field(App.Field(Screen(app), widget), "<Rotation>k__BackingField")).Value;
            // Rounding to three places makes exact tuple comparison possible. A quarter turn gives
            // a cosine of about 6e-17, which rounds to 0, and a sine of 1, so the result is (0,
            // 1).
            return (Math.Round(Math.Cos(angle), 3), Math.Round(Math.Sin(angle), 3));
        });

        [Fact]
        public void Analytics_LogsExceptionsScreensSkinsCompletionsAndWebsite()
        {
            using (App app = new App())
            {
                // An unreadable saved game from an earlier run is logged as an exception.
                Directory.CreateDirectory(Path.GetDirectoryName(app.GamePath("x")));
                // The text breaks off before its element closes, so reading the saved game fails
                // at start and is logged.
                File.WriteAllText(app.GamePath("Zoing Game.xml"), "<SavedGame");
                app.Start();
                // WaitForLog searches the whole log each time, so these waits check that each line
                // appears, not the order of the lines.
                app.WaitForLog("Exception: Message=Saved game: ");
                app.WaitForLog("StartScreen: Skin=Plain");

                Tap(app, "_skinPreview");
                app.WaitForLog("Skin_Bright: ");
                // The trailing newline pins the value to exactly Bright, with nothing after it on
                // the line.
                app.WaitForLog("Done_StartScreen: Skin=Bright\n");
                app.WaitForLog("StartScreen: Skin=Bright\n");

                Tap(app, "_website");
                app.WaitForLog("OpenWebsite: ");
            }
        }

        [Fact]
        public void Orientation_TurnsTextAndSymbolsTowardsDown()
        {
            using (App app = new App().Start())
            {
                StartScreen(app);
                // Before any Hold, the website symbol must be unturned: cosine 1, sine 0.
                Assert.Equal((1, 0), Turn(app, "_website"));
                // GetDownDirection is not public, so it is found once by reflection and then
                // invoked on the main thread on every call of Down.
                MethodInfo getDown = typeof(BoardScreen).GetMethod("GetDownDirection", BindingFlags.Instance | BindingFlags.NonPublic);
                Direction Down() => app.Do(() => (Direction)getDown.Invoke(Screen(app), null));
                void Hold(float x, float y)
                {
                    // Only gravity's x and y change, and z stays at 2.4. The field follows the
                    // sign of y: Hold(9.5, 0) reports (-40, 0, -20), and Hold(0, 9.5) reports the
                    // Launcher's (0, -40, -20).
                    Sensor.Report(SensorType.Accelerometer, x, y, 2.4f);
                    Sensor.Report(SensorType.MagneticField, y > 0 ? 0f : -40f, y > 0 ? -40f : 0f, -20f);
                }
                try
                {
                    // Left edge down, right edge down, upside down: the game turns down towards
                    // the lower edge each time, and the symbols' tops towards the holder's top.
                    foreach ((float x, float y, Direction expected, (double, double) turn) in new[]
                        { (9.5f, 0f, Direction.West, (0d, 1d)), (-9.5f, 0f, Direction.East, (0d, -1d)), (0f, -9.5f, Direction.North, (-1d, 0d)) })
                    {
                        Hold(x, y);
                        // Both the down direction and the symbol's finished turn must match within
                        // ten seconds. For example, left edge down (x 9.5) expects West and a
                        // quarter turn, (0, 1).
                        app.WaitFor(() => Down() == expected && Turn(app, "_website") == turn, 10);
                    }
                    Hold(0f, 9.5f);
                    // Back upright, the test waits for the turn first and then checks down once,
                    // expecting South.
                    app.WaitFor(() => Turn(app, "_website") == (1, 0), 10);
                    Assert.Equal(Direction.South, Down());

                    // On a board held right edge down, the level number "1/7" reads from West,
                    // the holder's top, down.
                    PlayJobTests.TapLevel(app, StartScreen(app), 1);
                    app.WaitFor(() => app.Do(() => Screen(app) is Board));
                    Hold(-9.5f, 0f);
                    // The same dictionary instance is read again after the wait, so the assertion
                    // sees the positions it holds once the board has reacted to East.
                    Dictionary<Point, AnimatedValue<Point>> glyphs = app.Do(() => (Dictionary<Point, AnimatedValue<Point>>)App.Field(App.Field(Screen(app), "_levelNumberString"), "_characterPositions"));
                    app.WaitFor(() => Down() == Direction.East, 10);
                    // Two more frames pass before the comparison. TargetValue is where each
                    // character is heading, so its move need not have finished.
                    app.Frames(2);
                    // As the message states, keys (0, 0) and (2, 0) are the first and third
                    // characters of "1/7", the "1" and the "7".
                    Assert.True(app.Do(() => glyphs[new Point(0, 0)].TargetValue.X < glyphs[new Point(2, 0)].TargetValue.X), "\"1\" is West of \"7\"");
                }
                finally
                {
                    // Upright again, as the Launcher reports it, for the tests that follow.
                    Hold(0f, 9.5f);
                }
            }
        }

        [Fact]
        public void Sound_PlaysPannedByPositionRetriesWhileLoadingAndNotWhenMuted()
        {
            using (App app = new App().Start())
            {
                StartScreen screen = StartScreen(app);
                // The audio manager and its SoundPool are fetched once. Pans later reads their
                // live collections on the main thread.
                object audio = App.Field(app.View, "_audioManager");
                SoundPool pool = (SoundPool)App.Field(audio, "_soundPool");
                List<float> Pans(string sample) => app.Do(() =>
                {
                    // Sounds are keyed by skin and sample name, and a fresh install uses Plain. A
                    // sample that is not loaded makes the indexer throw KeyNotFoundException.
                    int sound = ((Dictionary<string, int>)App.Field(audio, "_loadedSounds"))["Plain|" + sample];
                    // Each stream's Right volume is its pan. Sorting makes the comparison
                    // independent of the order of plays.
                    return pool.Streams.Values.Where(stream => stream.Sound == sound).Select(stream => stream.Right).OrderBy(pan => pan).ToList();
                });

                // Each ZOING letter's diagonal plays its sound when it appears, from its place on
                // the board; the first play fails while the sample loads and plays a frame later.
                app.WaitFor(() => app.Do(() => App.Field(screen, "_lettersForEntrance") == null));
                // Two frames after the entrance ends, the retried plays, each one frame after its
                // failure, have taken place.
                app.Frames(2);
                // Each diagonal's expected pan is its cell centre over the board width. For
                // example, X = 3 on a board 10 wide gives (3 + 0.5) / 10 = 0.35.
                List<float> expected = app.Do(() => ((IEnumerable<Diagonal>)App.Field(screen, "<Diagonals>k__BackingField"))
                    .Select(diagonal => (diagonal.Position.X + 0.5f) / screen.BoardSize.Width).OrderBy(pan => pan).ToList());
                Assert.True(expected.Count > 10);
                Assert.Equal(expected, Pans("DiagonalCreation"));
                // Left plus Right is 1 to three places for every stream, so panning only moves
                // volume from one side to the other.
                Assert.All(app.Do(() => pool.Streams.Values.ToList()), stream => Assert.Equal(1f, stream.Left + stream.Right, 3));

                // Muted, the ships' collisions play nothing; unmuted, they are heard again.
                Tap(app, "_speaker");
                // Touch returns once its Up event has been handled on the main thread, so muting
                // is already in effect for this count.
                int streams = app.Do(() => pool.Streams.Count);
                // 240 frames give the ships time to collide. While muted, no new stream may
                // appear.
                app.Frames(240);
                Assert.Equal(streams, app.Do(() => pool.Streams.Count));
                Tap(app, "_speaker");
                // After unmuting, any new stream within ten seconds passes the check.
                app.WaitFor(() => app.Do(() => pool.Streams.Count) > streams, 10);
            }
        }

        [Fact]
        public void LowMemory_FreesTexturesThatReloadWhenDrawnAndLogsMemory()
        {
            using (App app = new App().Start())
            {
                StartScreen(app);
                GraphicsManager graphics = app.Do(() => app.Game.ResourceProvider.GraphicsManager);
                // A live view of the texture cache. Each call of ids enumerates the textures
                // present at that moment and reads each one's OpenGL name, where 0 means no
                // texture is held.
                IEnumerable<Texture> textures = ((Dictionary<string, Texture>)App.Field(graphics, "_loadedTextures")).Values;
                Func<List<uint>> ids = () => textures.Select(texture => (uint)App.Field(texture, "_textureId")).ToList();
                Assert.All(app.Do(ids), id => Assert.NotEqual(0u, id));
                try
                {
                    // Freeing and reading happen in one main-thread call, so no frame can draw and
                    // reload a texture before the ids are read.
                    Assert.All(app.Do(() => { app.Activity.OnLowMemory(); return ids(); }), id => Assert.Equal(0u, id));
                    // The three memory figures are only checked to be whole numbers.
                    Assert.Matches(@"MemoryPressure: Memory Before=\d+, Memory After GC=\d+, Memory After Reduce=\d+", app.Log);
                    app.Frames(2);
                    // Two frames later, drawing has reloaded every cached texture, each with a
                    // non-zero id again.
                    Assert.All(app.Do(ids), id => Assert.NotEqual(0u, id));
                }
                finally
                {
                    // The reduction is shared by every texture: later tests load at full size.
                    typeof(Texture).GetField("_reductionFactor", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, 1);
                }
            }
        }

        [Fact]
        public void CloudSettings_StoredDocumentIsReadBackAndOfflineNothingIsDownloaded()
        {
            using (App app = new App())
            {
                // One experiment, Speed, with a single group Fast that holds the whole portion.
                const string cloud = "<CloudSettings><Experiments><Experiment Name=\"Speed\" Inactive=\"0\" Control=\"1\"><Group Name=\"Fast\" Portion=\"1\" /></Experiment></Experiments></CloudSettings>";
                Directory.CreateDirectory(Path.GetDirectoryName(app.GamePath("x")));
                // The settings file is written before Start, so the app finds this id, skin and
                // stored cloud document, as a returning player's app would.
                File.WriteAllText(app.GamePath("Settings.xml"), "<Settings><Id>abc</Id><Skin>Plain</Skin>" + cloud + "</Settings>");
                app.Start();
                StartScreen(app);

                object experiments = app.Do(() => App.Field(App.Field(app.Game.ResourceProvider.Settings, "<ExperimentManager>k__BackingField"), "_experiments"));
                // The experiment map is reached through two private members and must hold exactly
                // the stored Speed experiment.
                Assert.Equal(new[] { "Speed" }, ((System.Collections.IDictionary)experiments).Keys.Cast<string>());
                // After start the file still holds the experiment, so nothing during start
                // replaced the stored cloud document.
                Assert.Contains("<Experiment Name=\"Speed\"", File.ReadAllText(app.GamePath("Settings.xml")));
                Assert.DoesNotContain("Exception", app.Log);
            }
        }

        [Fact]
        public void OldData_ScoreFilesAreConvertedAndOldFilesRemovedAtStart()
        {
            using (App app = new App())
            {
                Directory.CreateDirectory(app.GamePath("Scores"));
                // Old score files are named by hex keys and hold a bare number. The migration
                // gives each one a new key in Scores.txt.
                File.WriteAllText(app.GamePath(Path.Combine("Scores", "062210ac33b13452b59b1ba097b80a00")), "1234");
                File.WriteAllText(app.GamePath(Path.Combine("Scores", "292714ff878e7bcb5531e3626d14084a")), "567");
                File.WriteAllText(app.GamePath("Log.txt"), "old log");
                File.WriteAllText(app.GamePath("Levels.xml"), "<Levels />");
                app.Start();
                app.WaitForLog("StartScreen: Skin=Plain");

                // Each line is the new key, a comma, and the old content. The file holding 1234
                // becomes the line starting a1937, and the one holding 567 becomes the line
                // starting 52076. Sorting removes any dependence on line order.
                Assert.Equal(new[] { "52076ced22d6382a0c215dba848603fb,567", "a193741923ed6d1215693afdc4ba7e7a,1234" },
                             File.ReadAllLines(app.GamePath("Scores.txt")).OrderBy(line => line));
                // The old folder, log file and levels file are gone by the time the start screen
                // has logged.
                Assert.False(Directory.Exists(app.GamePath("Scores")));
                Assert.False(File.Exists(app.GamePath("Log.txt")));
                Assert.False(File.Exists(app.GamePath("Levels.xml")));
            }
        }

        [Fact]
        public void FirebaseLogger_SendsOnlyEventsThatKeepItsNameAndParameterRules()
        {
            // Initialize is given null, with no context. The test then checks which names and
            // parameters LogEvent accepts.
            FirebaseLogger logger = new FirebaseLogger();
            FirebaseLogger.Initialize(null);
            string Of(int length) => new string('a', length);

            // A 32-character name, a 24-character parameter key and a 36-character value are all
            // accepted. One character more in any of them throws ArgumentOutOfRangeException, as
            // does an empty name, and a null name throws ArgumentNullException.
            logger.LogEvent(Of(32), new Dictionary<string, string> { { Of(24), Of(36) } });
            logger.LogEvent("Done_Board_1", null);
            Assert.Throws<ArgumentNullException>(() => logger.LogEvent(null, null));
            Assert.Throws<ArgumentOutOfRangeException>(() => logger.LogEvent("", null));
            Assert.Throws<ArgumentOutOfRangeException>(() => logger.LogEvent(Of(33), null));
            // A space or a hyphen is rejected with ArgumentException, while the underscores of
            // Done_Board_1 pass.
            Assert.Throws<ArgumentException>(() => logger.LogEvent("Memory Pressure", null));
            Assert.Throws<ArgumentException>(() => logger.LogEvent("Skin-Bright", null));
            Assert.Throws<ArgumentOutOfRangeException>(() => logger.LogEvent("Share_1", new Dictionary<string, string> { { Of(25), "" } }));
            Assert.Throws<ArgumentOutOfRangeException>(() => logger.LogEvent("Share_1", new Dictionary<string, string> { { "Stacktrace", Of(37) } }));
        }

        [Fact]
        public async Task DownloadManager_AnswersTheDocumentOrLogsTheFailureAndAnswersNull()
        {
            // Binding to port 0 lets the system choose a free port. The listener is stopped at
            // once so HttpListener can take the same port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            using (HttpListener server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                // Serve answers one request per call and re-arms itself, so both downloads below
                // are answered.
                server.BeginGetContext(Serve, server);
                List<string> lines = new List<string>();
                // Lines logged by the download reach the list through the first callback. The
                // second callback ignores its arguments.
                LocalLogger logger = new LocalLogger(lines.Add, (name, text) => { });

                // A 200 answer yields the body as text and logs nothing.
                Assert.Equal("<CloudSettings />", await DownloadManager.DownloadFile(logger, url + "settings.xml"));
                Assert.Empty(lines);

                Assert.Null(await DownloadManager.DownloadFile(logger, url + "missing.xml"));
                // A 404 answer yields null and exactly one logged line, which starts with the
                // status-code exception's message.
                Assert.StartsWith("Exception: Message=Response status code does not indicate success: 404", Assert.Single(lines));
            }

            void Serve(IAsyncResult result)
            {
                HttpListener server = (HttpListener)result.AsyncState;
                // Once the listener has stopped, as when the using block disposes it, a pending
                // callback returns without answering.
                if (!server.IsListening) return;
                HttpListenerContext context = server.EndGetContext(result);
                // The next wait starts before this request is answered, so a second request
                // arriving meanwhile is not missed.
                server.BeginGetContext(Serve, server);
                byte[] body = Encoding.UTF8.GetBytes("<CloudSettings />");
                // Only /settings.xml gets 200. Every other path gets 404 with the same body, which
                // the download must not return.
                context.Response.StatusCode = context.Request.Url.AbsolutePath == "/settings.xml" ? 200 : 404;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
