namespace Dalrovo.MediaFramework.Infrastructure
{
    /// <summary>
    /// Holds the namespace Dalrovo.MediaFramework.Infrastructure, which game files import but which has no
    /// types of its own yet; a namespace exists in an assembly only through a type.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
