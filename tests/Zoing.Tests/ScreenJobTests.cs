/*
 * Drives start-screen controls, tutorials, sharing and asset rendering by touching the window
 * where widgets are. Bounds turns a widget's board rectangle into window coordinates by converting
 * two corners with BoardToScreen, and Tap touches its centre. StartScreenReady waits for the start
 * screen in Main with its navigation elements shown; every test but the asset one starts there.
 * Results are checked through Settings.xml, log lines, fields read with App.Field and the sound
 * pool's last stream id. CreateView rebuilds the game view from GLView's non-public factory
 * methods so an asset type and image saver can be passed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Dalrovo.Infrastructure.IO;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Audio;
using Dalrovo.MediaFramework.Device;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing;
using Dalrovo.Zoing.GameUI;
using Dalrovo.Zoing.Levels;
using Dalrovo.Zoing.Screens;
using Dalrovo.Zoing.UI;
using Dalrovo.ZoingAndroid;
using Xunit;

namespace Zoing.Tests
{
    /// <summary>
    /// The start screen's buttons, the tutorials, sharing a result and the asset images, each
    /// driven by taps on the window as the player gives them.
    /// </summary>
    public class ScreenJobTests
    {
        [Fact]
        public void LevelFilter_ShowsOnlyMatchingLevelsAndIsRemembered()
        {
            using (App app = StartScreenReady())
            {
                // Level 1 was finished within its gate before, so it is no longer locked.
                app.Do(() => app.Game.ResourceProvider.LevelManager.GetLevel(1).Score = 60);
                Assert.Contains(1, CarouselLevels(app));

                // The right half of the filter steps forward from All to Locked.
                Rectangle filter = Bounds(app, "_filter");
                // Right minus a quarter of the width is three quarters across the filter, inside
                // its right half.
                app.Touch(filter.Right - filter.Width / 4, filter.Center.Y);

                app.WaitFor(() => !CarouselLevels(app).Contains(1));
                // Every row left on the carousel must belong to a locked level.
                Assert.All(CarouselLevels(app), number => Assert.Equal(Status.Locked, app.Game.ResourceProvider.LevelManager.GetLevel(number).Status));
                Assert.Contains("<LevelFilter>Locked</LevelFilter>", File.ReadAllText(app.GamePath("Settings.xml")));
            }
        }

        [Fact]
        public void Skin_SwitchesToTheNextRebuildsTheStartScreenAndIsRemembered()
        {
            using (App app = StartScreenReady())
            {
                // The screen is kept so the rebuilt start screen can be told apart from it.
                BoardScreen before = app.Do(() => Screen(app));
                Tap(app, "_skinPreview");

                app.WaitForLog("StartScreen: Skin=Bright");
                Assert.Contains("Skin_Bright", app.Log);
                Assert.True(app.Do(() => Screen(app) is StartScreen && Screen(app) != before));
                Assert.Contains("<Skin>Bright</Skin>", File.ReadAllText(app.GamePath("Settings.xml")));
            }
        }

        [Fact]
        public void Mute_SilencesEverySoundUntilTappedAgainAndIsRemembered()
        {
            using (App app = StartScreenReady())
            {
                // The ships' bounces on the start screen play their samples.
                int played = Streams(app);
                app.WaitFor(() => Streams(app) > played);

                Tap(app, "_speaker");
                Assert.Contains("<Mute>true</Mute>", File.ReadAllText(app.GamePath("Settings.xml")));
                played = Streams(app);
                // 180 frames with no new stream show that muting silenced the bounces.
                app.Frames(180);
                Assert.Equal(played, Streams(app));

                // A different widget than the one tapped to mute turns the sound back on.
                Tap(app, "_speakerSound");
                Assert.Contains("<Mute>false</Mute>", File.ReadAllText(app.GamePath("Settings.xml")));
                app.WaitFor(() => Streams(app) > played);
            }
        }

        [Fact]
        public void Help_OpensTheTutorialsWhoseFingerSolvesEachAndNextGoesOn()
        {
            using (App app = StartScreenReady())
            {
                Tap(app, "_help");
                app.WaitForLog("Tutorial_1:");

                // Nobody touches the board: the animated finger draws the mirror that wins it.
                app.WaitFor(() => app.Do(() => Screen(app) is Tutorial tutorial && App.Field(tutorial, "_checkmark") != null));
                // The tutorial's own finger wins it, so all goals are achieved with no touch from
                // the test.
                Assert.True(app.Do(() => ((Tutorial)Screen(app)).AchievedAllGoals));

                Tap(app, "_checkmark");
                app.WaitForLog("Tutorial_2:");
            }
        }

        [Fact]
        public void Website_OpensTheGamesWebPage()
        {
            using (App app = StartScreenReady())
            {
                // The tap must start an activity with a VIEW intent, and the game must log the
                // action.
                Tap(app, "_website");

                app.WaitForLog("StartActivity: android.intent.action.VIEW http://www.game-studio.example/zoing");
                Assert.Contains("OpenWebsite", app.Log);
            }
        }

        [Fact]
        public void Share_StoresTheScreenshotWithTheBannerOpensTheChooserLogsAndRemovesIt()
        {
            using (App app = StartScreenReady())
            {
                // Level 1 plays itself once started: its hero passes both goals.
                Point level = app.Do(() =>
                {
                    // GetLevelPosition gives level 1's place on the carousel in board units,
                    // turned into window pixels for the touch.
                    object selector = App.Field(Screen(app), "_levelSelector");
                    return Screen(app).BoardToScreen(((LevelSelector)selector).GetLevelPosition(app.Game.ResourceProvider.LevelManager.GetLevel(1)));
                });
                app.Touch(level.X, level.Y);
                app.WaitForLog("Board_1:");
                // The share button exists only once the level is finished and its summary is up.
                app.WaitFor(() => app.Do(() => Screen(app) is Board board && App.Field(board, "_scoreSummary") is ScoreSummary summary && App.Field(summary, "_share") != null));

                Rectangle share = app.Do(() => ((ControllableWidget)App.Field(App.Field(Screen(app), "_scoreSummary"), "_share")).Bounds.Value);
                Point tap = app.Do(() => Screen(app).BoardToScreen(share.Center));
                app.Touch(tap.X, tap.Y);

                app.WaitForLog("Share_1: ShareActivity=unknown, ShareCompleted=True");
                Assert.Contains("android.intent.action.CHOOSER android.intent.extra.TITLE=[Share Zoing level]", app.Log);
                Assert.Contains("android.intent.extra.STREAM=[content://media/external/images/media/", app.Log);
                // The joined screenshot is a task on the board; its result is the image that was
                // shared.
                Image shared = app.Do(() => ((System.Threading.Tasks.Task<Image>)App.Field(Screen(app), "_joinedScreenshot")).Result);
                Assert.Equal(540, shared.Width);
                // The 540-pixel width matches the rendered screen; extra height beyond 960 is the
                // banner.
                Assert.True(shared.Height > 960, "the banner is joined to the screenshot");
                // No media store row titled "Zoing Level" may remain after the share.
                Assert.False(app.Do(() => app.Activity.BaseContext.ContentResolver.Query(Android.Provider.MediaStore.Images.Media.ExternalContentUri,
                    new[] { "_id" }, "title = ?", new[] { "Zoing Level" }, null).MoveToFirst()), "the picture is removed after the share");
            }
        }

        [Fact]
        public void ShareBanner_StandsAboveTheHoldersTopHoweverThePhoneIsHeld()
        {
            using (App app = StartScreenReady())
            {
                PlayJobTests.TapLevel(app, app.Do(() => (StartScreen)Screen(app)), 1);
                app.WaitFor(() => app.Do(() => Screen(app) is Board));
                Board board = app.Do(() => (Board)Screen(app));
                // AddBanner is a private instance method, reached through reflection.
                MethodInfo addBanner = typeof(Board).GetMethod("AddBanner", BindingFlags.Instance | BindingFlags.NonPublic);

                // A 4x6 screenshot of 5s, with a 7 (at x + 4y) on the edge opposite to down: the
                // holder's top.
                foreach ((Direction down, int marked) in new[] { (Direction.Down, 1), (Direction.Up, 21), (Direction.Left, 7), (Direction.Right, 4) })
                {
                    // Pixel index is x + 4y: 1 is (1,0) on the top edge for Down, 21 is (1,5) on
                    // the bottom for Up, 7 is (3,1) on the right for Left, 4 is (0,1) on the left
                    // for Right.
                    int[] pixels = Enumerable.Repeat(5, 24).ToArray();
                    pixels[marked] = 7;
                    Image screenshot = new Image(4, 6);
                    Marshal.Copy(pixels, 0, screenshot.Buffer, 24);

                    Image shared = (Image)addBanner.Invoke(board, new object[] { screenshot, down });
                    // For Left and Right the image comes back turned, so the screenshot's 4-pixel
                    // width becomes its height; the remaining rows are the banner.
                    int bannerRows = shared.Height - (down == Direction.Up || down == Direction.Down ? 6 : 4);
                    pixels = new int[shared.Width * shared.Height];
                    Marshal.Copy(shared.Buffer, pixels, 0, pixels.Length);
                    Assert.True(bannerRows > 0);
                    // None of the banner rows may hold screenshot colours.
                    Assert.DoesNotContain(pixels.Take(bannerRows * shared.Width), p => p == 5 || p == 7);
                    // The first 7 must sit in the first row below the banner, so the holder's top
                    // edge is turned to the top.
                    Assert.Equal(bannerRows, Array.IndexOf(pixels, 7) / shared.Width);
                }
            }
        }

        [Theory]
        [InlineData("Icon")]
        [InlineData("Launch")]
        [InlineData("ScreenshotStartScreen")]
        public void AssetImages_TheScreenIsRenderedAndHandedToTheImageSaver(string kind)
        {
            using (App app = new App().Start())
            {
                // The asset type is read by name from AssetType's static members.
                AssetType assetType = (AssetType)typeof(AssetType).GetField(kind).GetValue(null);
                Image saved = null;
                // Swapping GLView's _view for one built for the asset makes the game render it and
                // hand the image to the lambda.
                app.Do(() => SetField(app.View, "_view", CreateView(app, assetType, image => saved = image)));

                app.WaitFor(() => saved != null, 30);
                Assert.Equal(540, saved.Width);
                Assert.Equal(960, saved.Height);
                // More than one distinct pixel value shows something was drawn.
                Assert.True(Colours(saved) > 1, "the screen is drawn in the image");
            }
        }

        private static App StartScreenReady()
        {
            App app = new App().Start();
            // The navigation elements being present means the start screen's buttons can be
            // tapped.
            app.WaitFor(() => app.Do(() => Screen(app) is StartScreen screen && screen.State == ScreenState.Main
                && ((IEnumerable<Widget>)App.Field(screen, "_navigationElements")).Any()));
            return app;
        }

        /// <summary>The screen the ScreenManager shows; read it on the main thread.</summary>
        private static BoardScreen Screen(App app) => (BoardScreen)App.Field(App.Field(app.Game, "_screenManager"), "_screen");

        private static Rectangle Bounds(App app, string widget) => app.Do(() =>
        {
            Rectangle bounds = ((ControllableWidget)App.Field(Screen(app), widget)).Bounds.Value;
            Point origin = Screen(app).BoardToScreen(bounds.Origin);
            // The far corner is the origin plus the size; converting both corners and taking their
            // difference gives the size in window pixels.
            Point corner = Screen(app).BoardToScreen(bounds.Origin + bounds.Size.ToPoint());
            return new Rectangle(origin, (corner - origin).ToSize());
        });

        private static void Tap(App app, string widget)
        {
            Point center = Bounds(app, widget).Center;
            app.Touch(center.X, center.Y);
        }

        private static List<int> CarouselLevels(App app) => app.Do(() =>
        {
            object rows = App.Field(App.Field(Screen(app), "_levelSelector"), "_visibleRows");
            // The rows are read as a plain IEnumerable and cast, and each one's Level number is
            // taken.
            return ((System.Collections.IEnumerable)rows).Cast<object>().Select(row => ((Level)App.Field(row, "Level")).Number).ToList();
        });

        /// <summary>Streams the sound pool stand-in has started.</summary>
        private static int Streams(App app) => app.Do(() => (int)App.Field(App.Field(App.Field(app.View, "_audioManager"), "_soundPool"), "_lastStreamId"));

        private static int Colours(Image image)
        {
            // Pixels are copied out of the image buffer as ints, one per pixel, and distinct
            // values are counted.
            int[] pixels = new int[image.Width * image.Height];
            System.Runtime.InteropServices.Marshal.Copy(image.Buffer, pixels, 0, pixels.Length);
            return pixels.Distinct().Count();
        }

        /// <summary>Builds the game view as GLView.CreateView does, but for an asset and its saver.</summary>
        private static Dalrovo.Zoing.View CreateView(App app, AssetType assetType, Action<Image> imageSaver)
        {
            GLView view = app.View;
            // Logger lines go to the console; its second callback is ignored.
            ZoingLogger logger = new LocalLogger(Console.WriteLine, (name, text) => { });
            FileManager fileManager = (FileManager)Call(view, "CreateFileManager");
            Settings settings = (Settings)Call(view, "CreateSettings", fileManager, logger);
            AndroidAudioManager audioManager = new AndroidAudioManager(app.Activity, () => settings.Mute);
            // The graphics manager is made by AndroidGraphicsManager's static CreateInstance,
            // found by type name in GLView's assembly.
            return new Dalrovo.Zoing.View(view.Width, view.Height, logger, fileManager, settings, url => { }, Thread.Sleep,
                (Func<Orientation>)App.Field(view, "_orientationProvider"), (AdManager)Call(view, "CreateAdManager"), audioManager,
                sample => (AudioSample)Call(view, "GetAudioSample", audioManager, settings, sample),
                (GraphicsManager)typeof(GLView).Assembly.GetType("Dalrovo.ZoingAndroid.AndroidGraphicsManager").GetMethod("CreateInstance").Invoke(null, new object[] { view.Context, settings }), (LevelManager)Call(view, "CreateLevelManager", fileManager),
                assetType, imageSaver, info => { });
        }

        /// <summary>
        /// Finds a non-public instance method by name and invokes it; if no such method exists,
        /// GetMethod returns null and the call throws.
        /// </summary>
        private static object Call(object owner, string name, params object[] arguments) =>
            owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, arguments);

        /// <summary>
        /// Sets a non-public instance field by name; a missing field makes GetField return null and
        /// the call throw.
        /// </summary>
        private static void SetField(object owner, string name, object value) =>
            owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(owner, value);
    }
}
