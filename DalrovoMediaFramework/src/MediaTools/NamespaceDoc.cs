namespace Dalrovo.MediaFramework.MediaTools
{
    /// <summary>
    /// Holds the namespace Dalrovo.MediaFramework.MediaTools, which game files import but which has no
    /// types of its own yet; a namespace exists in an assembly only through a type.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
