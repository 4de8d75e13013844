/*
 * Hosts the game view in a full-screen portrait activity and derives a device orientation from the
 * accelerometer and magnetic field, which the view reads through a delegate. Sensors are
 * registered on resume and unregistered on pause, together with resuming and pausing the view.
 * Permission requests and activities started for a result keep their callbacks in dictionaries
 * keyed by request code. The matching Android callback looks them up and removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Views;

using Dalrovo.MediaFramework.Device;
using Dalrovo.Zoing;

namespace Dalrovo.ZoingAndroid
{
    /// <summary>
    /// Handles keyboard, orientation and screen size changes itself, so rotation does not recreate
    /// the activity and the GL view. The intent filter opens the activity for view intents with the
    /// launch scheme.
    /// </summary>
    [Activity(MainLauncher = false,
              LaunchMode = LaunchMode.SingleTop,
              ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize,
              ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "launch", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable })]
    public class MainActivity : Activity, ISensorEventListener
    {
        private GLView _view;

        private Sensor _accelerometer;
        private Sensor _magneticField;

        // Latest three-axis readings; both start as zeros until the first event from each sensor
        // arrives.
        private float[] _mostRecentAccelerometer;
        private float[] _mostRecentMagneticField;

        // Last orientation that fell inside one of the bands in OnSensorChanged; any other
        // position leaves it unchanged.
        private Orientation _orientation;

        private readonly Dictionary<ActivityType, Action<Intent, Result>> _activityCompletedActions = new Dictionary<ActivityType, Action<Intent, Result>>();
        private readonly Dictionary<PermissionRequestType, Action> _permissionGrantedActions = new Dictionary<PermissionRequestType, Action>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SensorManager sensorManager = (SensorManager)GetSystemService(SensorService);
            _accelerometer = sensorManager.GetDefaultSensor(SensorType.Accelerometer);
            _mostRecentAccelerometer = new float[3];
            _magneticField = sensorManager.GetDefaultSensor(SensorType.MagneticField);
            _mostRecentMagneticField = new float[3];

            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            // Offline mode lets the screen turn off; otherwise it is kept on.
            if (!Constants.HasMode(RunModes.OfflineMode))
            {
                Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            }

            // Initialized before the GL view, whose game view may create a FirebaseLogger.
            FirebaseLogger.Initialize(this);

            _view = new GLView(this, () => _orientation);
            SetContentView(_view);
        }

        // Returns true when writing is already allowed, including every version before API 23.
        // Otherwise it stores action, asks the user and returns false, and action runs later only
        // if the request is granted. A second request before the answer replaces the stored
        // action.
        public bool CheckWriteExternalStoragePermissionGranted(Action action)
        {
            if ((int)Build.VERSION.SdkInt < 23)
            {
                return true;
            }

            if (CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) == Android.Content.PM.Permission.Granted)
            {
                return true;
            }

            _permissionGrantedActions[PermissionRequestType.WriteExternalStorage] = action;
            Android.Support.V4.App.ActivityCompat.RequestPermissions(this, new[] { Android.Manifest.Permission.WriteExternalStorage }, (int)PermissionRequestType.WriteExternalStorage);

            return false;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Only the first result is checked, since each request asks for one permission. The
            // stored action is removed whether or not it was granted.
            if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
            {
                if (_permissionGrantedActions.TryGetValue((PermissionRequestType)requestCode, out Action action))
                {
                    action();
                }
            }

            _permissionGrantedActions.Remove((PermissionRequestType)requestCode);
        }

        public void StartActivity(ActivityType type, Intent intent, Action<Intent, Result> callback)
        {
            // One callback per type; starting the same type again before a result replaces the
            // earlier callback.
            _activityCompletedActions[type] = callback;
            StartActivityForResult(intent, (int)type);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (_activityCompletedActions.TryGetValue((ActivityType)requestCode, out Action<Intent, Result> callback))
            {
                // Removed before running, so each callback fires at most once.
                _activityCompletedActions.Remove((ActivityType)requestCode);
                callback(data, resultCode);
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            // The sensors are listened to only while the activity is in front.
            ((SensorManager)GetSystemService(SensorService)).UnregisterListener(this);
            _view.Pause();
        }

        protected override void OnResume()
        {
            base.OnResume();

            SensorManager sensorManager = (SensorManager)GetSystemService(SensorService);
            sensorManager.RegisterListener(this, _accelerometer, SensorDelay.Normal);
            sensorManager.RegisterListener(this, _magneticField, SensorDelay.Normal);
            _view.Resume();
        }

        public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus status)
        {
        }

        public void OnSensorChanged(SensorEvent e)
        {
            if (e.Sensor == _accelerometer)
            {
                _mostRecentAccelerometer = e.Values.ToArray();
            }
            else if (e.Sensor == _magneticField)
            {
                _mostRecentMagneticField = e.Values.ToArray();
            }
            else
            {
                // Events from any other sensor leave the orientation unchanged.
                return;
            }

            float[] rotationMatrix = new float[9];
            // Combines the latest reading of each sensor, so every event recomputes the
            // orientation even if the other sensor has not updated.
            SensorManager.GetRotationMatrix(rotationMatrix, null, _mostRecentAccelerometer, _mostRecentMagneticField);

            float[] orientation = new float[3];
            SensorManager.GetOrientation(rotationMatrix, orientation);

            // Converts radians to degrees: -1.2 radians gives about -68.8, which falls in the -90
            // to -50 band and selects Landscape.
            float pitch = ((orientation[1] * 360) / (2 * (float)Math.PI));
            float roll = ((orientation[2] * 360) / (2 * (float)Math.PI));

            // The bands are separated by gaps, such as pitch 25 to 50, where the previous
            // orientation is kept.
            if (pitch > -25 && pitch < 25)
            {
                // A roll near -90 while the device is held level in pitch means the left edge is
                // down. A roll near +90 means the right edge is down.
                if (roll > -140 && roll < -40)
                {
                    _orientation = Orientation.LandscapeLeft;
                }
                else if (roll > 40 && roll < 140)
                {
                    _orientation = Orientation.PortraitFlipped;
                }
            }
            else if (pitch > -90 && pitch < -50)
            {
                _orientation = Orientation.Landscape;
            }
            else if (pitch > 50 && pitch < 90)
            {
                _orientation = Orientation.LandscapeFlipped;
            }
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();

            _view.ReduceMemoryUsage();
        }

        // The values are used as request codes and turned back into enum values in the result
        // callbacks.
        private enum PermissionRequestType
        {
            WriteExternalStorage = 1
        }

        public enum ActivityType
        {
            ShareViaActionSend = 1
        }
    }
}
