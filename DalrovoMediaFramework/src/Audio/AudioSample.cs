/*
 * Describes one playable sound: a name, a function that supplies its data, and playback settings.
 * Play stores position, distance range and looping on the sample before handing it to its
 * AudioManager, so the manager reads the new settings from the sample. Stop likewise passes the
 * sample back to the manager.
 */
using System;
using System.Diagnostics;
using Dalrovo.MediaFramework.Graphics;

namespace Dalrovo.MediaFramework.Audio
{
    public class AudioSample
    {
        #region Fields

        private readonly AudioManager _audioManager;
        private readonly Func<object> _dataProvider;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _minDistance;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _maxDistance;

        #endregion

        #region Constructors

        public AudioSample(AudioManager audioManager, string name, Func<object> dataProvider)
        {
            _audioManager = audioManager;
            _dataProvider = dataProvider;
            Name = name;
        }

        #endregion

        #region Properties

        public string Name { get; }

        public Point3D Position { get; set; }

        /// <summary>
        /// Write-only: the distance values are kept in private fields and cannot be read back
        /// through these properties.
        /// </summary>
        public float MinDistance { set { _minDistance = value; } }

        public float MaxDistance { set { _maxDistance = value; } }

        public bool Loop { get; set; }
        
        #endregion

        #region Methods

        public void Play(Point3D position, float minDistance, float maxDistance, bool loop)
        {
            Position = position;
            MinDistance = minDistance;
            MaxDistance = maxDistance;
            Loop = loop;

            _audioManager.PlaySample(this);
        }

        public void Stop()
        {
            _audioManager.StopSample(this);
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Internal so that AudioManager.GetAudioData can call the provider.
        /// </summary>
        internal Func<object> DataProvider => _dataProvider;

        #endregion

    }
}
