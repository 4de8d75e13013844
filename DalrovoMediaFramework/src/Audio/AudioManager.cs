/*
 * Abstract base for an audio back end: subclasses place the listener, play and stop samples and
 * report muting, and GetAudioData fetches a sample's data by calling its provider.
 */
using Dalrovo.MediaFramework.Graphics;

namespace Dalrovo.MediaFramework.Audio
{
    public abstract class AudioManager
    {
        protected AudioManager() { }

        public abstract void SetListenerPosition(Point3D position);

        protected object GetAudioData(AudioSample sample)
        {
            return sample.DataProvider();
        }

        protected internal abstract void PlaySample(AudioSample sample);
        protected internal abstract void StopSample(AudioSample sample);

        protected abstract bool IsMuted { get; }
    }
}
