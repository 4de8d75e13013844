/*
 * Models asset kinds as a fixed set of shared instances, because the private constructor limits
 * callers to Icon, Launch, None and ScreenshotStartScreen. The constructor sets only Kind, so
 * Level stays null on each of them.
 */
using Dalrovo.Zoing.Levels;

namespace Dalrovo.Zoing.Screens
{
    public class AssetType
    {
        public enum AssetKind
        {
            Icon,
            Launch,
            ScreenshotLevel,
            ScreenshotStartScreen,

            None
        };

        private AssetType(AssetKind asset)
        {
            Kind = asset;
        }

        public AssetKind Kind { get; }
        public Level Level { get; }

        public static readonly AssetType Icon = new AssetType(AssetKind.Icon),
                                         Launch = new AssetType(AssetKind.Launch),
                                         None = new AssetType(AssetKind.None),
                                         ScreenshotStartScreen = new AssetType(AssetKind.ScreenshotStartScreen);
    }
}
