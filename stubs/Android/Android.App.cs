// Stand-in for Mono.Android's Android.App: activities run one inside the other in this process.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using OpenTK.Platform.Android;

namespace Android.App
{
    public class Activity : Context
    {
        private View _contentView;

        public Window Window { get; } = new Window();

        public Context BaseContext => this;

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            return true;
        }

        public void SetContentView(View view)
        {
            _contentView = view;
        }

        public void AddContentView(View view, ViewGroup.LayoutParams parameters)
        {
        }

        /// <summary>
        /// Every permission is reported granted here, whereas Android answers Denied for one the
        /// user has not granted.
        /// </summary>
        public Permission CheckSelfPermission(string permission)
        {
            return Permission.Granted;
        }

        /// <summary>
        /// Runs the new activity's OnCreate and OnResume before returning, where Android returns at
        /// once and starts the activity later.
        /// </summary>
        public void StartActivity(Type type)
        {
            Activity activity = (Activity)Activator.CreateInstance(type);
            activity.OnCreate(null);
            activity.OnResume();

            // Once the activity is resumed its content view's surface is ready. A game view's
            // OnLoad holds the frame loop until its window closes, which pauses the activity.
            (activity._contentView as AndroidGameView)?.OnLoad(EventArgs.Empty);
        }

        public void StartActivity(Intent intent)
        {
            // There is no browser or share sheet here, so the intent is only printed.
            Console.WriteLine("StartActivity: {0}", intent);
        }

        /// <summary>
        /// Reports Result.Ok with null data at once, where Android delivers the started activity's
        /// own result later.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            StartActivity(intent);
            OnActivityResult(requestCode, Result.Ok, null);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    public enum Result
    {
        Ok = -1
    }
}
