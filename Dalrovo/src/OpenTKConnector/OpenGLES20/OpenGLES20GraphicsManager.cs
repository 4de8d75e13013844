/*
 * Batches textured quads into one growing vertex layer and draws it with a single OpenGL ES 2.0
 * call whenever the texture, color adjustment, clipping box or composite state changes, or when
 * Render ends a frame. AddGraphic appends two triangles per graphic and flushes the previous batch
 * on any state change. RenderTexture picks the blend mode, points the attributes at the arrays,
 * sets the uniform, texture and scissor, then draws. InitializeViewport must run before drawing,
 * because it uploads the projection matrix and resets the cached texture and color.
 * RenderToTexture swaps in a fresh layer while a framebuffer texture is built, and
 * GetScreenshotImage reads the viewport back into an opaque, top-down image.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using OpenTK;
using OpenTK.Graphics.ES20;
using Dalrovo.MediaFramework.Graphics;

namespace Dalrovo.OpenTKConnector.OpenGLES20
{
    public abstract class OpenGLES20GraphicsManager : GraphicsManager
    {
        private const int _FloatsPerQuad = 12; // A quad has 4 corners (or 6 if you use distinct triangles, which we don't), each of which has two float components

        private bool _disposed = false;
        private int _screenWidth, _screenHeight;
        private Rectangle _orthographicProjection;

        private TextureLayer _textureLayer;
        /// <summary>
        /// Twice the peak float count the layer reached since the last Render; Render uses it to
        /// shrink oversized arrays.
        /// </summary>
        private int _maxLayerLength;

        /// <summary>
        /// True only while RenderToTexture runs, so flushes triggered by AddGraphic inside the
        /// render action pass the texture blend to RenderTexture.
        /// </summary>
        private bool _renderingToTexture;

        private OpenGLProgram _shaderProgram;
        private int _indexAttribPosition;
        private int _indexAttribTextureCoordinates;
        private int _indexUniformModelViewProjectionMatrix;
        private int _indexUniformColorAdjustment;

        /// <summary>
        /// Last texture and color sent to GL; RenderTexture skips the bind and the uniform upload
        /// when the layer's values match these.
        /// </summary>
        private int _previousBoundTexture;
        private Color _previousColorAdjustment;

        protected OpenGLES20GraphicsManager()
        {
            // The program must be loaded and in use before InitializeViewport uploads the matrix
            // uniform to it.
            LoadShaders();
            _shaderProgram.Use();

            GL.Enable(EnableCap.Blend);

            _textureLayer = new TextureLayer();
        }

        public override Texture GetTexture(Image image)
        {
            return new OpenGLES20Texture("from image", image);
        }

        protected override Texture RenderToTexture(int width, int height, Action render, Action reset)
        {
            TextureLayer originalLayer = _textureLayer;
            // The fresh layer keeps quads added by the render action apart from the pending screen
            // batch, which is restored untouched afterwards.
            _textureLayer = new TextureLayer();
            // Batches that end early inside the render action are drawn into the texture too, so
            // they take its blend.
            _renderingToTexture = true;
            Texture result = new OpenGLES20Texture(width, height, render, reset);
            _renderingToTexture = false;
            _textureLayer = originalLayer;
            return result;
        }

        public override void InitializeViewport(int screenWidth, int screenHeight, Rectangle ortho)
        {
            _screenWidth = screenWidth;
            _screenHeight = screenHeight;
            _orthographicProjection = ortho;

            GL.Viewport(0, 0, _screenWidth, _screenHeight);

            // Sentinel values that force the next RenderTexture to rebind the texture and
            // re-upload the color instead of trusting the cache.
            _previousBoundTexture = -1;
            _previousColorAdjustment = Color.One * -1;

            // Maps the board rectangle ortho onto clip space; the zero-angle Z rotation leaves the
            // matrix unchanged.
            Matrix4 modelViewProjectionMatrix = Matrix4.CreateOrthographicOffCenter(ortho.Left, ortho.Right, ortho.Bottom, ortho.Top, -1f, 1f) * Matrix4.CreateRotationZ(0f);
            GL.UniformMatrix4(_indexUniformModelViewProjectionMatrix, false, ref modelViewProjectionMatrix);

            GL.ActiveTexture(TextureUnit.Texture0);
            GL.ClearColor(0.0f, 0.0f, 0.0f, 0.0f);
        }

        protected abstract string VertexShaderSimple { get; }

        protected abstract string FragmentShaderPremultiply { get; }

        protected abstract string FragmentShaderNoPremultiply { get; }

        private void LoadShaders()
        {
            // Only the non-premultiplying fragment shader is compiled, and the attribute and
            // uniform indices read below belong to this program.
            _shaderProgram = new OpenGLProgram(VertexShaderSimple, FragmentShaderNoPremultiply);

            _indexAttribPosition = _shaderProgram.GetAttributeIndex("position");
            _indexAttribTextureCoordinates = _shaderProgram.GetAttributeIndex("textureCoordinates");
            _indexUniformModelViewProjectionMatrix = _shaderProgram.GetUniformIndex("modelViewProjectionMatrix");
            _indexUniformColorAdjustment = _shaderProgram.GetUniformIndex("colorAdjustment");

            // Both attributes stay enabled for the manager's lifetime; RenderTexture only repoints
            // them.
            GL.EnableVertexAttribArray(_indexAttribPosition);
            GL.EnableVertexAttribArray(_indexAttribTextureCoordinates);
        }

        public override void Render(bool renderToTexture)
        {
            // Draws whatever batch is still pending, then empties the layer for the next frame.
            RenderTexture(_textureLayer, renderToTexture);
            _textureLayer.Reset();

            // Shrinks the arrays to 110% of this frame's peak, with one quad as the minimum.
            // Example: a peak of 10 quads gives Index 120, _maxLayerLength 240 and length 264, so
            // 512-float arrays are replaced by 264-float ones while 200-float arrays are kept.
            // Nothing needs copying because Reset already set Index to 0.
            int length = Math.Max(_FloatsPerQuad, (int)(_maxLayerLength * 1.1f));

            if (_textureLayer.PositionCoords.Length > length)
            {
                _textureLayer.PositionCoords = new float[length];
                _textureLayer.TextureCoords = new float[length];
            }

            _maxLayerLength = 0;
        }

        private void RenderTexture(TextureLayer layer, bool renderToTexture)
        {
            int textureId = layer.TextureId;
            Color colorAdjust = layer.ColorAdjustment;

            // A layer whose color adjustment has zero alpha would draw nothing visible, so no GL
            // state is touched.
            if (colorAdjust.Alpha == 0)
            {
                return;
            }

            // Into a texture, color blends by source alpha while alpha uses One and
            // OneMinusSrcAlpha, so the texture's alpha builds up coverage. Composite layers come
            // from rendered textures whose colors were already scaled by alpha under that blend,
            // so they use One for the source. Ordinary textures use straight alpha blending.
            if (renderToTexture)
            {
                GL.BlendFuncSeparate(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha, BlendingFactorSrc.One, BlendingFactorDest.OneMinusSrcAlpha);
            }
            else if (layer.IsComposite)
            {
                GL.BlendFunc(BlendingFactorSrc.One, BlendingFactorDest.OneMinusSrcAlpha);
            }
            else
            {
                GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            }

            // Points each attribute at the managed array, two tightly packed floats per vertex.
            GL.VertexAttribPointer<float>(_indexAttribPosition, 2, VertexAttribPointerType.Float, false, 0, layer.PositionCoords);
            GL.VertexAttribPointer<float>(_indexAttribTextureCoordinates, 2, VertexAttribPointerType.Float, false, 0, layer.TextureCoords);

            if (_previousColorAdjustment != colorAdjust)
            {
                GL.Uniform4(_indexUniformColorAdjustment, colorAdjust.Red, colorAdjust.Green, colorAdjust.Blue, colorAdjust.Alpha);
                _previousColorAdjustment = colorAdjust;
            }

            if (_previousBoundTexture != textureId)
            {
                GL.BindTexture(TextureTarget.Texture2D, textureId);
                _previousBoundTexture = textureId;
            }

            // A zero clipping width means unclipped; otherwise the scissor box limits this draw
            // and is switched off again afterwards so later batches are not clipped.
            if (layer.ClippingWidth != 0)
            {
                GL.Enable(EnableCap.ScissorTest);
                GL.Scissor(layer.ClippingX, layer.ClippingY, layer.ClippingWidth, layer.ClippingHeight);
            }

            // Index counts floats and each vertex has two, so 12 floats per quad give 6 vertices,
            // that is two triangles.
            GL.DrawArrays(BeginMode.Triangles, 0, layer.Index / 2);

            if (layer.ClippingWidth != 0)
            {
                GL.Disable(EnableCap.ScissorTest);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _shaderProgram.Dispose();

                _disposed = true;
            }

            base.Dispose(disposing);
        }

        public override void ClearScreen()
        {
            GL.Clear(ClearBufferMask.ColorBufferBit);

            // Restores the full-screen viewport after the clear.
            GL.Viewport(0, 0, _screenWidth, _screenHeight);
        }

        public override async Task<Image> GetScreenshotImage()
        {
            int[] viewport = new int[4];
            // The size comes from the current GL viewport, not from the stored screen fields.
            GL.GetInteger(GetPName.Viewport, viewport);
            int width = viewport[2];
            int height = viewport[3];

            // Four bytes per RGBA pixel; the read happens on the calling GL thread, and only the
            // pixel fixes run on the thread pool.
            IntPtr buffer = Marshal.AllocHGlobal(4 * width * height);
            GL.ReadPixels(0, 0, width, height, PixelFormat.Rgba, PixelType.UnsignedByte, buffer);

            return await Task.Run(delegate
            {
                unsafe
                {
                    // On a little-endian machine the high byte of each uint is the alpha byte, so
                    // the OR makes every pixel opaque.
                    uint* ptr = (uint*)buffer.ToPointer();
                    for (int i = 0; i < width * height; i++)
                    {
                        *(ptr + i) |= 0xff000000;
                    }

                    const bool FlipVertical = true;
                    // flipped is the start of the row mirrored from y.
                    int pixelCount = width * height;
                    // GL returns the bottom row first, so rows are swapped to put the top row
                    // first. Example: width 4 and height 3 give pixelCount 12; for y 0, flipped is
                    // 12 - 4 = 8, so row 0 swaps with row 2 and the middle row stays.
                    for (int y = 0; y < height / 2 && FlipVertical; y++)
                    {
                        int flipped = pixelCount - (y + 1) * width;
                        for (int x = 0; x < width; x++)
                        {
                            uint temp = *(ptr + y * width + x);
                            *(ptr + y * width + x) = *(ptr + flipped + x);
                            *(ptr + flipped + x) = temp;
                        }
                    }
                }

                return new Image(buffer, width, height);
            });
        }

        private void ConvertBoardRectangleToClippingBounds(Rectangle rectangle, out int x, out int y, out int width, out int height)
        {
            // One factor, taken from the width ratio, scales both axes. Example: a screen of
            // 800x600 and an ortho width of 400 give factor 2, so a rectangle at (10, 20) sized
            // 50x30 becomes x 20, width 100, height 60 and y = 600 - (40 + 60) = 500, because the
            // scissor box counts y from the bottom.
            float boardToPixelTransformationFactor = _screenWidth / _orthographicProjection.Width;
            Point point = rectangle.Origin * boardToPixelTransformationFactor;
            Size size = rectangle.Size * boardToPixelTransformationFactor;
            x = (int)point.X;
            y = (int)(_screenHeight - (point.Y + size.Height));
            width = (int)size.Width;
            height = (int)size.Height;
        }

        public override void AddGraphic(Graphic graphic, Rectangle clippingBounds)
        {
            if (graphic == null)
            {
                throw new ArgumentNullException("graphic");
            }

            // The cast requires every graphic's texture to be an OpenGLES20Texture; reading its
            // TextureId below may trigger a lazy load.
            OpenGLES20Texture openGLTexture = (OpenGLES20Texture)graphic.TextureArea.Texture;

            int x, y, width, height;
            ConvertBoardRectangleToClippingBounds(clippingBounds, out x, out y, out width, out height);
            // Any change of texture, color, clip box or composite state ends the batch: the
            // pending quads are drawn with the old state before the layer takes on the new one.
            if (_textureLayer.TextureId != openGLTexture.TextureId || _textureLayer.ColorAdjustment != graphic.ColorAdjustment ||
                _textureLayer.ClippingX != x || _textureLayer.ClippingY != y || _textureLayer.ClippingWidth != width || _textureLayer.ClippingHeight != height ||
                _textureLayer.IsComposite != openGLTexture.IsRendered)
            {
                RenderTexture(_textureLayer, _renderingToTexture);

                _textureLayer.Index = 0;
                _textureLayer.TextureId = openGLTexture.TextureId;
                _textureLayer.ColorAdjustment = graphic.ColorAdjustment;
                _textureLayer.ClippingX = x;
                _textureLayer.ClippingY = y;
                _textureLayer.ClippingWidth = width;
                _textureLayer.ClippingHeight = height;
                _textureLayer.IsComposite = openGLTexture.IsRendered;
            }

            // Grows by doubling before writing, so there is room for the next 12 floats at Index.
            if (_textureLayer.PositionCoords.Length < _textureLayer.Index * 2 + _FloatsPerQuad)
            {
                Array.Resize(ref _textureLayer.PositionCoords, _textureLayer.PositionCoords.Length * 2);
                Array.Resize(ref _textureLayer.TextureCoords, _textureLayer.TextureCoords.Length * 2);
            }

            // Texture and position arrays share Index, so vertex n in one matches vertex n in the
            // other.
            AddToArray(_textureLayer.TextureCoords, _textureLayer.Index, graphic.TextureArea.Quadrangle);
            AddToArray(_textureLayer.PositionCoords, _textureLayer.Index, graphic.DisplayArea);

            _textureLayer.Index += _FloatsPerQuad;

            // Records twice the floats used so far as the peak for Render's shrink step.
            _maxLayerLength = Math.Max(_maxLayerLength, _textureLayer.Index * 2);
        }

        /// <summary>
        /// Writes 12 floats starting at index: the triangle Point1, Point2, Point3, then the
        /// triangle Point1, Point3, Point4, each corner as X then Y. The caller must already have
        /// made room.
        /// </summary>
        private static void AddToArray(float[] array, int index, Quadrangle quad)
        {
            array[index++] = quad.Point1.X;
            array[index++] = quad.Point1.Y;
            array[index++] = quad.Point2.X;
            array[index++] = quad.Point2.Y;
            array[index++] = quad.Point3.X;
            array[index++] = quad.Point3.Y;
            array[index++] = quad.Point1.X;
            array[index++] = quad.Point1.Y;
            array[index++] = quad.Point3.X;
            array[index++] = quad.Point3.Y;
            array[index++] = quad.Point4.X;
            array[index] = quad.Point4.Y;
        }

        /// <summary>
        /// The pending batch: vertex arrays plus the state that every quad in it shares, with Index
        /// holding the number of floats written so far.
        /// </summary>
        private class TextureLayer
        {
            internal float[] TextureCoords;
            internal float[] PositionCoords;
            internal Color ColorAdjustment;
            internal int Index;
            internal int TextureId;
            internal int ClippingX;
            internal int ClippingY;
            internal int ClippingWidth;
            internal int ClippingHeight;
            internal bool IsComposite;

            internal TextureLayer()
            {
                // -1 marks no texture yet.
                TextureId = -1;
                TextureCoords = new float[_FloatsPerQuad];
                PositionCoords = new float[_FloatsPerQuad];
                ColorAdjustment = Color.Zero;
            }

            /// <summary>
            /// Keeps the arrays for reuse and clears only the batch state.
            /// </summary>
            internal void Reset()
            {
                Index = 0;
                TextureId = -1;
                ColorAdjustment = Color.Zero;
                ClippingX = ClippingY = ClippingWidth = ClippingHeight = 0;
                IsComposite = false;
            }

            internal void SetClippingBounds(int x, int y, int width, int height)
            {
                ClippingX = x;
                ClippingY = y;
                ClippingWidth = width;
                ClippingHeight = height;
            }
        }
    }
}
