/*
 * Plays named sounds at 2D game positions: the supplied function maps a name to a sample, the
 * point gets z = 0, the adjuster transforms it, and the sample plays at the fixed maximum volume
 * and is returned.
 */
using Dalrovo.MediaFramework.Audio;
using Dalrovo.MediaFramework.Graphics;
using System;

namespace Dalrovo.Zoing.MediaTools
{
	public class AudioProvider
	{
		private readonly Func<DefinedSample, AudioSample> _sampleProvider;
		private readonly Func<Point3D, Point3D> _positionAdjuster;
		private readonly float _maxVolume;

		public AudioProvider(Func<DefinedSample, AudioSample> sampleProvider, Func<Point3D, Point3D> positionAdjuster, float maxVolume)
		{
			_sampleProvider = sampleProvider;
			_positionAdjuster = positionAdjuster;
			_maxVolume = maxVolume;
		}

		public AudioSample GetSample(DefinedSample sample)
		{
			return _sampleProvider(sample);
		}

		public void Play(AudioSample sample, Point3D position, bool loop)
		{
			// Every play passes its position through the adjuster first.
			sample.Play(_positionAdjuster(position), 0f, _maxVolume, loop);
		}

		public AudioSample Play(DefinedSample name, Point position, bool loop = false)
		{
			var result = GetSample(name);
			Play(result, new Point3D(position.X, position.Y, 0f), loop);
			return result;
		}
	}
}
