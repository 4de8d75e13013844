/*
 * Bundles the services and callbacks that game code shares: file, settings, logging, graphics,
 * audio, ads, levels, saved games and platform actions. The public constructor builds a
 * TextureFactory over Settings and a new SavedGameManager from the injected parts. The internal
 * constructor makes a derived provider that shares the master's managers and actions but silences
 * audio, turns off ads, reports a fixed screen size and follows the master's orientation.
 * ScreenSize and CurrentOrientation call their providers on every read, so they reflect current
 * values rather than ones captured at construction.
 */
namespace Dalrovo.Zoing
{
    using System;
    using Dalrovo.Infrastructure.IO;
    using Dalrovo.MediaFramework;
    using Dalrovo.MediaFramework.Audio;
    using Dalrovo.MediaFramework.Device;
    using Dalrovo.MediaFramework.Graphics;
    using Dalrovo.Zoing.Levels;
    using Dalrovo.Zoing.MediaTools;

    public class ResourceProvider
    {
        private readonly Func<Size> _sizeProvider;
        private readonly Func<Orientation> _orientationProvider;

        public ResourceProvider(
            FileManager fileManager,
            Settings settings,
            ZoingLogger logger,
            GraphicsManager graphicsManager,
            AudioManager audioManager,
            Func<DefinedSample, AudioSample> sampleProvider,
            Func<Size> sizeProvider,
            Func<Orientation> orientationProvider,
            AdManager adManager,
            LevelManager levelManager,
            Action<string> urlLauncher,
            Action<Image> imageSaver,
            Action<ShareInfo> achievementSharer)
        {
            logger.LogDebug("new " + typeof(ResourceProvider).Name, true);

            this.FileManager = fileManager;
            this.Settings = settings;
            this.Logger = logger;

            this.GraphicsManager = graphicsManager;
            // The skin callbacks read Settings each time, while every skin listed now is parsed
            // immediately.
            this.TextureFactory = new TextureFactory(this.GraphicsManager, this.Settings.GetPathToAsset, this.Settings.GetTextAsset, () => this.Settings.Skin, () => this.Settings.Skins);

            this.AudioManager = audioManager;
            this.AudioSampleProvider = sampleProvider;

            this._sizeProvider = sizeProvider;
            this._orientationProvider = orientationProvider;
            this.AdManager = adManager;

            this.LevelManager = levelManager;
            this.SavedGameManager = new SavedGameManager(this.FileManager, this.Logger);

            this.OpenUrl = urlLauncher;
            this.SaveImage = imageSaver;
            this.ShareAchievement = achievementSharer;
        }

        /// <summary>
        /// Texture factory, level manager and saved-game manager are the master's own objects, so
        /// state in them is shared with the master.
        /// </summary>
        internal ResourceProvider(ResourceProvider master, int width, int height)
        {
            master.Logger.LogDebug("new " + typeof(ResourceProvider).Name, true);

            this.FileManager = master.FileManager;
            this.Settings = master.Settings;
            this.Logger = master.Logger;

            this.GraphicsManager = master.GraphicsManager;
            this.TextureFactory = master.TextureFactory;

            // Audio and sample lookups return no-op instances, so sounds requested through this
            // provider are not heard.
            this.AudioManager = NoOpAudioManager.Instance;
            this.AudioSampleProvider = _ => NoOpAudioSample.Instance;

            // Screen size is fixed to the given width and height, for example 320 by 480, whatever
            // the device reports.
            this._sizeProvider = () => new Size(width, height);
            // Evaluated on each read, so it follows later changes in the master's orientation.
            this._orientationProvider = () => master.CurrentOrientation;
            this.AdManager = AdManager.NoAds;

            this.LevelManager = master.LevelManager;
            this.SavedGameManager = master.SavedGameManager;

            this.OpenUrl = master.OpenUrl;
            this.SaveImage = master.SaveImage;
            this.ShareAchievement = master.ShareAchievement;
        }

        public FileManager FileManager { get; }

        public Settings Settings { get; }

        public ZoingLogger Logger { get; }

        public GraphicsManager GraphicsManager { get; }

        public TextureFactory TextureFactory { get; }

        public AudioManager AudioManager { get; }

        public Func<DefinedSample, AudioSample> AudioSampleProvider { get; }

        public Size ScreenSize
        {
            get
            {
                return this._sizeProvider();
            }
        }

        public Orientation CurrentOrientation
        {
            get
            {
                // A null orientation provider yields the enum's default value instead of throwing.
                return this._orientationProvider == null ? default(Orientation) : this._orientationProvider();
            }
        }

        public AdManager AdManager { get; }
        
        public Action<string> OpenUrl { get; }

        public Action<Image> SaveImage { get; }

        public Action<ShareInfo> ShareAchievement { get; }

        public LevelManager LevelManager { get; }

        public SavedGameManager SavedGameManager { get; }
    }
}
