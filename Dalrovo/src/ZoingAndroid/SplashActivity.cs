/*
 * Launcher activity shown with the splash theme, which at once starts MainActivity; NoHistory
 * keeps it off the back stack, so Back from MainActivity does not return here.
 */
using Android.App;
using Android.OS;
using Android.Content.PM;
using Android.Content.Res;
using Android.Content;

namespace Dalrovo.ZoingAndroid
{
    [Activity(Theme = "@style/Theme.Splash", ConfigurationChanges=ConfigChanges.Orientation | ConfigChanges.KeyboardHidden, LaunchMode = LaunchMode.SingleTop, MainLauncher = true, NoHistory = true, ScreenOrientation=ScreenOrientation.Portrait)]
    public class SplashActivity : Activity
    {
        public SplashActivity()
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            StartActivity(typeof (MainActivity));
        }
    }
}
