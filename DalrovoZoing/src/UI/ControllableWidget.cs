/*
 * Base for widgets that turn so their bottom faces the direction returned by a supplied provider,
 * with animated bounds and fade and an optional pulsing scale. Render is sealed: PreRender
 * advances bounds, swell, rotation and alpha, DoRender lets the subclass draw, and then the base
 * Widget render runs. The swell phase comes from a static frame counter shared by all instances.
 * Callers advance it with IncrementFrame and zero it with ResetSwell, so every swelling widget
 * pulses in step.
 */
using System;
using Dalrovo.MediaFramework;
using static Dalrovo.MediaFramework.Animator;
using Dalrovo.MediaFramework.Graphics;

namespace Dalrovo.Zoing.UI
{
    public abstract class ControllableWidget : Widget
    {
        private bool _doSwell;
        /// <summary>
        /// Static, so one counter drives the swell of every instance.
        /// </summary>
        private static int _frameCount;

        protected abstract void DoRender();

        protected ControllableWidget(Action<MediaTools.AnimationElement> renderer, Rectangle bounds, Func<Direction> directionProvider, bool doSwell)
            : base(renderer)
        {
            GetDownDirection = directionProvider;
            _doSwell = doSwell;

            // This is animated for "page change" effect
            Bounds = new AnimatedValue<Rectangle>(bounds, Curve.None);

            // This is animated for fade effect
            Alpha = new AnimatedValue<float>(1f, Curve.Linear);

            // This is animated for rotation of about 90 degrees
            Rotation = new AnimatedValue<float>(0, Curve.None);
            UpdateRotation();
            Rotation.SetPercent(1d, 1d);
        }

        internal static void ResetSwell()
        {
            _frameCount = 0;
        }

        public AnimatedValue<Rectangle> Bounds { get; set; }
        public AnimatedValue<float> Alpha { get; }
        protected Func<Direction> GetDownDirection { get; }
        protected AnimatedValue<float> Rotation { get; set; }

        private void UpdateRotation()
        {
            float r = RotationForDown;
            // Keeps each turn under half a circle. From 0 toward Right (1.5π), r becomes -0.5π, so
            // the widget turns a quarter back instead of three quarters forward. In the opposite
            // case the current value is shifted down by 2π instead.
            if (Math.Abs(r - Rotation.Value) > Math.PI)
            {
                if (r < Rotation.Value)
                    Rotation.Value = Rotation.Value - 2 * (float) Math.PI;
                else
                    r = r - 2 * (float) Math.PI;
            }
            // The animation restarts only when the target changes, so a steady direction does not
            // restart it on every frame. It then advances by a fixed 1 per call rather than by
            // elapsed ticks.
            if (r != Rotation.TargetValue)
                Rotation.BeginAnimation(r, 30d);
            Rotation.AdvanceAnimation(1d);
        }

        protected float RotationForDown
        {
            get
            {
                switch (GetDownDirection())
                {
                    case Direction.Up:
                        return (float)Math.PI;
                    case Direction.Left:
                        return (float)Math.PI/2;
                    case Direction.Right:
                        return (float)Math.PI * 1.5f;
                    default:
                        return 0;
                }
            }
        }

        protected float Swell { get; private set; }

        private void UpdateSwell()
        {
            if (!_doSwell)
            {
                Swell = 1;
                return;
            }
            // The cycle is 120 frames long. Frame 30 gives sin(π/2) = 1, so Swell is 1.0, and
            // frame 90 gives 0.8, so the scale moves between 0.8 and 1.0 around 0.9.
            double percent = (_frameCount % 120)/(120.0);
            Swell = (float) (0.9 + Math.Sin(percent*2*Math.PI)*0.1);
        }

        public sealed override void Render()
        {
            PreRender();
            DoRender();
            base.Render();
        }

        protected virtual void PreRender()
        {
            Bounds.AdvanceAnimation(TicksSinceLastRender);
            UpdateSwell();
            UpdateRotation();
            Alpha.AdvanceAnimation(TicksSinceLastRender);
        }

        public static void IncrementFrame()
        {
            _frameCount++;
        }
    }

    internal static class ControllableWidgetExtensions
    {
        public static bool TouchIsWithinBounds(this ControllableWidget widget, Point start, Point finish)
        {
            // Both the touch start and its end must lie inside the current bounds, which may be in
            // mid-animation.
            return start.IsWithinBounds(widget.Bounds.Value) && finish.IsWithinBounds(widget.Bounds.Value);
        }
    }
}
