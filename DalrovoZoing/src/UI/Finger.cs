/*
 * Draws a finger graphic that slides between two points and, while it is "touching", shows a touch
 * mark under the tip and is drawn fully opaque. BeginAnimation sets the path, the touching state
 * and an optional completion callback. DoRender runs that callback once the movement has finished,
 * then positions, rotates and draws the finger with its tip over the centre of the animated
 * bounds.
 */
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using System;

namespace Dalrovo.Zoing.UI
{
    /// <summary>
    /// Represents a finger.
    /// Can be moved to touch a specified point during a specified duration.
    /// </summary>
    public class Finger : Symbol
    {
        private readonly Point _TipOfFingerAdjustment;
        private readonly MediaTools.IGraphicElement _touchGraphic;
        private Func<bool> _completionChecker;
        private Action _completionAction;

        public Finger(
            Action<MediaTools.AnimationElement> renderer,
            MediaTools.IGraphicElement fingerGraphic,
            MediaTools.IGraphicElement touchGraphic,
            Func<Direction> directionProvider,
            Rectangle bounds)
            : base(renderer, fingerGraphic, Color.One, bounds, directionProvider, false)
        {
            if (touchGraphic == null)
            {
                throw new ArgumentNullException("touchGraphic");
            }

            _touchGraphic = touchGraphic;

            // The touch mark is sized to 15% of the finger's bounds and made 75% opaque; SaveState
            // is called only after these changes.
            _touchGraphic.ScaleBy(0.15f * bounds.Size);
            _touchGraphic.AdjustColor(new Color(1, 1, 1, 0.75f));
            _touchGraphic.SaveState();

            Alpha.BeginAnimation(0, 1.0f, Constants.AnimationDuration);

            // The offset scales with the bounds width, so the tip keeps the same relative place at
            // any finger size; DoRender adds it to the centre on every frame.
            _TipOfFingerAdjustment = new Point(-0.44726562f, 0.041992188f) * bounds.Width;
        }

        protected override void DoRender()
        {
            // The callback fires only once the bounds animation has fully finished; with a checker
            // that returns false, it is retried on each later render until the checker passes.
            if (Bounds.PercentAnimated == 1.0 && _completionAction != null)
            {
                if ((_completionChecker == null) || _completionChecker())
                {
                    // The field is cleared before the call, so the action runs once and can itself
                    // start a new animation with a new callback without that callback being wiped.
                    var action = _completionAction;
                    _completionAction = null;
                    action();
                }
            }

            if (IsTouchingScreen)
            {
                _touchGraphic.Position = Bounds.Value.Center;
                _touchGraphic.Animate(TicksSinceLastRender);
                _touchGraphic.Render(Renderer);
                Graphic.AdjustColor(new Color(1, 1, 1, 1));
            }
            else
            {
                // When not touching, no touch mark is drawn and the finger is dimmed to 60%
                // opacity.
                Graphic.AdjustColor(new Color(1, 1, 1, 0.6f));
            }

            Graphic.Position = Bounds.Value.Center + _TipOfFingerAdjustment;
            // A fixed quarter-turn-and-a-half offset is added to the widget rotation, turning the
            // finger graphic as the screen orientation rotates.
            Graphic.RotateAround(Bounds.Value.Center, (float)(Rotation.Value + -.75f * Math.PI));

            Graphic.Animate(TicksSinceLastRender);
            Graphic.Render(Renderer);
        }

        public bool IsBeingAnimated => (Bounds.PercentAnimated < 1.0);

        public bool IsTouchingScreen { get; private set; }

        public void BeginAnimation(Point start, Point finish, bool isTouchingScreen, double duration, Func<bool> completionChecker, Action completionAction)
        {
            // Only the position changes; the current size is kept for both the start and end
            // rectangles.
            Bounds.BeginAnimation(new Rectangle(Bounds.Value.Size, start), new Rectangle(Bounds.Value.Size, finish), duration);
            IsTouchingScreen = isTouchingScreen;
            _completionChecker = completionChecker;
            _completionAction = completionAction;
        }
    }
}
