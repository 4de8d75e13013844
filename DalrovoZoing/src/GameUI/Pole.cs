using System;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.MediaTools;
using Dalrovo.Zoing.UI;


namespace Dalrovo.Zoing.GameUI
{
    
    /// <summary>
    /// A post on a grid point. It plays its part of the board entrance by moving from start to
    /// finish, counted in ticks so the entrance takes the same time at any frame rate.
    /// </summary>
    public class Pole : Widget
    {
        /// <summary>
        /// None must stay 0 and the others contiguous, because BoardScreen picks one at random
        /// from every value above None.
        /// </summary>
        public enum EntranceAnimation
        {
            None = 0,
            FlyIn,
            Pulse,
            Rain,
            Split,
            Starburst,
            SwirlOut
        }

        /// <summary>
        /// Poles are half a square across, as in the skin preview.
        /// </summary>
        private const float PoleSize = 0.5f;

        private readonly IGraphicElement _graphic;
        private readonly EntranceAnimation _animation;
        private readonly Point _start;
        private readonly Point _finish;
        private readonly Point _boardCenter;
        private readonly bool _clockwise;
        private readonly int _entranceFrames;
        private int _entranceFrame = 0;

        public Pole(Action<AnimationElement> renderer, EntranceAnimation animation, IGraphicElement graphic,
                    Point start, Point finish, Point boardCenter, bool clockwise) :
            base(renderer)
        {
            if (graphic == null) { throw new ArgumentNullException("graphic"); }

            _graphic = graphic;
            _graphic.ScaleBy(PoleSize);
            _graphic.SaveState();
            _graphic.Position = start;

            _animation = animation;
            _start = start;
            _finish = finish;
            _boardCenter = boardCenter;
            _clockwise = clockwise;

            // Pulse, Rain and Starburst release the poles one by one over EntranceDuration, so
            // each pole's own move is shorter; the others move all poles together.
            switch (animation) {
                case EntranceAnimation.None:
                    _entranceFrames = 0;
                    break;
                case EntranceAnimation.Pulse:
                case EntranceAnimation.Rain:
                case EntranceAnimation.Starburst:
                    _entranceFrames = 30;
                    break;
                case EntranceAnimation.Split:
                    _entranceFrames = 45;
                    break;
                default:
                    _entranceFrames = 90;
                    break;
            }
        }

        public TimeSpan EntranceDuration { get; } = TimeSpan.FromSeconds(1.5);

        public bool EntranceComplete
        {
            get { return _entranceFrame >= _entranceFrames; }
        }

        protected override void DoTickLogic()
        {
            if (!EntranceComplete) {
                _entranceFrame++;
            }
        }

        public override void Render()
        {
            var percent = EntranceComplete ? 1d : _entranceFrame / (double)_entranceFrames;
            var scale = 1f;
            Point position;

            switch (_animation) {
                case EntranceAnimation.Pulse:
                    // Grows to one and a half times its size, then settles back.
                    position = _finish;
                    scale = percent < 0.5d ? Animator.Interpolate(0f, 1.5f, percent * 2d) : Animator.Interpolate(1.5f, 1f, percent * 2d - 1d);
                    break;
                case EntranceAnimation.Rain:
                    // Squaring the fraction makes the pole fall faster as it goes.
                    position = Animator.Interpolate(_start, _finish, percent * percent);
                    break;
                case EntranceAnimation.SwirlOut:
                    // Spirals out of the board centre, one full turn about it on the way.
                    var angle = (float)((1d - percent) * 2d * Math.PI) * (_clockwise ? 1f : -1f);
                    position = Animator.Interpolate(_start, _finish, percent).RotateAround(_boardCenter, angle);
                    break;
                case EntranceAnimation.FlyIn:
                case EntranceAnimation.Starburst:
                    // Fast at first and slowing down to land.
                    position = EntranceComplete ? _finish : Animator.Interpolate(_start, _finish, _entranceFrames, _entranceFrame, Animator.Curve.Logarithmic);
                    break;
                default:
                    position = Animator.Interpolate(_start, _finish, percent);
                    break;
            }

            _graphic.Position = position;
            _graphic.ScaleBy(scale);
            _graphic.Animate(TicksSinceLastRender);
            _graphic.Render(Renderer);
            base.Render();
        }
    }
}
