namespace Dalrovo.MediaFramework.Device
{
    /// <summary>
    /// How the device is held, as the sensors report it. Landscape is the default and means
    /// upright; Portrait is turned upside down, LandscapeLeft has its left edge down and
    /// LandscapeRight its right edge down. The sensor code sets PortraitFlipped for the right
    /// edge down and LandscapeFlipped for upside down, so they share those values.
    /// </summary>
    public enum Orientation
    {
        Landscape = 0,
        Portrait,
        LandscapeLeft,
        LandscapeRight,

        PortraitFlipped = LandscapeRight,
        LandscapeFlipped = Portrait
    }
}
