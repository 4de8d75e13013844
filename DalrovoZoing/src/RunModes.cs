using System;

namespace Dalrovo.Zoing
{
    /// <summary>
    /// Debug and test switches; each mode is its own bit so they can be combined.
    /// </summary>
    [Flags]
    public enum RunModes
    {
        None = 0,
        NoAds = 1,
        ShowFinger = 2,
        TestLevels = 4,
        ReloadLevels = 8,
        Benchmark = 16,
        EveryFrame = 32,
        NoGraphics = 64,
        OfflineMode = 128
    }
}
