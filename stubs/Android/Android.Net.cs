// Stand-in for Mono.Android's Android.Net: there is no network here.
namespace Android.Net
{
    public class ConnectivityManager
    {
        /// <summary>
        /// Always null, as Android answers with no network active.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo => null;
    }

    public class NetworkInfo
    {
        public bool IsAvailable { get; }
        public bool IsConnected { get; }
    }

    public class Uri
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
