namespace Dalrovo.Zoing.MediaTools
{
    /// <summary>
    /// Each name is the start of a sound file name, "{name}-{rate}.wav".
    /// </summary>
    public enum DefinedSample
    {
        Burn,
        Collision,
        DiagonalCreation,
        DiagonalMarker,
        DiagonalRemoval,
        Evaporate,
        Fizzle,
        Freeze,
        GoalAchieved,
        ScoreRunOut,
        ScoreWarning,
        StarExtinguished
    }
}
