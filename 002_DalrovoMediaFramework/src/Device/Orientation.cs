namespace Dalrovo.MediaFramework.Device
{
    /// <summary>
    /// How the device is held, as the sensors report it. Landscape is the default and means
    /// upright; Portrait is turned upside down, and LandscapeLeft and LandscapeRight are turned
    /// onto a side. The two flipped names are the ones the sensor code sets for the sideways
    /// cases, so they share those values.
    /// </summary>
    public enum Orientation
    {
        Landscape = 0,
        Portrait,
        LandscapeLeft,
        LandscapeRight,

        PortraitFlipped = LandscapeRight,
        LandscapeFlipped = LandscapeLeft
    }
}
