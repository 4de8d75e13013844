/*
 * Measures rendering speed on a stopwatch. IncrementFrames adds the reported frames. Once the
 * checkpoint interval has passed since the last checkpoint, LogCheckpoint turns that window's
 * frames into a rate, updates the lowest and highest rates and, if collection is on, appends the
 * rate to a log trimmed to the maximum count. Paused stops and restarts the stopwatch, so paused
 * time is not counted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Dalrovo.Infrastructure.Analytics
{
	public class PerformanceData
	{
		private readonly TimeSpan _checkpointInterval;
		private readonly Int32 _maxLogLength;
		private readonly LinkedList<Tuple<TimeSpan, Double>> _fpsLog;
		private readonly Stopwatch _timer;
		private readonly Boolean _collectFpsEntries;

		private TimeSpan _previousIncrement;
		private TimeSpan _previousCheckpoint;
		private Int32 _previousFramesRendered;

		public PerformanceData(TimeSpan checkpointInterval, Int32 maxLogCount, Boolean collectFpsEntries)
		{
			_checkpointInterval = checkpointInterval;
			_maxLogLength = maxLogCount;
			_collectFpsEntries = collectFpsEntries;
			_fpsLog = new LinkedList<Tuple<TimeSpan, Double>>();
			_timer = new Stopwatch();
		}

		/// <summary>
		/// Must be called before tracking starts, because the constructor leaves the timer stopped
		/// and the lowest/highest values at zero. Frames start again from zero, so each screen
		/// counts only its own.
		/// </summary>
		public void Clear()
		{
			_fpsLog.Clear();
			_timer.Reset();
			_timer.Start();
			_previousIncrement = TimeSpan.Zero;
			_previousCheckpoint = TimeSpan.Zero;
			_previousFramesRendered = 0;
			this.Frames = 0;
			// Starting from the extremes makes the first checkpoint's rate both the lowest and the
			// highest; until a checkpoint runs, these extremes are what the properties return.
			this.LowestFps = double.MaxValue;
			this.HighestFps = double.MinValue;
		}

		public void StopTracking()
		{
			_timer.Stop();
			this.LogCheckpoint();
		}

		public Boolean Paused
		{
			set
			{
				if (value)
				{
					_timer.Stop();
				}
				else
				{
					_timer.Start();
				}
			}
		}

		public TimeSpan Elapsed
		{
			get
			{
				return _timer.Elapsed;
			}
		}

		public TimeSpan ElapsedSinceIncrement
		{
			get
			{
				return _timer.Elapsed - _previousIncrement;
			}
		}

		public TimeSpan ElapsedSinceCheckpoint
		{
			get
			{
				return _timer.Elapsed - _previousCheckpoint;
			}
		}

		private void LogCheckpoint()
		{
			// Checkpoints are taken only while the stopwatch runs, so none is recorded while
			// Paused is true.
			if (_timer.IsRunning)
			{
				var elapsed = _timer.Elapsed - _previousCheckpoint;
				// For example, 150 frames since the last checkpoint over 2.5 seconds gives 60.
				var fps = (this.Frames - _previousFramesRendered) / elapsed.TotalSeconds;

				_previousCheckpoint = _timer.Elapsed;
				_previousFramesRendered = this.Frames;

				this.LowestFps = Math.Min(this.LowestFps, fps);
				this.HighestFps = Math.Max(this.HighestFps, fps);

				if (_collectFpsEntries)
				{
					_fpsLog.AddLast(new Tuple<TimeSpan, Double>(_previousCheckpoint, fps));

					if (_fpsLog.Count > _maxLogLength)
					{
						_fpsLog.RemoveFirst();
					}
				}
			}
		}

		public void IncrementFrames(Int32 frames)
		{
			this.Frames += frames;
			_previousIncrement = _timer.Elapsed;

			if ((this.ElapsedSinceCheckpoint) >= _checkpointInterval)
			{
				LogCheckpoint();
			}
		}

		public Int32 Frames { get; private set; }

		public Double LowestFps { get; private set; }

		public Double HighestFps { get; private set; }

		public Double AverageFps
		{
			get
			{
				// Uses all frames since Clear over all running time, including the part after the
				// last checkpoint: 300 frames in 5 seconds gives 60.
				return this.Frames / this.Elapsed.TotalSeconds;
			}
		}

		public Tuple<TimeSpan, Double> LatestFps
		{
			get
			{
				// Returns null until a rate has been logged, and always when collection is off.
				return _fpsLog.LastOrDefault();
			}
		}

		public IEnumerable<Tuple<TimeSpan, Double>> FpsEntries
		{
			get
			{
				// The Select wrapper keeps callers from casting back to the list; it is lazy, so
				// enumerating while a checkpoint adds or drops an entry throws
				// InvalidOperationException.
				return _fpsLog.Select(item => item);
			}
		}
	}
}
