// Stand-in for Mono.Android's Android.Views: views, touch events, the window, and the main thread's queue of posted actions.
using System;
using System.Collections.Concurrent;
using Android.Content;
using Android.Content.Res;

namespace Android.Views
{
    public class View
    {
        // Actions posted to the main thread, which runs them at the start of every frame.
        private static readonly ConcurrentQueue<Action> _MainThreadActions = new ConcurrentQueue<Action>();

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Resources Resources { get; } = new Resources();

        /// <summary>
        /// Both are only stored; setting them hides nothing, unlike Android.
        /// </summary>
        public StatusBarVisibility SystemUiVisibility { get; set; }

        public ViewStates Visibility { get; set; }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        /// <summary>
        /// The action runs only when an AndroidGameView's frame calls RunPostedActions, not on a
        /// looper as on Android.
        /// </summary>
        public bool Post(Action action)
        {
            PostToMainThread(action);
            return true;
        }

        internal static void PostToMainThread(Action action)
        {
            _MainThreadActions.Enqueue(action);
        }

        internal static void RunPostedActions()
        {
            while (_MainThreadActions.TryDequeue(out Action action))
            {
                action();
            }
        }
    }

    public abstract class ViewGroup : View
    {
        protected ViewGroup(Context context)
            : base(context)
        {
        }

        public class LayoutParams
        {
        }
    }

    public class Window
    {
        // The flags only matter to a phone's window manager.
        public void AddFlags(WindowManagerFlags flags)
        {
        }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
        }
    }

    public class MotionEvent
    {
        private readonly float _x;
        private readonly float _y;

        internal MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            _x = x;
            _y = y;
        }

        public MotionEventActions Action { get; }

        public float GetX()
        {
            return _x;
        }

        public float GetY()
        {
            return _y;
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2
    }

    public enum StatusBarVisibility
    {
    }

    [Flags]
    public enum SystemUiFlags
    {
        LowProfile = 0x1,
        HideNavigation = 0x2,
        Fullscreen = 0x4,
        LayoutStable = 0x100,
        LayoutHideNavigation = 0x200,
        LayoutFullscreen = 0x400,
        ImmersiveSticky = 0x1000
    }

    public enum ViewStates
    {
        Visible = 0,
        Gone = 8
    }

    public enum WindowFeatures
    {
        NoTitle = 1
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400
    }
}
