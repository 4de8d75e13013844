/*
 * Provides the Android side of the OpenGL ES 2.0 graphics manager by loading skin images, textures
 * and shader source text from the application's assets. Every asset read goes through a Context
 * held in a static field, which the first CreateInstance call sets. CreateInstance must therefore
 * run before anything is loaded.
 */
using System.IO;

using Dalrovo.MediaFramework.Graphics;
using Dalrovo.OpenTKConnector.OpenGLES20;
using Dalrovo.Zoing;

using Android.Content;

using OpenTK.Graphics.ES20;

namespace Dalrovo.ZoingAndroid
{
    class AndroidGraphicsManager : OpenGLES20GraphicsManager
    {
        static Context _context;

        readonly Settings _settings;

        private AndroidGraphicsManager(Settings settings)
        {
            _settings = settings;
        }

        public static AndroidGraphicsManager CreateInstance(Context context, Settings settings)
        {
            // Later calls keep the first context and ignore the one passed in.
            if (_context == null)
            {
                _context = context;
            }

            return new AndroidGraphicsManager(settings);
        }

        public override Image GetImage(string name)
        {
            // The path is Media, then the current skin, then the given name.
            return new Image(_context.Assets.Open(Path.Combine("Media", _settings.Skin, name)), 1);
        }

        protected override Texture LoadTexture(string fileName)
        {
            // Passing a factory instead of an open stream lets the texture decide when, and how
            // often, the asset is opened.
            return new OpenGLES20Texture(fileName, () => _context.Assets.Open(fileName));
        }

        protected override string VertexShaderSimple
        {
            get { return ReadText("OpenTKConnector/OpenGLES20/Simple ES.vsh"); }
        }

        protected override string FragmentShaderPremultiply
        {
            get { return ReadText("OpenTKConnector/OpenGLES20/Premultiply.fsh"); }
        }

        protected override string FragmentShaderNoPremultiply
        {
            get { return ReadText("OpenTKConnector/OpenGLES20/No Premultiply ES.fsh"); }
        }

        private static string ReadText(string filename)
        {
            // Disposing the reader also closes the asset stream it wraps.
            using (var reader = new StreamReader(_context.Assets.Open(filename)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
