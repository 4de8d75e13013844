// Stand-in for Google Mobile Ads (Android.Gms.Ads): a banner loads at once, with nothing in it.
using Android.Content;
using Android.Views;

namespace Android.Gms.Ads
{
    public class AdListener
    {
        public virtual void OnAdClosed()
        {
        }

        public virtual void OnAdLoaded()
        {
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdSize
    {
        private AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public static AdSize Banner { get; } = new AdSize(320, 50);

        public int Width { get; }
        public int Height { get; }
    }

    public class AdView : View
    {
        public AdView(Context context)
            : base(context)
        {
        }

        public AdListener AdListener { get; set; }
        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }

        public void LoadAd(AdRequest request)
        {
            // As on a device, the listener hears of the load later on the main thread.
            Post(() => AdListener?.OnAdLoaded());
        }
    }
}
