namespace Dalrovo.Zoing.MediaTools
{
    /// <summary>
    /// Each name must match a texture name in every skin's Textures.xml.
    /// </summary>
    public enum DefinedTexture
    {
        Checkmark,
        Collision,
        Continue,
        Diagonal,
        DiagonalMarker,
        EqualTo,
        FaceFrown,
        FaceSmile,
        Fade,
        Finger,
        GoalAchieved,
        GoalPending,
        LessThan,
        Lock,
        Pause,
        Pole,
        QuestionMark,
        Quit,
        Redo,
        Share,
        ShipFire,
        ShipHero,
        ShipIce,
        SolidSquare,
        Speaker,
        SpeakerSound,
        StarOff,
        StarOn,
        Wall,
        Website
    }
}
