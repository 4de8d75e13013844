// Stand-in for Xamarin's OpenTK.Platform.Android.AndroidGameView: a desktop OpenTK GameWindow of a phone's size.
using System;
using System.Runtime.InteropServices;
using Android.App;
using Android.Content;
using Android.Views;
using OpenTK.Graphics;
using OpenTK.Input;

namespace OpenTK.Platform.Android
{
    /// <summary>
    /// Run() opens the window and holds the frame loop until the window closes. A mouse press,
    /// drag and release is a touch; Escape (the Home button) closes the window, and closing it
    /// pauses the activity.
    /// </summary>
    public class AndroidGameView : View
    {
        private GameWindow _window;
        private bool _paused;
        private bool _touching;

        static AndroidGameView()
        {
            // .NET does not read OpenTK's dll.config, so its Linux library names are mapped here as
            // that file maps them.
            NativeLibrary.SetDllImportResolver(typeof(GameWindow).Assembly, (name, assembly, path) =>
                name == "libX11" || name == "libXi" ? NativeLibrary.Load(name + ".so.6") : name == "opengl32.dll" ? NativeLibrary.Load("libGL.so.1") : IntPtr.Zero);
        }

        public AndroidGameView(Context context)
            : base(context)
        {
        }

        public GLVersion ContextRenderingApi { get; set; }

        public virtual int Width => 540;

        public virtual int Height => 960;

        protected internal virtual void OnLoad(EventArgs e)
        {
        }

        protected virtual void OnRenderFrame(FrameEventArgs e)
        {
        }

        public virtual void Pause()
        {
            _paused = true;
        }

        public virtual void Resume()
        {
            _paused = false;
        }

        public void SwapBuffers()
        {
            _window.SwapBuffers();
        }

        public virtual void Run()
        {
            using (_window = new GameWindow(Width, Height, GraphicsMode.Default, Context.GetType().Namespace))
            {
                _window.RenderFrame += (sender, e) =>
                {
                    RunPostedActions();
                    if (!_paused)
                    {
                        OnRenderFrame(e);
                    }
                };
                _window.MouseDown += (sender, e) =>
                {
                    _touching = true;
                    OnTouchEvent(new MotionEvent(MotionEventActions.Down, e.X, e.Y));
                };
                _window.MouseMove += (sender, e) =>
                {
                    if (_touching)
                    {
                        OnTouchEvent(new MotionEvent(MotionEventActions.Move, e.X, e.Y));
                    }
                };
                _window.MouseUp += (sender, e) =>
                {
                    _touching = false;
                    OnTouchEvent(new MotionEvent(MotionEventActions.Up, e.X, e.Y));
                };
                _window.KeyDown += (sender, e) =>
                {
                    if (e.Key == Key.Escape)
                    {
                        _window.Close();
                    }
                };
                _window.Closing += (sender, e) => ((Activity)Context).OnPause();

                _window.Run(60, 60);
            }
        }
    }
}
