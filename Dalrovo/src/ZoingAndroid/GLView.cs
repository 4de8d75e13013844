/*
 * Hosts the game on an OpenGL ES 2 surface and wires the platform-independent game view to Android
 * services: asset and file access, settings, levels, audio, ads, downloads, sharing and touch
 * input. The game view is built lazily in the first rendered frame. Each frame then renders
 * through it while retrying failed audio samples. Pause and Resume from the activity are forwarded
 * only once that view exists. Ads are kept one per ad unit and can all be hidden at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

using Android.Content;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

using OpenTK.Graphics;
using OpenTK.Platform.Android;

using Dalrovo.Infrastructure.IO;
using Dalrovo.MediaFramework.Audio;
using Dalrovo.MediaFramework.Device;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing;
using Dalrovo.Zoing.Levels;
using Dalrovo.Zoing.MediaTools;
using Dalrovo.Zoing.Screens;

namespace Dalrovo.ZoingAndroid
{
    [SuppressMessage("ReSharper", "RedundantDelegateCreation")]
    public class GLView : AndroidGameView
    {
        private const string _DirectoryMedia = "Media";

        /// <summary>
        /// Immersive full-screen system UI flags, set only on API 19 and later. SetVisibilityFlags
        /// compares against them before writing.
        /// </summary>
        private readonly int _VisibilityFlags;
        private readonly Func<Orientation> _orientationProvider;
        private readonly MainActivity _activity;
        /// <summary>
        /// Either "48k" or "44.1k", picked from the device output rate and used as the suffix of
        /// every audio file name.
        /// </summary>
        private readonly string _audioSampleRate;

        private Dalrovo.Zoing.View _view;
        /// <summary>
        /// Created in CreateView, which runs before the first frame reads this field.
        /// </summary>
        private AndroidAudioManager _audioManager;

        /// <summary>
        /// Point where the current touch began. It is kept from Down until the next Down, so Move
        /// and Up can report the drag from it.
        /// </summary>
        private Dalrovo.MediaFramework.Graphics.Point _firstTouch;
        private Dalrovo.MediaFramework.Graphics.Point _lastTouch;

        /// <summary>
        /// Banners already added to the content view, keyed by ad unit. The hide action walks all
        /// of them.
        /// </summary>
        private Dictionary<AdUnit, AdView> _loadedAds = new Dictionary<AdUnit, AdView>();

        public GLView(MainActivity activity, Func<Orientation> orientationProvider)
            : base(activity)
        {
            _activity = activity;
            _orientationProvider = orientationProvider;

            if ((int)Build.VERSION.SdkInt >= 19)
            {
                _VisibilityFlags = (int) (SystemUiFlags.ImmersiveSticky | SystemUiFlags.HideNavigation | SystemUiFlags.LayoutFullscreen | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutStable | SystemUiFlags.Fullscreen | SystemUiFlags.LowProfile);
                SetVisibilityFlags();
            }

            if ((int)Build.VERSION.SdkInt >= 17)
            {
                string sampleRateText = ((Android.Media.AudioManager)activity.GetSystemService(Context.AudioService)).GetProperty(Android.Media.AudioManager.PropertyOutputSampleRate);
                // Only the exact string "48000" selects the 48k files; any other reported rate
                // uses the 44.1k set.
                _audioSampleRate = sampleRateText == "48000" ? "48k" : "44.1k";
            }

            // Requests an OpenGL ES 2 context for the surface.
            ContextRenderingApi = GLVersion.ES2;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Run starts the render loop that calls OnRenderFrame.
            Run();
        }

        protected override void OnRenderFrame(OpenTK.FrameEventArgs e)
        {
            base.OnRenderFrame(e);

            // The game view is created in the first frame, when the context is current and the
            // size is known. Samples that failed to play are retried once a frame.
            if (_view == null)
            {
                _view = CreateView();
            }

            _view.RenderFrame(_audioManager.PlayFailedSamples, SwapBuffers);
        }

        private FileManager CreateFileManager()
        {
            string rootDirectory = Context.FilesDir.AbsolutePath;
            // Makes relative paths used by the file manager resolve under the app's private files
            // directory.
            Directory.SetCurrentDirectory(rootDirectory);

            MD5 hasher = MD5.Create();
            // Hash function for the file manager: the text's UTF-16 bytes go through MD5, and each
            // of the 16 bytes becomes two lowercase hex digits. Every result is therefore 32
            // characters; for example, a byte of 10 gives "0a".
            return new FileManager(text => string.Join(String.Empty, hasher.ComputeHash(Encoding.Unicode.GetBytes(text)).Select(oneByte => oneByte.ToString("x2", CultureInfo.InvariantCulture))),
                                   Directory.Exists,
                                   path => Directory.CreateDirectory(path),
                                   path => Directory.Delete(path, true),
                                   Directory.GetFiles,
                                   File.Exists,
                                   File.Delete,
                                   File.ReadAllText,
                                   File.WriteAllText,
                                   File.AppendAllText,
                                   Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        }

        private Settings CreateSettings(FileManager fileManager, ZoingLogger logger)
        {
            return new Settings(fileManager,
                                Context.Assets.List(_DirectoryMedia).Where(item => Context.Assets.List(Path.Combine(_DirectoryMedia, item)).Length > 0),
                                ResolveAsset,
                                Context.Assets.Open,
                                async (url, callback) =>
                                {
                                    await DownloadFile(logger, url, callback);
                                });
        }

        /// <summary>
        /// Finds an asset by trying Media/fileName, then moving the file one folder up each time it
        /// is missing. For "Skin/Sounds/x.wav" it tries Media/Skin/Sounds, then Media/Skin, then
        /// Media.
        /// </summary>
        private string ResolveAsset(string fileName)
        {
            fileName = Path.Combine(_DirectoryMedia, fileName);
            while (!Context.Assets.List(Path.GetDirectoryName(fileName)).Contains(Path.GetFileName(fileName)))
            {
                fileName = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(fileName)), Path.GetFileName(fileName));
            }
            return fileName;
        }

        /// <summary>
        /// Downloads url only when an active network is connected and available. With no network,
        /// or a null document, the callback is never called; on success the document reaches
        /// callback through Invoke.
        /// </summary>
        private async Task DownloadFile(ZoingLogger logger, string url, Action<string> callback)
        {
            Android.Net.ConnectivityManager connectivityManager = ((Android.Net.ConnectivityManager)_activity.GetSystemService(Context.ConnectivityService));
            NetworkInfo currentNetwork = connectivityManager.ActiveNetworkInfo;

            if (currentNetwork != null && currentNetwork.IsConnected && currentNetwork.IsAvailable)
            {
                string document = await DownloadManager.DownloadFile(logger, url);

                if (document != null)
                {
                    this.Invoke(() => callback(document));
                }
            }
        }

        /// <summary>
        /// Gives the ad manager three actions: the banner size in pixels, a show action per ad unit
        /// and a hide-all action.
        /// </summary>
        private AdManager CreateAdManager()
        {
            AdRequest request = new AdRequest.Builder().Build();
            // The banner size is in density-independent units, so it is scaled by screen density:
            // 320 by 50 at density 2 gives 640 by 100.
            return new AdManager(() => new Dalrovo.MediaFramework.Graphics.Size(AdSize.Banner.Width, AdSize.Banner.Height) * Resources.DisplayMetrics.Density,
                                 adUnit => this.Invoke(() =>
                                                       {
                                                           // A later request for the same ad unit loads its
                                                           // banner again, so the content view holds one
                                                           // AdView per unit and hiding reaches it.
                                                           if (_loadedAds.TryGetValue(adUnit, out AdView shown))
                                                           {
                                                               shown.LoadAd(request);
                                                               return;
                                                           }

                                                           AdView ad = new AdView(_activity)
                                                                       {
                                                                           AdSize = AdSize.Banner,
                                                                           AdUnitId = "ca-app-pub-0000000000000000/0000000000"
                                                                       };
                                                           ad.LoadAd(request);
                                                           // Once a load finishes the banner is shown, and
                                                           // closing it starts a new load with the same
                                                           // request.
                                                           ad.AdListener = new Listener(() => ad.Visibility = ViewStates.Visible, () => ad.LoadAd(request));

                                                           _loadedAds[adUnit] = ad;

                                                           _activity.AddContentView(ad, null);
                                                       }),
                                 () =>
                                 {
                                     // Hiding only changes visibility; the views stay in the
                                     // layout and in the dictionary. The next show reloads them,
                                     // and they become visible again once the load completes.
                                     foreach (AdView ad in _loadedAds.Values)
                                     {
                                         ad.Visibility = ViewStates.Gone;
                                     }
                                 });
        }

        [SuppressMessage("ReSharper", "RedundantArgumentDefaultValue")]
        private AudioSample GetAudioSample(AudioManager audioManager, Settings settings, DefinedSample sample)
        {
            return new AndroidAudioSample(audioManager,
                                          string.Format("{0}|{1}", settings.Skin, sample),
                                          () => Context.Assets.OpenFd(settings.GetPathToAsset(settings.Skin, string.Format("{0}-{1}.wav", sample, _audioSampleRate))));
        }

        [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
        private LevelManager CreateLevelManager(FileManager fileManager)
        {
            return new LevelManager(fileManager,
                                    () =>
                                    {
                                        using (StreamReader reader = new StreamReader(Context.Assets.Open(Path.Combine("Levels", "Index.xml"))))
                                        {
                                            return reader.ReadToEnd();
                                        }
                                    },
                                    file =>
                                    {
                                        using (StreamReader reader = new StreamReader(Context.Assets.Open(Path.Combine("Levels", file + ".xml"))))
                                        {
                                            return reader.ReadToEnd();
                                        }
                                    });
        }

        private void OpenUrl(string url)
        {
            // Opens the url in whatever activity handles a view intent, such as a browser.
            _activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
        }

        public override void Pause()
        {
            base.Pause();

            // Null until the first frame has created the game view.
            if (_view != null)
            {
                _view.Pause();
            }
        }

        public override void Resume()
        {
            base.Resume();

            if (_view != null)
            {
                _view.Resume();
            }
        }

        public void ReduceMemoryUsage()
        {
            _view.ReduceMemoryUsage();
        }

        private void SetVisibilityFlags()
        {
            if ((int)Build.VERSION.SdkInt >= 19 && (int)SystemUiVisibility != _VisibilityFlags)
            {
                SystemUiVisibility = (StatusBarVisibility)_VisibilityFlags;
            }
        }

        private Dalrovo.Zoing.View CreateView()
        {
            // Offline mode logs to Firebase; otherwise lines go to the console and benchmark data
            // goes to LogBenchmarkDataAsync.
            ZoingLogger logger = Constants.HasMode(RunModes.OfflineMode) ? new FirebaseLogger() : new LocalLogger(Console.WriteLine, LogBenchmarkDataAsync);

            FileManager fileManager = CreateFileManager();
            Settings settings = CreateSettings(fileManager, logger);
            // Also assigned to the field so OnRenderFrame can pass its PlayFailedSamples to the
            // view. Mute is read from settings on every check, so changing it takes effect at
            // once.
            AndroidAudioManager audioManager = _audioManager = new AndroidAudioManager(_activity, () => settings.Mute);

            // Width and Height are taken once here, when the first frame runs.
            return new Dalrovo.Zoing.View(Width,
                            Height,
                            logger,
                            fileManager,
                            settings,
                            OpenUrl,
                            Thread.Sleep,
                            _orientationProvider,
                            CreateAdManager(),
                            audioManager,
                            sample => GetAudioSample(audioManager, settings, sample),
                            AndroidGraphicsManager.CreateInstance(Context, settings),
                            CreateLevelManager(fileManager),
                            AssetType.None,
                            _ => {},
                            e => Sharer.ShareAchievement(_activity, e, logger));
        }

        [SuppressMessage("Microsoft.Reliability", "CA2007:ConsiderCallingConfigureAwaitOnTheResultOfAnAwaitedTask", Justification = "Necessary for Firebase.")]
        public async void LogBenchmarkDataAsync(string filename, string text)
        {
            NameValueCollection parameters = HttpUtility.ParseQueryString(String.Empty);
            parameters.Add("filename", string.Format("{0:s} {1} {2} {3} {4}.txt", DateTime.Now, Build.Model, Build.Manufacturer, Build.VERSION.Release, filename));
            parameters.Add("data", text);

            UriBuilder builder = new UriBuilder("http://10.0.0.7:8123/UploadBenchmarkData");
            builder.Port = 8123;
            builder.Query = parameters.ToString();

            using (HttpClient client = new HttpClient())
            {
                await client.GetAsync(builder.Uri);
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            base.OnTouchEvent(e);

            if (_view == null)
            {
                // Touches that arrive before the game view exists are consumed and dropped.
                return true;
            }

            // Only Down, Move and Up are forwarded; other actions such as Cancel are ignored. Each
            // call passes where the touch began and where it is now, and the last argument is true
            // only when the finger lifts.
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    _firstTouch = _lastTouch = new Dalrovo.MediaFramework.Graphics.Point(e.GetX(), e.GetY());
                    _view.HandleTouch(_firstTouch, _lastTouch, false);
                    break;

                case MotionEventActions.Up:
                    _lastTouch = new Dalrovo.MediaFramework.Graphics.Point(e.GetX(), e.GetY());
                    _view.HandleTouch(_firstTouch, _lastTouch, true);
                    break;

                case MotionEventActions.Move:
                    _lastTouch = new Dalrovo.MediaFramework.Graphics.Point(e.GetX(), e.GetY());
                    _view.HandleTouch(_firstTouch, _lastTouch, false);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Adapts AdListener callbacks to the two actions given at construction.
        /// </summary>
        private class Listener : AdListener
        {
            private readonly Action _onAdLoadedHandler;
            private readonly Action _onAdClosedHandler;

            public Listener(Action onAdLoadedHandler, Action onAdClosedHandler)
            {
                _onAdLoadedHandler = onAdLoadedHandler;
                _onAdClosedHandler = onAdClosedHandler;
            }

            public override void OnAdLoaded()
            {
                _onAdLoadedHandler.Invoke();
            }

            public override void OnAdClosed()
            {
                _onAdClosedHandler.Invoke();
            }
        }
    }
}
