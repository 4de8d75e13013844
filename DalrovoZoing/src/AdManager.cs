/*
 * Routes ad sizing, showing and hiding through three delegates supplied by the host, so game code
 * can reserve space for an ad and toggle it without platform calls. The public constructor turns
 * ads on. The shared NoAds instance comes from the private constructor, reports a zero size and
 * ignores show and hide requests.
 */
using Dalrovo.MediaFramework.Graphics;
using System;

namespace Dalrovo.Zoing
{
    public class AdManager
    {
        private AdManager()
        {
            CanShowAds = false;
            _adDisplayer = (ad) => { };
            _adHider = () => { };
        }
        public AdManager(Func<MediaFramework.Graphics.Size> adSizeProvider, Action<AdUnit> adDisplayer, Action adHider)
        {
            CanShowAds = true;
            _adSizeProvider = adSizeProvider;
            _adDisplayer = adDisplayer;
            _adHider = adHider;
        }

        public bool CanShowAds { get; private set; }
        public static AdManager NoAds { get { return _NoAds; } }

        public MediaFramework.Graphics.Size AdSize
        {
            get
            {
                // The provider is skipped when ads are off, which NoAds depends on because it
                // never sets one.
                return CanShowAds ? _adSizeProvider() : MediaFramework.Graphics.Size.Zero;
            }
        }

        public void ShowAd(AdUnit ad)
        {
            _adDisplayer(ad);
        }

        public void HideAd()
        {
            _adHider();
        }

        private readonly Func<MediaFramework.Graphics.Size> _adSizeProvider;
        private readonly Action<AdUnit> _adDisplayer;
        private readonly Action _adHider;
        private static readonly AdManager _NoAds = new AdManager();
    }
}
