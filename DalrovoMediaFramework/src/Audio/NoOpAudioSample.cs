namespace Dalrovo.MediaFramework.Audio
{
    /// <summary>
    /// Null-object sample with no data, bound to NoOpAudioManager, so playing it does nothing.
    /// </summary>
    public sealed class NoOpAudioSample : AudioSample
    {
        private static readonly NoOpAudioSample _Singleton = new NoOpAudioSample();

        private NoOpAudioSample()
            : base(NoOpAudioManager.Instance, string.Empty, () => null)
        {
        }

        public static NoOpAudioSample Instance { get { return _Singleton; } }
    }
}
