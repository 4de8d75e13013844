/*
 * Builds drawable graphic elements from skin-specific texture definitions, plain images, a digit
 * font atlas and off-screen renders. The constructor parses each skin's Textures.xml once, through
 * the injected text reader, into per-skin tables of texture details, font atlas paths,
 * frames-per-sequence counts and sequence types. Later calls look up the current skin through the
 * skin callback at call time, so a skin switch takes effect without rebuilding the factory.
 * GetGraphicElement turns a definition's frames into animation elements, GetCharacter maps a
 * character to a cell of the font atlas, and RenderToTexture keeps one render target per name,
 * disposing the old one when a name is reused.
 */
namespace Dalrovo.Zoing.MediaTools
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    using Dalrovo.Infrastructure.Extensions;
    using Dalrovo.MediaFramework;
    using Dalrovo.MediaFramework.Content;
    using Dalrovo.MediaFramework.Graphics;
    using Dalrovo.Zoing.GameUI;
    using Dalrovo.Zoing.Levels;

    public class TextureFactory
    {
        /// <summary>
        /// One rectangle in an atlas, with coordinates as read from a frame element; Speed is 0
        /// when the frame has no speed attribute.
        /// </summary>
        private struct Frame
        {
            public float X;
            public float Y;
            public float Width;
            public float Height;
            public float Speed;
        }

        /// <summary>
        /// Parsed form of one texture element of a skin's Textures.xml.
        /// </summary>
        private struct TextureDetails
        {
            public string Name;

            /// <summary>
            /// Already resolved through the asset finder when the skin is loaded.
            /// </summary>
            public string Path;

            public AnimationSequenceType Sequence;

            /// <summary>
            /// 1 when the texture element has no cycles attribute.
            /// </summary>
            public int AnimationCycles;

            public AnimationElement.RotationMethod Rotation;

            /// <summary>
            /// 1 when the texture element has no speed attribute.
            /// </summary>
            public int Speed;

            public Frame[] Frames;
        }

        private readonly GraphicsManager _graphicsManager;

        /// <summary>
        /// Takes a skin and an asset name and returns the path used to load it.
        /// </summary>
        private readonly Func<string, string, string> _assetFinder;

        /// <summary>
        /// Takes a skin and a file name and returns that file's text.
        /// </summary>
        private readonly Func<string, string, string> _textAssetReader;

        private readonly Func<string> _getCurrentSkin;

        private readonly Func<IEnumerable<string>> _getAllSkins;

        /// <summary>
        /// Render targets keyed by the name given to RenderToTexture.
        /// </summary>
        private readonly Dictionary<string, Texture> _compoundTextures;

        /// <summary>
        /// Skin, then texture name, to details; texture names are matched against
        /// DefinedTexture.ToString().
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, TextureDetails>> _definedTextures;

        private readonly Dictionary<string, string> _fontTextureFiles;

        private readonly Dictionary<string, int> _framesPerSequences;

        private readonly Dictionary<string, AnimationSequenceType> _animationSequenceTypes;

        /// <summary>
        /// Only skins listed by the provider at construction are loaded. Each needs a Textures.xml
        /// with a textures element carrying framePerSequence and sequence attributes and at least
        /// one font element, or construction throws; so do duplicate skins or duplicate texture
        /// names within a skin.
        /// </summary>
        public TextureFactory(GraphicsManager graphicsManager, Func<string, string, string> assetFinder, Func<string, string, string> textAssetReader, Func<string> currentSkinProvider, Func<IEnumerable<string>> allSkinsProvider)
        {
            if (graphicsManager == null)
            {
                throw new ArgumentNullException(nameof(graphicsManager));
            }

            this._graphicsManager = graphicsManager;

            if (assetFinder == null)
            {
                throw new ArgumentNullException(nameof(assetFinder));
            }

            this._assetFinder = assetFinder;

            if (textAssetReader == null)
            {
                throw new ArgumentNullException(nameof(textAssetReader));
            }

            this._textAssetReader = textAssetReader;

            if (currentSkinProvider == null)
            {
                throw new ArgumentNullException(nameof(currentSkinProvider));
            }

            this._getCurrentSkin = currentSkinProvider;

            if (allSkinsProvider == null)
            {
                throw new ArgumentNullException(nameof(allSkinsProvider));
            }

            this._getAllSkins = allSkinsProvider;

            this._definedTextures = new Dictionary<string, Dictionary<string, TextureDetails>>();
            this._fontTextureFiles = new Dictionary<string, string>();
            this._framesPerSequences = new Dictionary<string, int>();
            this._animationSequenceTypes = new Dictionary<string, AnimationSequenceType>();

            foreach (var skin in this._getAllSkins())
            {
                var root = XDocument.Parse(textAssetReader(skin, "Textures.xml"));

                this._definedTextures.Add(
                    skin,
                    root.Descendants("texture")
                        .Select(
                            element =>
                                new TextureDetails
                                    {
                                        Name = element.Attribute("name").Value, 
                                        Path = assetFinder(skin, element.Attribute("atlas").Value), 
                                        Sequence = element.AsEnum<AnimationSequenceType>("sequence"), 
                                        AnimationCycles = element.Attributes("cycles").Any() ? element.AsInt32("cycles") : 1, 
                                        Rotation = element.AsEnum<AnimationElement.RotationMethod>("rotation"), 
                                        Speed = element.Attributes("speed").Any() ? element.AsInt32("speed") : 1, 
                                        Frames =
                                            element.Descendants("frame")
                                                .Select(
                                                    frame =>
                                                        new Frame
                                                            {
                                                                X = frame.AsSingle("x"), 
                                                                Y = frame.AsSingle("y"), 
                                                                Width = frame.AsSingle("width"), 
                                                                Height = frame.AsSingle("height"), 
                                                                Speed = frame.Attributes("speed").Any() ? frame.AsSingle("speed") : 0.0f
                                                            })
                                                .ToArray()
                                    })
                        .ToDictionary(item => item.Name, item => item));
                // Only the first font element's atlas is used.
                this._fontTextureFiles.Add(skin, assetFinder(skin, root.Descendants("font").First().Attribute("atlas").Value));
                // Values come from the first textures element only.
                this._framesPerSequences.Add(skin, root.Descendants("textures").First().Attribute("framePerSequence").Value.ToInt32());
                this._animationSequenceTypes.Add(skin, (AnimationSequenceType)Enum.Parse(typeof(AnimationSequenceType), root.Descendants("textures").First().Attribute("sequence").Value));
            }

            this._compoundTextures = new Dictionary<string, Texture>();
        }

        /// <summary>
        /// Throws KeyNotFoundException if the current skin was not loaded at construction; the same
        /// holds for AnimationSequenceType.
        /// </summary>
        internal int FramesPerSequence
        {
            get
            {
                return this._framesPerSequences[this._getCurrentSkin()];
            }
        }

        internal AnimationSequenceType AnimationSequenceType
        {
            get
            {
                return this._animationSequenceTypes[this._getCurrentSkin()];
            }
        }

        /// <summary>
        /// Corners run (x,y), (x+w,y), (x+w,y+h), (x,y+h); for x=0.25, y=0, w=0.25, h=0.3333 that
        /// is the atlas cell from 0.25 to 0.5 across and 0 to 0.3333 down.
        /// </summary>
        private static Quadrangle GetQuadrangle(float x, float y, float width, float height)
        {
            return new Quadrangle(new Point(x, y), new Point(x + width, y), new Point(x + width, y + height), new Point(x, y + height));
        }

        private static MutableQuadrangle GetMutableQuadrangle(float x, float y, float width, float height)
        {
            return
                new MutableQuadrangle(
                    new Point(x, y), 
                    new Point(x + width, y), 
                    new Point(x + width, y + height), 
                    new Point(x, y + height));
        }

        /// <summary>
        /// Texture coordinates assume the image sits in a texture padded to powers of two; a
        /// 300x100 image pads to 512x128, so only 300/512 ≈ 0.586 of the width and 100/128 ≈ 0.781
        /// of the height are sampled. The destination quad is in image pixels from the origin.
        /// </summary>
        public IGraphicElement GetGraphicElement(Image image)
        {
            var destinationWidth = image.Width;
            var destinationHeight = image.Height;
            var paddedWidth = image.Width.NearestLargerPowerOf2();
            var paddedHeight = image.Height.NearestLargerPowerOf2();

            var texture = this._graphicsManager.GetTexture(image);
            var animationFrame = new AnimationElement(
                    new TextureArea(
                        texture,
                        GetQuadrangle(
                            0.0f,
                            0.0f,
                            (float)destinationWidth / paddedWidth,
                            (float)destinationHeight / paddedHeight)),
                    GetMutableQuadrangle(0.0f, 0.0f, image.Width, image.Height), 
                    AnimationElement.RotationMethod.None, 
                    0.0f, 
                    Color.One);

            return new GraphicElement(animationFrame, 1);
        }

        public IGraphicElement GetGraphicElement(DefinedTexture texture)
        {
            // The skin is read at call time, not cached.
            return this.GetGraphicElement(this._getCurrentSkin(), texture);
        }

        /// <summary>
        /// Throws KeyNotFoundException if the skin or the texture name is unknown.
        /// </summary>
        public IGraphicElement GetGraphicElement(string skin, DefinedTexture texture)
        {
            var details = this._definedTextures[skin][texture.ToString()];

            // Each destination quad is centred on the origin and scaled so its longer side is 1; a
            // 64x32 frame gives max 64 and a quad from (-0.5,-0.25) of size 1 by 0.5. Rotation
            // speed is the frame's speed for Constant; for ConstantRandomDirection, Next(2)*2-1
            // turns 0 or 1 into -1 or +1, so each element spins one way chosen at random;
            // otherwise 0.
            var frames = details.Frames.Select(frame => new { frame, max = Math.Max(frame.Width, frame.Height) })
                .Select(
                    c =>
                    new AnimationElement(
                        new TextureArea(
                            this._graphicsManager.GetTexture(details.Path), 
                            GetQuadrangle(c.frame.X, c.frame.Y, c.frame.Width, c.frame.Height)), 
                        GetMutableQuadrangle(-c.frame.Width / 2.0f / c.max, -c.frame.Height / 2.0f / c.max, c.frame.Width / c.max, c.frame.Height / c.max), 
                        details.Rotation, 
                        details.Rotation == AnimationElement.RotationMethod.Constant ? c.frame.Speed : (details.Rotation == AnimationElement.RotationMethod.ConstantRandomDirection ? (c.frame.Speed * (Constants.Random.Next(2) * 2 - 1)) : 0.0f), 
                        Color.One)).ToArray();

            // One frame gives a plain element at the definition's speed; any other count, zero
            // included, gives a sequence.
            return frames.Length == 1
                       ? new GraphicElement(frames[0], details.Speed)
                       : new GraphicElementSequence(frames, details.Sequence, details.AnimationCycles, details.Rotation, details.Speed);
        }

        public IGraphicElement GetCharacter(char character)
        {
            // Only digits, '.', ' ', '/' and ':' are accepted; anything else throws.
            if ((character < '0' || character > '9') && (character != '.' && character != ' ' && character != '/' && character != ':'))
            {
                throw new ArgumentOutOfRangeException("The given character, '" + character + "', is not currently supported.");
            }

            // Get the texture to use
            var textureFileName = this._fontTextureFiles[this._getCurrentSkin()];
            var texture = this._graphicsManager.GetTexture(textureFileName);

            // Special case
            if (character == '/')
            {
                // A slash is drawn from the solid square rather than the font atlas: squeezed to
                // 0.085 of its width, then rotated by π/6 radians, with state saved after each
                // step.
                var divider = this.GetGraphicElement(DefinedTexture.SolidSquare);
                divider.ScaleBy(new Size(0.085f, 1.0f));
                divider.SaveState();
                divider.RotateTo(0.5235988f);
                divider.SaveState();
                return divider;
            }

            // Special case
            if (character == ' ')
            {
                // A space samples a near-empty texture area but keeps the same quad as a glyph, so
                // it takes up the same width.
                var blank = new AnimationElement(
                    new TextureArea(texture, GetQuadrangle(0.0f, 0.0f, 0.001f, 0.001f)),
                    GetMutableQuadrangle(-0.37503752f, -0.5f, 0.75007504f, 1.0f),
                    AnimationElement.RotationMethod.None, 
                    0.0f, 
                    Color.One);

                return new GraphicElement(blank, 1);
            }

            // Calculate offsets
            var index = character == '.' ? 10 : (character == ':' ? 11 : character - '0');
            var row = index / 4;
            var column = index % 4;

            // Every glyph shares one quad, 0.75007504 wide and 1 high, centred on the origin.
            var glyph = new AnimationElement(
                new TextureArea(texture, GetQuadrangle(column / 4.0f, row * 0.3333f, 1.0f / 4.0f, 0.3333f)),
                GetMutableQuadrangle(-0.37503752f, -0.5f, 0.75007504f, 1.0f),
                AnimationElement.RotationMethod.None, 
                0.0f, 
                Color.One);

            return new GraphicElement(glyph, 1);
        }

        /// <summary>
        /// The returned element samples only the width by height corner of a power-of-two render
        /// target.
        /// </summary>
        internal GraphicElement RenderToTexture(string name, Action renderAction, Action resetGraphics, int width, int height)
        {
            // Calculate the padded width and height
            var paddedWidth = width.NearestLargerPowerOf2();
            var paddedHeight = height.NearestLargerPowerOf2();

            // Dispose any previously cached texture and get a new render target from the graphics driver
            Texture texture;
            // Elements returned by an earlier call with the same name still point at the texture
            // disposed here.
            if (this._compoundTextures.TryGetValue(name, out texture))
            {
                texture.Dispose();
            }

            texture = this._graphicsManager.GetTexture(paddedWidth, paddedHeight, renderAction, resetGraphics);
            
            this._compoundTextures[name] = texture;
            
            // Put the rendered texture onto a quadrangle
            var quad = GetMutableQuadrangle(-width / 2, -height / 2, width, height);
            // The flipped corners are saved as the quad's state before it is wrapped.
            quad.FlipVertically();
            quad.SaveState();

            // Put the rendered texture onto a GraphicElement and return it
            return new GraphicElement(
                new AnimationElement(
                    new TextureArea(
                        texture,
                        GetQuadrangle(0.0f, 0.0f, (float)width / paddedWidth, (float)height / paddedHeight)),
                    quad,
                    AnimationElement.RotationMethod.None,
                    0.0f,
                    Color.One),
                1);
        }
    }
}
