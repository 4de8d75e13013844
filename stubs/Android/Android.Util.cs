// Stand-in for Mono.Android's Android.Util: a high-density (hdpi) screen, as phones of 540x960 pixels have.
namespace Android.Util
{
    public class DisplayMetrics
    {
        public float Density => 1.5f;
    }
}
