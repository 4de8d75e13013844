// Stand-in for Mono.Android's Android.OS: a device on API level 28.
using System.Collections.Generic;

namespace Android.OS
{
    /// <summary>
    /// Fixed values here; Android reports the running device's own.
    /// </summary>
    public static class Build
    {
        public static string Manufacturer => "unknown";
        public static string Model => "Desktop";

        public static class VERSION
        {
            public static string Release => "9";
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public enum BuildVersionCodes
    {
        P = 28
    }

    public class Bundle
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public void PutString(string key, string value)
        {
            _values[key] = value;
        }
    }
}
