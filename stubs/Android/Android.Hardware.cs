// Stand-in for Mono.Android's Android.Hardware: sensors that report what they are given, and SensorManager's rotation math.
using System;
using System.Collections.Generic;
using Android.Views;

namespace Android.Hardware
{
    public interface ISensorEventListener
    {
        void OnAccuracyChanged(Sensor sensor, SensorStatus status);
        void OnSensorChanged(SensorEvent e);
    }

    public class Sensor
    {
        private static readonly Dictionary<SensorType, Sensor> _Sensors = new Dictionary<SensorType, Sensor>();

        private Sensor()
        {
        }

        internal List<ISensorEventListener> Listeners { get; } = new List<ISensorEventListener>();

        internal float[] Values { get; private set; }

        internal static Sensor Get(SensorType type)
        {
            if (!_Sensors.TryGetValue(type, out Sensor sensor))
            {
                sensor = _Sensors[type] = new Sensor();
            }
            return sensor;
        }

        /// <summary>
        /// Gives the sensor of this type a new reading, which its listeners then receive on the
        /// main thread, and which a listener registered later receives first.
        /// </summary>
        public static void Report(SensorType type, params float[] values)
        {
            Sensor sensor = Get(type);
            sensor.Values = values;
            foreach (ISensorEventListener listener in sensor.Listeners)
            {
                sensor.Deliver(listener);
            }
        }

        internal void Deliver(ISensorEventListener listener)
        {
            SensorEvent e = new SensorEvent(this, Values);
            View.PostToMainThread(() => listener.OnSensorChanged(e));
        }
    }

    public class SensorEvent
    {
        internal SensorEvent(Sensor sensor, float[] values)
        {
            Sensor = sensor;
            Values = values;
        }

        public Sensor Sensor { get; }
        public IList<float> Values { get; }
    }

    public class SensorManager
    {
        public Sensor GetDefaultSensor(SensorType type)
        {
            return Sensor.Get(type);
        }

        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay samplingPeriod)
        {
            sensor.Listeners.Add(listener);
            if (sensor.Values != null)
            {
                sensor.Deliver(listener);
            }
            return true;
        }

        public void UnregisterListener(ISensorEventListener listener)
        {
            foreach (SensorType type in Enum.GetValues<SensorType>())
            {
                Sensor.Get(type).Listeners.Remove(listener);
            }
        }

        /// <summary>
        /// The rows of R are the device's east, north and up axes: up is the gravity, east is
        /// square to both the magnetic field and up, and north completes the two. Fails when the
        /// gravity is too weak (free fall) or the field is (almost) parallel to it. I is not computed.
        /// </summary>
        public static bool GetRotationMatrix(float[] R, float[] I, float[] gravity, float[] geomagnetic)
        {
            float[] up = Normalize(gravity);
            float[] east = Normalize(Cross(geomagnetic, gravity));
            if (up == null || east == null)
            {
                return false;
            }

            east.CopyTo(R, 0);
            Cross(up, east).CopyTo(R, 3);
            up.CopyTo(R, 6);
            return true;
        }

        private static float[] Cross(float[] a, float[] b)
        {
            return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
        }

        private static float[] Normalize(float[] v)
        {
            float length = (float)Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
            return length < 1 ? null : new[] { v[0] / length, v[1] / length, v[2] / length };
        }

        /// <summary>
        /// Azimuth, pitch and roll in radians from a 3x3 rotation matrix: the turn about the up
        /// axis, the tilt of the device's y axis, and the tilt of its x axis.
        /// </summary>
        public static float[] GetOrientation(float[] R, float[] values)
        {
            values[0] = (float)Math.Atan2(R[1], R[4]);
            values[1] = (float)Math.Asin(-R[7]);
            values[2] = (float)Math.Atan2(-R[6], R[8]);
            return values;
        }
    }

    public enum SensorDelay
    {
        Normal = 3
    }

    public enum SensorStatus
    {
    }

    public enum SensorType
    {
        Accelerometer = 1,
        MagneticField = 2
    }
}
