// Stand-in for Mono.Android's Android.Media: there is no sound device, so a sound pool only keeps track of ids and volumes.
using System.Collections.Generic;
using System.IO;
using Android.Content.Res;
using Android.Views;

namespace Android.Media
{
    public class AudioManager
    {
        public const string PropertyOutputSampleRate = "android.media.property.OUTPUT_SAMPLE_RATE";

        public string GetProperty(string key)
        {
            return key == PropertyOutputSampleRate ? "48000" : null;
        }
    }

    public class SoundPool
    {
        private readonly HashSet<int> _sounds = new HashSet<int>();
        private int _lastSoundId;
        private int _lastStreamId;

        public SoundPool(int maxStreams, Stream streamType, int srcQuality)
        {
        }

        /// <summary>
        /// The streams playing, each with its sound id and left and right volumes.
        /// </summary>
        internal Dictionary<int, (int Sound, float Left, float Right)> Streams { get; } = new Dictionary<int, (int, float, float)>();

        /// <summary>
        /// Answers a new sound id, or 0 when the asset does not exist. As on a device, the sound
        /// loads in the background: it plays from the next turn of the main thread on.
        /// </summary>
        public int Load(AssetFileDescriptor afd, int priority)
        {
            if (!File.Exists(afd.Path))
            {
                return 0;
            }

            int soundId = ++_lastSoundId;
            View.PostToMainThread(() => _sounds.Add(soundId));
            return soundId;
        }

        /// <summary>
        /// Answers a new stream id, or 0 when the sound is not loaded yet or was never loaded.
        /// </summary>
        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            if (!_sounds.Contains(soundID))
            {
                return 0;
            }

            Streams.Add(++_lastStreamId, (soundID, leftVolume, rightVolume));
            return _lastStreamId;
        }

        public void Stop(int streamID)
        {
            Streams.Remove(streamID);
        }
    }

    public enum Stream
    {
        Music = 3
    }
}
