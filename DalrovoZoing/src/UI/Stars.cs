/*
 * Draws a row of three stars in which the first N are lit, N being the integer value of Status;
 * the stars fade with Alpha and turn with the inherited rotation. Each slot has both a lit and an
 * unlit graphic. Both are animated every frame, but only the one chosen for the slot is positioned
 * and drawn.
 */
using System;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.Levels;
using Dalrovo.Zoing.MediaTools;
using Dalrovo.MediaFramework;
using System.Linq;

namespace Dalrovo.Zoing.UI
{
    public class Stars : ControllableWidget
    {
        private readonly IGraphicElement[] _fullStars;
        private readonly IGraphicElement[] _offStars;

        public Stars(Action<AnimationElement> renderer, Rectangle bounds, Func<Direction> directionProvider, Func<DefinedTexture, IGraphicElement> graphicElementProvider)
            : base(renderer, bounds, directionProvider, true)
        {
            if (graphicElementProvider == null)
                throw new ArgumentNullException("graphicElementProvider");

            _fullStars = new[]
                {
                    graphicElementProvider(DefinedTexture.StarOn), 
                    graphicElementProvider(DefinedTexture.StarOn), 
                    graphicElementProvider(DefinedTexture.StarOn)
                };

            _offStars = new[]
                {
                    graphicElementProvider(DefinedTexture.StarOff),
                    graphicElementProvider(DefinedTexture.StarOff),
                    graphicElementProvider(DefinedTexture.StarOff)
                };
        }

        public Status Status { get; set; }

        protected override void DoRender()
        {
            for (int c = 0; c < _fullStars.Length; c++)
            {
                _fullStars[c].Animate(TicksSinceLastRender);
                _offStars[c].Animate(TicksSinceLastRender);
            }

            // Each star gets a square side that fits a third of the width and the full height:
            // 300×80 bounds give 80, and 300×120 bounds give 100.
            float dimension = Math.Min(Bounds.Value.Size.Width / 3, Bounds.Value.Size.Height);
            Size scale = new Size(dimension, dimension);

            // Star centres sit at the middle of each third. With Left at 0 and a width of 300, x
            // is 50, 150 and 250.
            float offset = Bounds.Value.Size.Width / 3;

            for (int c = 0; c < _fullStars.Length; c++)
            {
                // Status 2 lights slots 0 and 1. A value of 0 or below leaves all three off, and 3
                // or above lights all three.
                IGraphicElement star = ((int) Status > c) ? _fullStars[c] : _offStars[c];

                star.Position = new Point(Bounds.Value.Left + offset / 2 + c * offset, Bounds.Value.Center.Y);
                star.ScaleBy(scale);
                star.AdjustColor(new Color(1, 1, 1, Alpha.Value));
                // Each star turns in place about its own position; the row itself is not rotated
                // with the widget.
                star.RotateTo(Rotation.Value);
                star.Render(Renderer);
            }
        }
    }
}
