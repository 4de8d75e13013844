// Stand-in for Mono.Android's Android.Graphics: a bitmap is a block of unmanaged 32-bit pixels.
using System;
using System.Runtime.InteropServices;

namespace Android.Graphics
{
    public sealed class Bitmap : IDisposable
    {
        private IntPtr _pixels;

        private Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
            _pixels = Marshal.AllocHGlobal(width * height * 4);
        }

        internal int Width { get; }
        internal int Height { get; }

        /// <summary>
        /// The config is ignored: every pixel takes four bytes, as Argb8888 does on Android.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(width, height);
        }

        public IntPtr LockPixels()
        {
            return _pixels;
        }

        public void UnlockPixels()
        {
        }

        internal byte[] ToArray()
        {
            byte[] pixels = new byte[Width * Height * 4];
            Marshal.Copy(_pixels, pixels, 0, pixels.Length);
            return pixels;
        }

        public void Dispose()
        {
            Marshal.FreeHGlobal(_pixels);
            _pixels = IntPtr.Zero;
        }

        public sealed class Config
        {
            private Config()
            {
            }

            public static Config Argb8888 { get; } = new Config();
        }
    }
}
