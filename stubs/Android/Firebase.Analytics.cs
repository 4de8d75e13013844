// Stand-in for Firebase Analytics: events are dropped.
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics
    {
        private static readonly FirebaseAnalytics _Instance = new FirebaseAnalytics();

        public static FirebaseAnalytics GetInstance(Context context)
        {
            return _Instance;
        }

        public void LogEvent(string name, Bundle parameters)
        {
        }
    }
}
