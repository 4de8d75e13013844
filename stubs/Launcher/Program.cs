// The start: does what Android does when the app's icon is tapped.
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Hardware;
using Dalrovo.ZoingAndroid;

namespace Launcher
{
    public static class Program
    {
        public static void Main()
        {
            Context.AssetsFolder = Path.Combine(AppContext.BaseDirectory, "Assets");
            Context.FilesFolder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".local", "share", "Zoing");

            // A phone held upright and tilted back a little, facing north: gravity along its y
            // axis, and the magnetic field pointing north (behind the screen) and down.
            Sensor.Report(SensorType.Accelerometer, 0f, 9.5f, 2.4f);
            Sensor.Report(SensorType.MagneticField, 0f, -40f, -20f);

            // The home screen starts the activity marked MainLauncher = true.
            new Activity().StartActivity(typeof(SplashActivity));
        }
    }
}
