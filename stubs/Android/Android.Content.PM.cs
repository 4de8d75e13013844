// Stand-in for Mono.Android's Android.Content.PM: only the members the app calls.
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum LaunchMode
    {
        SingleTop = 1
    }

    public enum Permission
    {
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }
}
