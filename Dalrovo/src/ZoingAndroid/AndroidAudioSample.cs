/*
 * Audio sample that also keeps the SoundPool stream id from its last play, which
 * AndroidAudioManager uses to stop it.
 */
using System;
using Dalrovo.MediaFramework.Audio;

namespace Dalrovo.ZoingAndroid
{
    public class AndroidAudioSample : AudioSample
    {
        internal AndroidAudioSample(AudioManager audioManager, string name, Func<object> dataProvider)
            : base(audioManager, name, dataProvider)
        {
        }

        internal int StreamId { get; set; }
    }
}
