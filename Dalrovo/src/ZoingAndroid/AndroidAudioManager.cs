/*
 * Plays sound samples through an Android SoundPool, panned from left to right by each sample's
 * horizontal position. Each sample name is loaded into the pool once, and its sound id is reused
 * after that. A sample that cannot start is queued. PlayFailedSamples, which GLView passes to the
 * game view each frame, retries that queue and keeps only the samples that fail again. The width
 * used for panning comes from SetListenerPosition.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Media;
using Dalrovo.MediaFramework.Audio;
using Dalrovo.MediaFramework.Graphics;

namespace Dalrovo.ZoingAndroid
{
    public class AndroidAudioManager : Dalrovo.MediaFramework.Audio.AudioManager
    {
        private readonly SoundPool _soundPool;
        private readonly Func<bool> _isMutedProvider;
        private readonly Dictionary<string, int> _loadedSounds;

        private Queue<AndroidAudioSample> _samplesToPlay;
        /// <summary>
        /// Taken as twice the listener position, so a listener at (400, 300) gives 800 by 600.
        /// </summary>
        private Size _screenSize;

        public AndroidAudioManager(MainActivity activity, Func<bool> isMutedProvider)
        {
            // Allows up to 10 simultaneous streams on the music audio stream.
            _soundPool = new SoundPool(10, Stream.Music, 0);
            _isMutedProvider = isMutedProvider;
            _loadedSounds = new Dictionary<string, int>();
            _samplesToPlay = new Queue<AndroidAudioSample>();
        }

        protected override bool IsMuted => _isMutedProvider();

        public override void SetListenerPosition(Point3D position)
        {
            _screenSize = new Size(position.X * 2, position.Y * 2);
        }

        protected override void PlaySample(AudioSample sample)
        {
            if (IsMuted)
            {
                return;
            }

            TryToPlaySample(_samplesToPlay, (AndroidAudioSample)sample);
        }

        internal void PlayFailedSamples()
        {
            Queue<AndroidAudioSample> failedSamples = new Queue<AndroidAudioSample>();
            foreach (AndroidAudioSample sample in _samplesToPlay)
            {
                TryToPlaySample(failedSamples, sample);
            }

            _samplesToPlay = failedSamples;
        }

        private void TryToPlaySample(Queue<AndroidAudioSample> failedSamples, AndroidAudioSample sample)
        {
            if (!_loadedSounds.TryGetValue(sample.Name, out int soundId))
            {
                soundId = _soundPool.Load((AssetFileDescriptor)GetAudioData(sample), 1);
                _loadedSounds.Add(sample.Name, soundId);
            }

            // The right volume is the share of the width to the left of the sample: X 200 on a
            // width of 800 gives right 0.25 and left 0.75.
            float rightVolume = GetPercentageToMax(0, _screenSize.Width, sample.Position.X);
            float leftVolume = 1 - rightVolume;

            // SoundPool returns stream id 0 when it cannot play. A loop value of -1 repeats until
            // stopped, and 0 plays once. Looping samples are not queued for retry.
            sample.StreamId = _soundPool.Play(soundId, leftVolume, rightVolume, 1, sample.Loop ? -1 : 0, 1f);
            if (sample.StreamId == 0 && !sample.Loop)
            {
                failedSamples.Enqueue(sample);
            }
        }

        private static float GetPercentageToMax(float min, float max, float value)
        {
            return (value - min) / (max - min);
        }

        protected override void StopSample(AudioSample sample)
        {
            _soundPool.Stop(((AndroidAudioSample)sample).StreamId);
        }
    }
}
