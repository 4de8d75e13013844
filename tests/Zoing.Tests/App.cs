using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Hardware;
using Android.Views;
using Dalrovo.ZoingAndroid;
using OpenTK;
using Xunit;

// The game runs one window at a time on the stand-in's single main thread queue.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zoing.Tests
{
    /// <summary>
    /// Starts the app on its own thread as a new install (a fresh HOME), with the console captured,
    /// and lets a test run actions on the app's main thread between frames.
    /// </summary>
    public sealed class App : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _log = new StringWriter();
        private readonly TextWriter _synchronizedLog;
        private Thread _thread;

        public App(string home = null)
        {
            Home = home ?? Directory.CreateTempSubdirectory("zoing").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
            Context.AssetsFolder = Path.Combine(AppContext.BaseDirectory, "Assets");
            Context.FilesFolder = Path.Combine(Home, ".local", "share", "Zoing");
            _synchronizedLog = TextWriter.Synchronized(_log);
            Console.SetOut(_synchronizedLog);
        }

        public string Home { get; }

        /// <summary>The console so far, read under the lock the app's writes take, so a write cannot change it mid-read.</summary>
        public string Log { get { lock (_synchronizedLog) return _log.ToString(); } }

        /// <summary>The resumed MainActivity: it listens to the sensors from its resume until its pause.</summary>
        public MainActivity Activity => Sensor.Get(SensorType.Accelerometer).Listeners.OfType<MainActivity>().LastOrDefault();

        public GLView View => (GLView)Field(Activity, "_view");

        public Dalrovo.Zoing.View Game => (Dalrovo.Zoing.View)Field(View, "_view");

        public string GamePath(string name) => Path.Combine(Context.FilesFolder, "Zoing Files", name);

        /// <summary>A field or property of any visibility, of the object's type or a base type.</summary>
        public static object Field(object owner, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            for (Type type = owner.GetType(); ; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, flags);
                if (field != null) return field.GetValue(owner);
                PropertyInfo property = type.GetProperty(name, flags);
                if (property != null) return property.GetValue(owner);
            }
        }

        /// <summary>Starts the app as the Launcher does and waits for its game view.</summary>
        public App Start()
        {
            MainActivity before = Activity;
            _thread = new Thread(() => new Activity().StartActivity(typeof(SplashActivity)));
            _thread.Start();
            WaitFor(() => Activity != before && Activity != null && Field(Activity, "_view") != null && Game != null);
            return this;
        }

        /// <summary>Runs the function on the app's main thread at the start of the next frame.</summary>
        public T Do<T>(Func<T> function)
        {
            T result = default;
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Android.Views.View.PostToMainThread(() =>
                {
                    try { result = function(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "the main thread did not run the action");
            }
            if (error != null) throw new TargetInvocationException(error);
            return result;
        }

        public void Do(Action action) => Do(() => { action(); return 0; });

        /// <summary>Lets the given number of frames pass.</summary>
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++) Do(() => { });
        }

        public void WaitFor(Func<bool> condition, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting; log:\n" + Log);
                Thread.Sleep(50);
            }
        }

        public void WaitForLog(string text, int seconds = 60) => WaitFor(() => Log.Contains(text), seconds);

        /// <summary>A touch in window pixels: down, moves along the way, up.</summary>
        public void Touch(float x, float y, float toX = float.NaN, float toY = float.NaN)
        {
            toX = float.IsNaN(toX) ? x : toX;
            toY = float.IsNaN(toY) ? y : toY;
            Do(() => View.OnTouchEvent(new MotionEvent(MotionEventActions.Down, x, y)));
            for (int i = 1; i <= 4; i++)
            {
                float part = i / 4f;
                Do(() => View.OnTouchEvent(new MotionEvent(MotionEventActions.Move, x + (toX - x) * part, y + (toY - y) * part)));
            }
            Do(() => View.OnTouchEvent(new MotionEvent(MotionEventActions.Up, toX, toY)));
        }

        /// <summary>Closes the window as the user leaves the app: the activity pauses and the loop ends.</summary>
        public void Close()
        {
            if (_thread == null) return;
            Do(() => ((GameWindow)Field(View, "_window")).Close());
            Assert.True(_thread.Join(TimeSpan.FromSeconds(30)), "the app did not end");
            _thread = null;
        }

        public void Dispose()
        {
            Close();
            Console.SetOut(_console);
        }
    }
}
