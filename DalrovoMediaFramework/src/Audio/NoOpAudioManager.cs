/*
 * Gives a single shared AudioManager that does nothing: listener moves and sample play and stop
 * calls are dropped, and it always reports itself muted.
 */
using Dalrovo.MediaFramework.Graphics;

namespace Dalrovo.MediaFramework.Audio
{
    /// <summary>
    /// Null-object audio back end: it plays nothing and counts as muted.
    /// </summary>
    public sealed class NoOpAudioManager : AudioManager
    {
        private static readonly NoOpAudioManager _Singleton = new NoOpAudioManager();

        /// <summary>
        /// The private constructor keeps Instance the only object of this type.
        /// </summary>
        private NoOpAudioManager() { }

        public static NoOpAudioManager Instance { get { return _Singleton; } }

        public override void SetListenerPosition(Point3D position) { }

        protected internal override void PlaySample(AudioSample sample) { }

        protected internal override void StopSample(AudioSample sample) { }

        protected override bool IsMuted { get { return true; } }
    }
}
