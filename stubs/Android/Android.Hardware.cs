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

        /// <summary>
        /// Android's formula: the east vector is geomagnetic x gravity, north is gravity x east,
        /// both normalised, and they form the rows of R with the normalised gravity. Fails when the
        /// device is close to free fall or the field is (almost) parallel to gravity.
        /// </summary>
        public static bool GetRotationMatrix(float[] R, float[] I, float[] gravity, float[] geomagnetic)
        {
            float ax = gravity[0], ay = gravity[1], az = gravity[2];
            float normsqA = ax * ax + ay * ay + az * az;
            const float g = 9.81f;
            const float freeFallGravitySquared = 0.01f * g * g;
            if (normsqA < freeFallGravitySquared)
            {
                return false;
            }

            float ex = geomagnetic[0], ey = geomagnetic[1], ez = geomagnetic[2];
            float hx = ey * az - ez * ay;
            float hy = ez * ax - ex * az;
            float hz = ex * ay - ey * ax;
            float normH = (float)Math.Sqrt(hx * hx + hy * hy + hz * hz);
            if (normH < 0.1f)
            {
                return false;
            }

            float invH = 1.0f / normH;
            hx *= invH;
            hy *= invH;
            hz *= invH;
            float invA = 1.0f / (float)Math.Sqrt(normsqA);
            ax *= invA;
            ay *= invA;
            az *= invA;
            float mx = ay * hz - az * hy;
            float my = az * hx - ax * hz;
            float mz = ax * hy - ay * hx;

            if (R != null)
            {
                SetMatrix(R, hx, hy, hz, mx, my, mz, ax, ay, az);
            }

            if (I != null)
            {
                // The inclination matrix rotates the geomagnetic vector into the world frame.
                float invE = 1.0f / (float)Math.Sqrt(ex * ex + ey * ey + ez * ez);
                float c = (ex * mx + ey * my + ez * mz) * invE;
                float s = (ex * ax + ey * ay + ez * az) * invE;
                SetMatrix(I, 1, 0, 0, 0, c, s, 0, -s, c);
            }

            return true;
        }

        private static void SetMatrix(float[] m, params float[] rows)
        {
            // A 3x3 matrix fills all nine values; a 4x4 one keeps the fourth column and row for the
            // homogeneous part.
            int stride = m.Length == 16 ? 4 : 3;
            Array.Clear(m, 0, m.Length);
            for (int i = 0; i < 9; i++)
            {
                m[i / 3 * stride + i % 3] = rows[i];
            }
            if (stride == 4)
            {
                m[15] = 1;
            }
        }

        /// <summary>
        /// Android's formula: azimuth, pitch and roll in radians, from a 3x3 or 4x4 rotation matrix.
        /// </summary>
        public static float[] GetOrientation(float[] R, float[] values)
        {
            int stride = R.Length == 16 ? 4 : 3;
            values[0] = (float)Math.Atan2(R[1], R[stride + 1]);
            values[1] = (float)Math.Asin(-R[2 * stride + 1]);
            values[2] = (float)Math.Atan2(-R[2 * stride], R[2 * stride + 2]);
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
