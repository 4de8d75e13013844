namespace Dalrovo.Zoing.MediaTools
{
    /// <summary>
    /// The names are read from the sequence attributes in Textures.xml.
    /// </summary>
    public enum AnimationSequenceType
    {
        None,
        Loop,
        Random
    }
}
