// Stand-in for Mono.Android's Android.Content.Res: assets are the files of a folder on disk.
using System;
using System.IO;
using System.Linq;
using Android.Util;

namespace Android.Content.Res
{
    public class AssetManager
    {
        private readonly string _folder;

        internal AssetManager(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// The names of the files and folders in an asset folder, sorted; none for a missing folder.
        /// </summary>
        public string[] List(string path)
        {
            string folder = Path.Combine(_folder, path);
            return Directory.Exists(folder) ? Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToArray() : new string[0];
        }

        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(_folder, fileName));
        }

        public AssetFileDescriptor OpenFd(string fileName)
        {
            return new AssetFileDescriptor(Path.Combine(_folder, fileName));
        }
    }

    public class AssetFileDescriptor
    {
        internal AssetFileDescriptor(string path)
        {
            Path = path;
        }

        internal string Path { get; }
    }

    public class Resources
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
    }
}
