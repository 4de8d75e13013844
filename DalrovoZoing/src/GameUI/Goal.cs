using System;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.MediaTools;
using Dalrovo.Zoing.UI;


namespace Dalrovo.Zoing.GameUI
{
    
    /// <summary>
    /// A square that a Hero ship must cross. Crossing it plays a sound and swaps the pending
    /// graphic for the achieved one, which swells and settles over 30 ticks.
    /// </summary>
    public class Goal : Widget
    {
        /// <summary>
        /// Goals are 80% of a square across, as in the skin preview.
        /// </summary>
        private const float GoalSize = 0.8f;
        private const int AchievedFrames = 30;

        private readonly IGraphicElement _pendingGraphic;
        private readonly IGraphicElement _achievedGraphic;
        private readonly AudioProvider _audio;
        private GoalState _state;
        private int _achievedFrame;

        public Goal(Action<AnimationElement> renderer, IGraphicElement pendingGraphic, IGraphicElement achievedGraphic,
                    AudioProvider audio, GoalInfo info) :
            base(renderer)
        {
            if (pendingGraphic == null) { throw new ArgumentNullException("pendingGraphic"); }
            if (achievedGraphic == null) { throw new ArgumentNullException("achievedGraphic"); }

            _audio = audio;
            Position = info.Position;
            _state = info.State;
            // A goal restored as achieved shows no swell.
            _achievedFrame = AchievedFrames;

            _pendingGraphic = pendingGraphic;
            _achievedGraphic = achievedGraphic;
            foreach (var graphic in new[] { _pendingGraphic, _achievedGraphic }) {
                graphic.ScaleBy(GoalSize);
                graphic.SaveState();
                // The position is the square's top-left corner; the graphic sits in its middle.
                graphic.Position = Position + new Point(0.5f, 0.5f);
            }
        }

        /// <summary>
        /// The top-left corner of the goal's square.
        /// </summary>
        public Point Position { get; }

        public GoalState State
        {
            get { return _state; }
            set
            {
                if (value == GoalState.Achieved && _state != GoalState.Achieved) {
                    _achievedFrame = 0;
                    _audio.Play(DefinedSample.GoalAchieved, Position + new Point(0.5f, 0.5f), false);
                }
                _state = value;
            }
        }

        internal GoalInfo GoalInfo
        {
            get { return new GoalInfo(Position, State); }
        }

        public override void Render()
        {
            var graphic = _pendingGraphic;
            if (State == GoalState.Achieved) {
                graphic = _achievedGraphic;
                graphic.ScaleBy(Animator.Interpolate(1.5f, 1f, Math.Min(1d, _achievedFrame / (double)AchievedFrames)));
                // Advanced by elapsed ticks, like Wall, so the swell time does not depend on the
                // frame rate.
                if (_achievedFrame < AchievedFrames) {
                    _achievedFrame += TicksSinceLastRender;
                }
            }

            graphic.Animate(TicksSinceLastRender);
            graphic.Render(Renderer);
            base.Render();
        }
    }
}
