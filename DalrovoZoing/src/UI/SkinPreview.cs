/*
 * Draws a small framed preview of a skin: a grey border square, a slightly smaller background
 * square, a goal glyph, a diagonal and four poles near the corners. All of these are built once
 * from the texture provider and scaled to the bounds. Each frame, DoRender fades them by Alpha,
 * pulses the two squares by Swell and turns the glyphs about the bounds centre by the inherited
 * rotation. It then draws the border, the background and the glyphs in that order.
 */
using System;
using System.Collections.Generic;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.MediaTools;

namespace Dalrovo.Zoing.UI
{
    public class SkinPreview : ControllableWidget
    {
        private readonly IGraphicElement _border;
        private readonly IGraphicElement _background;
        private readonly List<IGraphicElement> _graphics;
        private readonly Dictionary<IGraphicElement, Point> _offsets; 

        public SkinPreview(Action<AnimationElement> renderer, Func<DefinedTexture, IGraphicElement> graphicElementProvider, Rectangle bounds, Func<Direction> directionProvider)
            : base(renderer, bounds, directionProvider, true)
        {
            if (graphicElementProvider == null)
                throw new ArgumentNullException("graphicElementProvider");

            _border = graphicElementProvider(DefinedTexture.SolidSquare);
            _border.ScaleBy(bounds.Size);
            _border.SaveState();
            _border.Position = bounds.Center;

            _background = graphicElementProvider(DefinedTexture.SolidSquare);
            // At 95% of the border size, the background leaves a thin strip of border visible
            // around it.
            _background.ScaleBy(bounds.Size * 0.95f);
            _background.SaveState();
            _background.Position = bounds.Center;

            _graphics = new List<IGraphicElement>();

            // Example: 100×100 bounds give a 25×25 offset. The poles are then scaled by 25×25, the
            // diagonal by 50×50, and the goal glyph by 40×40, which is 0.8 × (100 − 50).
            Size offset = 0.25f * bounds.Size;

            Size glyphSize = 0.8f * (bounds.Size - 2 * offset);
            var gpGlyph = graphicElementProvider(DefinedTexture.GoalPending);
            gpGlyph.ScaleBy(glyphSize);
            gpGlyph.SaveState();
            gpGlyph.Position = bounds.Center;
            _graphics.Add(gpGlyph);

            var diagonal = graphicElementProvider(DefinedTexture.Diagonal);
            diagonal.ScaleBy(bounds.Size - offset * 2);
            diagonal.SaveState();
            diagonal.Position = bounds.Center;
            _graphics.Add(diagonal);

            // Store an offset for each pole graphic, so we can rotate posts at same angles as background
            _offsets = new Dictionary<IGraphicElement, Point>();

            var pole = graphicElementProvider(DefinedTexture.Pole);
            pole.ScaleBy(offset);
            pole.SaveState();
            // Corner offsets are relative to the centre. With 100×100 bounds this one is (-25,
            // -25) and the next three are (-25, 25), (25, -25) and (25, 25), so each pole sits a
            // quarter of the size in from its corner.
            _offsets.Add(pole, new Point(-bounds.Size.Width / 2 + offset.Width, -bounds.Size.Height / 2 + offset.Height));
            _graphics.Add(pole);

            pole = graphicElementProvider(DefinedTexture.Pole);
            pole.ScaleBy(offset);
            pole.SaveState();
            _offsets.Add(pole, new Point(-bounds.Size.Width / 2 + offset.Width, bounds.Size.Height / 2 - offset.Height));
            _graphics.Add(pole);

            pole = graphicElementProvider(DefinedTexture.Pole);
            pole.ScaleBy(offset);
            pole.SaveState();
            _offsets.Add(pole, new Point(bounds.Size.Width / 2 - offset.Width, -bounds.Size.Height / 2 + offset.Height));
            _graphics.Add(pole);

            pole = graphicElementProvider(DefinedTexture.Pole);
            pole.ScaleBy(offset);
            pole.SaveState();
            _offsets.Add(pole, new Point(bounds.Size.Width / 2 - offset.Width, bounds.Size.Height / 2 - offset.Height));
            _graphics.Add(pole);
        }

        protected override void DoRender()
        {
            Color fadeColor = new Color(1f, 1f, 1f, Alpha.Value);

            _background.AdjustColor(Constants.ColorAreaBackground * fadeColor);
            // Only the two squares receive Swell, so the glyphs keep a fixed size while the frame
            // pulses.
            _background.ScaleBy(Swell);
            _background.Animate(TicksSinceLastRender);

            _border.AdjustColor(Constants.ColorLightGrey * Alpha.Value);
            _border.ScaleBy(Swell);
            _border.Animate(TicksSinceLastRender);

            foreach (var element in _graphics)
            {
                element.AdjustColor(fadeColor);
                Point cornerOffset;
                // Each pole is first placed back at the centre plus its corner offset and then
                // rotated about the centre, so it stays at the same corner of the turned square.
                // The glyph and the diagonal sit at the centre and only turn in place.
                if (_offsets.TryGetValue(element, out cornerOffset))
                {
                    element.Position = Bounds.Value.Center + cornerOffset;
                    element.RotateAround(Bounds.Value.Center, Rotation.Value);
                }
                else
                {
                    element.RotateAround(Bounds.Value.Center, Rotation.Value);
                }
                element.Animate(TicksSinceLastRender);
            }

            // Drawn in this order so the background covers all of the border except its edge
            // strip, and the glyphs lie on top.
            _border.Render(Renderer);
            _background.Render(Renderer);

            foreach (var element in _graphics)
            {
                element.Render(Renderer);
            }
        }
    }
}
