/*
 * Wraps one OpenGL ES 2.0 texture, created in one of three ways: lazily from a stream provider on
 * the first TextureId read, at once from an Image, or by drawing into a framebuffer whose color
 * attachment is the texture. BindTexture uploads pixels, padding them to power-of-two dimensions,
 * and sets clamping and filtering. Flush deletes the GL texture and any framebuffer; a
 * provider-backed texture reloads on its next TextureId read, while the others stay at 0.
 * IsRendered tells the graphics manager to use its composite blend.
 */
using System;
using System.Runtime.InteropServices;
using Dalrovo.Infrastructure.Extensions;
using Dalrovo.MediaFramework.Graphics;
using OpenTK.Graphics.ES20;
using System.IO;

namespace Dalrovo.OpenTKConnector.OpenGLES20
{
    public class OpenGLES20Texture : Dalrovo.MediaFramework.Graphics.Texture
    {
        /// <summary>
        /// GL never generates name 0, so zero marks that nothing is allocated.
        /// </summary>
        private const uint _Unassigned = 0;

        private bool _disposed = false;
        private uint _textureId;
        private uint _frameBufferId;
        /// <summary>
        /// Set only by the stream constructor; image and rendered textures leave it null and cannot
        /// reload after Flush.
        /// </summary>
        private Func<Stream> _dataProvider;

        public OpenGLES20Texture(string name, Func<Stream> dataProvider)
            : base(name)
        {
            _dataProvider = dataProvider;
            _textureId = _Unassigned;
        }

        public OpenGLES20Texture(string name, Image image)
            : base(name)
        {
            _textureId = BindTexture(image, true);
        }

        public OpenGLES20Texture(int width, int height, Action renderAction, Action resetAction)
            : base("Rendered")
        {
            // Rendered sizes must be powers of two, such as 256 or 512, so BindTexture allocates
            // exactly width by height without padding.
            if (!IsPowerOfTwo(width))
            {
                throw new ArgumentException("The width must be a power of 2.", "width");
            }
            if (!IsPowerOfTwo(height))
            {
                throw new ArgumentException("The height must be a power of 2.", "height");
            }
            if (renderAction == null)
            {
                throw new ArgumentNullException("renderAction");
            }
            if (resetAction == null)
            {
                throw new ArgumentNullException("resetAction");
            }

            // Clears any earlier error so that the code reported on failure belongs to this setup.
            GetError();

            int saveFrameBufferId = 0;
            // The current framebuffer binding is saved so it can be bound again after rendering.
            GL.GetInteger(GetPName.FramebufferBinding, out saveFrameBufferId);
            GL.GenFramebuffers(1, out _frameBufferId);

            using (Image image = new Image(width, height))
            {
                // The blank image only sizes the texture; mipmaps are skipped because the render
                // action fills the texture after this upload.
                _textureId = BindTexture(image, false);

                GL.BindFramebuffer(FramebufferTarget.Framebuffer, _frameBufferId);
                GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferSlot.ColorAttachment0, TextureTarget.Texture2D, _textureId, 0);
                FramebufferErrorCode statusCode = GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);
                if (statusCode != FramebufferErrorCode.FramebufferComplete)
                {
                    // The caller's framebuffer is bound again, and the texture and framebuffer made
                    // here are deleted.
                    GL.BindFramebuffer(FramebufferTarget.Framebuffer, saveFrameBufferId);
                    Flush();
                    throw new InvalidOperationException("Could not create frame buffer: " + statusCode + ", " + GetError());
                }

                renderAction();
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, saveFrameBufferId);
                // resetAction runs only after the caller's framebuffer is bound again.
                resetAction();
            }
        }

        private static ErrorCode GetError()
        {
            return GL.GetErrorCode();
        }

        private static bool IsPowerOfTwo(int number)
        {
            // Example: 8 & 7 is 0, so 8 passes; 6 & 5 is 4, so 6 fails; 0 is excluded explicitly.
            return number != 0 && (number & (number - 1)) == 0;
        }

        public int TextureId
        {
            get
            {
                // Loaded at first use, so the GL upload happens on whichever thread first asks for
                // the id.
                if (_textureId == _Unassigned && _dataProvider != null)
                {
                    // The image closes the stream once read, and its pixels are freed once bound.
                    using (Image image = new Image(_dataProvider(), Texture.ReductionFactor))
                    {
                        _textureId = BindTexture(image, true);
                    }
                }
                return (int)_textureId;
            }
        }

        public bool IsRendered
        {
            // Only the rendering constructor creates a framebuffer, and Flush resets this to
            // false.
            get { return _frameBufferId != _Unassigned; }
        }

        public override void Flush()
        {
            // GL ignores deletion of name 0, so for a texture never loaded this call has no
            // effect.
            GL.DeleteTexture(_textureId);
            _textureId = _Unassigned;

            if (_frameBufferId != _Unassigned)
            {
                GL.DeleteFramebuffers(1, ref _frameBufferId);
                _frameBufferId = _Unassigned;
            }
        }

        private unsafe uint BindTexture(Image image, bool doMipmap)
        {
            // Example: a 300x200 image is uploaded as 512x256.
            int width = image.Width.NearestLargerPowerOf2();
            int height = image.Height.NearestLargerPowerOf2();
            IntPtr ptr = image.Buffer;

            if (image.Buffer != IntPtr.Zero && (width != image.Width || height != image.Height))
            {
                // OpenTk has a bug in the PixelMap that tries to estimate how many pixels are in the PixelMap
                // based on the ByteCount and the PixelFormat, but it uses ints so it overflows the byte count on
                // images that are sufficiently large. Therefore, we increase the buffer size to a power of 2 in
                // this scenario.
                ptr = Marshal.AllocHGlobal(4 * width * height);
                // Copies row by row using the padded width as the destination stride, one int per
                // four-byte pixel; the padded area beyond the image is left unwritten.
                int* destination = (int*)ptr.ToPointer();
                int* source = (int*)image.Buffer.ToPointer();
                for (int y = 0; y < image.Height; y++)
                {
                    for (int x = 0; x < image.Width; x++)
                    {
                        *(destination + y * width + x) = *(source + y * image.Width + x);
                    }
                }
            }

            GetError();

            int textureId = 0;
            GL.GenTextures(1, out textureId);
            if (textureId == 0)
            {
                throw new InvalidOperationException("Could not generate texture." + Environment.NewLine + GetError());
            }

            GL.BindTexture(TextureTarget.Texture2D, textureId);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, width, height, 0, PixelFormat.Rgba, PixelType.UnsignedByte, ptr);

            // The padded copy is freed right after the upload; the image's own buffer stays with
            // the image.
            if (ptr != image.Buffer)
            {
                Marshal.FreeHGlobal(ptr);
            }

            if (doMipmap)
            {
                // Mipmapped minification needs the mip chain, so GenerateMipmap follows.
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.LinearMipmapNearest);
                GL.GenerateMipmap(TextureTarget.Texture2D);
            }
            else
            {
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
            }

            return (uint)textureId;
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                Flush();

                _disposed = true;
            }
        }
    }
}
