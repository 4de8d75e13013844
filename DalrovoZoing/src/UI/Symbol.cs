/*
 * Draws one graphic inside an animated rectangle. The graphic is normalized once at construction;
 * each pre-render then centres it in the bounds, rotates it, sizes it, tints it and advances its
 * animation, and DoRender draws it.
 */
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using System;

namespace Dalrovo.Zoing.UI
{
    /// <summary>
    /// Represents a symbol that can be rendered at a specified rectangle,
    /// rotated to fit the direction specified, and swelling
    /// </summary>
    public class Symbol : ControllableWidget
    {
        public Symbol(Action<MediaTools.AnimationElement> renderer, MediaTools.IGraphicElement baseGraphic, Color baseColor, Rectangle bounds, Func<Direction> directionProvider, bool doSwell = true)
            : base(renderer, bounds, directionProvider, doSwell)
        {
            if (baseGraphic == null)
            {
                throw new ArgumentNullException("baseGraphic");
            }

            Graphic = baseGraphic;
            // Scales the graphic so its larger side becomes 1, for example 200 by 100 becomes 1 by
            // 0.5, so PreRender can size it by the bounds alone.
            baseGraphic.ScaleBy(Size.One * (1 / Math.Max(baseGraphic.Width, baseGraphic.Height)));
            baseGraphic.SaveState();

            Color = baseColor;
        }

        protected MediaTools.IGraphicElement Graphic { get; }

        public Color Color { get; set; }

        protected override void DoRender()
        {
            Graphic.Render(Renderer);
        }

        protected override void PreRender()
        {
            base.PreRender();
            Graphic.Position = Bounds.Value.Center;
            Graphic.RotateAround(Bounds.Value.Center, Rotation.Value);
            Graphic.ScaleBy(Bounds.Value.Size * Swell);
            // The colour's alpha is multiplied by the animated Alpha, so fades act on top of the
            // base colour.
            Graphic.AdjustColor(Color * new Color(1, 1, 1, Alpha.Value));
            Graphic.Animate(TicksSinceLastRender);
        }
    }
}
