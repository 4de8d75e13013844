// Stand-in for Mono.Android's Java.IO: only the members the app calls.
namespace Java.IO
{
    public class File
    {
        public File(string pathname)
        {
            AbsolutePath = System.IO.Path.GetFullPath(pathname);
        }

        public string AbsolutePath { get; }
    }
}
