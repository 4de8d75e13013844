/*
 * Tracks a ship's timed status as a frame countdown: SetEffect starts it, Tick counts it down each
 * frame and may revert it to Normal, and PercentOfEffect turns it into progress from 0 to 1.
 * CollisionEffectInfo saves the state and the constructor restores it.
 */
namespace Dalrovo.Zoing.GameUI
{
	public class CollisionEffect
	{
		private int _duration;
		private int _framesRemaining;
		private bool _rampDown;
		private bool _returnToNormal;

		public CollisionEffect(CollisionEffectInfo info)
		{
			State = CollisionEffectState.Normal;
			// A default info means nothing was saved, so the effect stays Normal with zeroed
			// counters.
			if(!info.Equals(default(CollisionEffectInfo))) {
				State = info.State;
				_duration = info.Duration;
				_framesRemaining = info.FramesRemaining;
				_rampDown = info.RampDown;
				_returnToNormal = info.ReturnToNormal;
			}
		}

		internal CollisionEffectInfo CollisionEffectInfo
		{
			get { return new CollisionEffectInfo(State, _duration, _framesRemaining, _rampDown, _returnToNormal);
			}
		}

		public CollisionEffectState State
		{
			get;
			private set;
		}

		public void SetEffect(CollisionEffectState state, int duration, bool rampDown, bool returnToNormal)
		{
			State = state;
			_duration = duration;
			_framesRemaining = duration;
			_rampDown = rampDown;
			_returnToNormal = returnToNormal;
		}

		public void Tick()
		{
			if(_returnToNormal) {
				_framesRemaining--;
				if(_framesRemaining <= 0) {
					_framesRemaining = 0;
					State = CollisionEffectState.Normal;
				}
			}
			else if(_framesRemaining > 0) {
				_framesRemaining--;
			}
		}

		public double PercentOfEffect
		{
			get
			{
				if(State == CollisionEffectState.Normal) {
					return 1d;
				}
				// Example: duration 180 with 45 frames left gives 0.25 when ramping down, else
				// 135/180 = 0.75.
				if(_rampDown) {
					return _framesRemaining / (double)_duration;
				}
				return (_duration - _framesRemaining) / (double)_duration;
			}
		}
	}
}
