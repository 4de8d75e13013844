// Stand-in for Mono.Android's Android.Media: there is no sound device, so a sound pool only keeps track of ids.
using System.Collections.Generic;
using System.IO;
using Android.Content.Res;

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
        private readonly HashSet<int> _streams = new HashSet<int>();
        private int _lastSoundId;
        private int _lastStreamId;

        public SoundPool(int maxStreams, Stream streamType, int srcQuality)
        {
        }

        /// <summary>
        /// Answers a new sound id, or 0 when the asset does not exist.
        /// </summary>
        public int Load(AssetFileDescriptor afd, int priority)
        {
            if (!File.Exists(afd.Path))
            {
                return 0;
            }

            _sounds.Add(++_lastSoundId);
            return _lastSoundId;
        }

        /// <summary>
        /// Answers a new stream id, or 0 when the sound was never loaded.
        /// </summary>
        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            if (!_sounds.Contains(soundID))
            {
                return 0;
            }

            _streams.Add(++_lastStreamId);
            return _lastStreamId;
        }

        public void Stop(int streamID)
        {
            _streams.Remove(streamID);
        }
    }

    public enum Stream
    {
        Music = 3
    }
}
