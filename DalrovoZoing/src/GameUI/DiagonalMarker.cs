using System;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Audio;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.MediaTools;
using Dalrovo.Zoing.UI;


namespace Dalrovo.Zoing.GameUI
{
    
    /// <summary>
    /// Marks a grid point at one end of a diagonal being drawn. It pulses and hums for as long as
    /// it is shown; Remove stops the hum.
    /// </summary>
    public class DiagonalMarker : Widget
    {
        private const float MarkerSize = 0.5f;
        private const int PulseFrames = 30;

        private readonly IGraphicElement _graphic;
        private readonly AudioSample _sample;
        private int _pulseFrame = 0;

        public DiagonalMarker(Action<AnimationElement> renderer, IGraphicElement graphic, AudioProvider audio, Point position) :
            base(renderer)
        {
            if (graphic == null) { throw new ArgumentNullException("graphic"); }

            _graphic = graphic;
            _graphic.ScaleBy(MarkerSize);
            _graphic.SaveState();
            _graphic.Position = position;
            Position = position;

            _sample = audio.Play(DefinedSample.DiagonalMarker, position, true);
        }

        /// <summary>
        /// The grid point, a corner of the squares around it.
        /// </summary>
        public Point Position { get; }

        public void Remove()
        {
            _sample.Stop();
        }

        public override void Render()
        {
            // Swells to 1.4 times its size and back every half second.
            var percent = Math.Abs(1d - 2d * _pulseFrame / PulseFrames);
            _graphic.ScaleBy(Animator.Interpolate(1.4f, 1f, percent));
            _pulseFrame = (_pulseFrame + TicksSinceLastRender) % PulseFrames;

            _graphic.Animate(TicksSinceLastRender);
            _graphic.Render(Renderer);
            base.Render();
        }
    }
}
