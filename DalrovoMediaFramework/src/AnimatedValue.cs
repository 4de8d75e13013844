/*
 * Holds a value that moves toward a target over time. BeginAnimation records the start as
 * PreviousValue, along with the target and a duration. Each AdvanceAnimation call adds elapsed
 * time and sets Value through Animator.Interpolate with the chosen Curve. SetValue jumps straight
 * to a value, and SetPercent sets a fraction directly.
 */
using System;
using System.Diagnostics;

namespace Dalrovo.MediaFramework
{
    [DebuggerDisplay("{PreviousValue} < {Value} < {TargetValue}")]
    public class AnimatedValue<T>
    {
        #region Fields

        private double _elapsed;
        private double _duration;

        #endregion

        #region Constructors

        public AnimatedValue(T value, Animator.Curve curve = Animator.Curve.Linear)
        {
            SetValue(value);
            Curve = curve;
        }

        #endregion

        #region Properties

        public Animator.Curve Curve
        {
            get;
            set;
        }

        public void SetValue(T value)
        {
            TargetValue = value;
            PreviousValue = value;
            Value = value;
        }

        public T Value
        {
            get;
            set;
        }

        public T PreviousValue
        {
            get;
            private set;
        }

        public T TargetValue
        {
            get;
            private set;
        }

        #endregion

        #region Methods

        public void BeginAnimation(T start, T target, double duration)
        {
            Value = start;

            this.BeginAnimation(target, duration);
        }

        /// <summary>
        /// Starts from the current Value, so retargeting mid-animation continues from where the
        /// value is now rather than jumping back.
        /// </summary>
        public void BeginAnimation(T target, double duration)
        {
            PreviousValue = Value;
            TargetValue = target;

            _duration = duration;
            _elapsed = 0;
        }

        public void AdvanceAnimation(double elapsed)
        {
            // With duration 1 and steps of 0.4, elapsed goes 0.4, 0.8, then 1.2 clamped to 1,
            // which lands exactly on TargetValue; later calls do nothing. With zero duration,
            // Value is never changed here.
            if (_duration > _elapsed)
            {
                _elapsed += elapsed;
                double clampedElapsed = Math.Min(_duration, _elapsed);

                Value = Animator.Interpolate(PreviousValue, TargetValue, _duration, clampedElapsed, Curve);
            }
        }

        public double PercentAnimated
        {
            get
            {
                // Zero duration counts as finished, and the Min caps overshoot, so elapsed 1.2 of
                // 1 reports 1.
                return _duration != 0 ? Math.Min(1, _elapsed / _duration) : 1;
            }
        }

        public void SetPercent(double total, double current)
        {
            Value = Animator.Interpolate(PreviousValue, TargetValue, total, current, Curve);
            // Keeps elapsed time at the same fraction of this animation's duration, so
            // AdvanceAnimation continues from it: duration 2 with current 5 of total 10 gives
            // elapsed 1.
            _elapsed = (_duration * current) / total;
        }

        #endregion
    }
}
