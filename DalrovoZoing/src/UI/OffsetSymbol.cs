using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using System;

namespace Dalrovo.Zoing.UI
{
    /// <summary>
    /// Represents a symbol that can be rendered at a specified rectangle,
    /// rotated to fit the direction specified, with an offset and swelling.
    /// </summary>
    public class OffsetSymbol : Symbol
    {
        public OffsetSymbol(
            Action<MediaTools.AnimationElement> renderer,
            MediaTools.IGraphicElement baseGraphic,
            Color baseColor,
            Rectangle bounds,
            Point offset,
            Func<Direction> directionProvider,
            bool doSwell = true)
            : base(
                renderer,
                baseGraphic,
                baseColor,
                bounds,
                directionProvider,
                doSwell)
        {
            Offset = offset;
        }

        public Point Offset { get; set; }

        /// <summary>
        /// Runs after the base placement, so the offset is applied on top of it and the graphic is
        /// turned again about the bounds centre.
        /// </summary>
        protected override void PreRender()
        {
            base.PreRender();
            Graphic.Position += Offset;
            Graphic.RotateAround(Bounds.Value.Center, Rotation.Value);
        }
    }
}
