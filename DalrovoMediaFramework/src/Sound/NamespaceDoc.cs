namespace Dalrovo.MediaFramework.Sound
{
    /// <summary>
    /// Holds the namespace Dalrovo.MediaFramework.Sound, which game files import but which has no
    /// types of its own yet; a namespace exists in an assembly only through a type.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
