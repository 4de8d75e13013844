using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dalrovo.MediaFramework.Graphics
{
    /// <summary>
    /// Graphics back end: subclasses load and render textures and draw the graphics added each
    /// frame. Textures loaded by path are kept here, so each file is loaded once.
    /// </summary>
    public abstract class GraphicsManager : IDisposable
    {
        #region Fields

        private readonly Dictionary<string, Texture> _loadedTextures = new Dictionary<string, Texture>();
        private bool _disposed;

        #endregion

        #region Abstract Methods

        /// <summary>
        /// A clipping rectangle of default(Rectangle) draws the graphic unclipped.
        /// </summary>
        public abstract void AddGraphic(Graphic graphic, Rectangle clippingBounds);

        public abstract void ClearScreen();

        public abstract Image GetImage(string name);

        public abstract Task<Image> GetScreenshotImage();

        public abstract Texture GetTexture(Image image);

        public abstract void InitializeViewport(int screenWidth, int screenHeight, Rectangle orthographicCoordinates);

        public abstract void Render(bool renderToTexture);

        protected abstract Texture LoadTexture(string fileName);

        protected abstract Texture RenderToTexture(int width, int height, Action render, Action reset);

        #endregion

        #region Methods

        public Texture GetTexture(string path)
        {
            Texture texture;
            if (!_loadedTextures.TryGetValue(path, out texture))
            {
                texture = LoadTexture(path);
                _loadedTextures.Add(path, texture);
            }

            return texture;
        }

        /// <summary>
        /// Rendered textures are not kept here; the caller owns them.
        /// </summary>
        public Texture GetTexture(int width, int height, Action render, Action reset)
        {
            return RenderToTexture(width, height, render, reset);
        }

        /// <summary>
        /// Halves the resolution of every texture loaded by path (down to a quarter at most):
        /// each is flushed, so it is loaded again at the new reduction factor when next drawn.
        /// </summary>
        public void ReduceMemoryUsage()
        {
            Texture.IncreaseReductionFactor();

            foreach (var texture in _loadedTextures.Values)
            {
                texture.Flush();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            if (disposing)
            {
                foreach (var texture in _loadedTextures.Values)
                {
                    texture.Dispose();
                }
                _loadedTextures.Clear();
            }
        }

        #endregion
    }
}
