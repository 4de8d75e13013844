/*
 * Draws a wall segment that, on entry, grows along one axis from nothing to full size over 45
 * ticks, or appears at full size when the entrance is skipped. The constructor turns and places
 * the supplied graphic once. Each Render call scales it while the entrance runs, then animates and
 * draws it before the base widget renders.
 */
using System;
using Dalrovo.Zoing.UI;


namespace Dalrovo.Zoing.GameUI
{
    
    public class Wall : Widget
    {
        private readonly Dalrovo.Zoing.MediaTools.IGraphicElement _graphic;
        /// <summary>
        /// Ticks spent growing. Values from 0 to 45 drive the scale, and any value above 45 means
        /// growth is over.
        /// </summary>
        private int _appearanceFrame = 0;
        
        public Wall(Action<Dalrovo.Zoing.MediaTools.AnimationElement> renderer,
                        Dalrovo.Zoing.MediaTools.IGraphicElement graphic,
                        Dalrovo.MediaFramework.Graphics.Point position,
                        bool isHorizontal, bool skipEntrance) :
            base(renderer)
        {
            if (graphic == null) { throw new ArgumentNullException("graphic"); }

            _graphic = graphic;
            // Horizontal walls reuse the graphic turned a quarter turn. Both kinds are shifted
            // half a unit from the given position, horizontal ones along X and vertical ones along
            // Y.
            if (isHorizontal) {
                _graphic.RotateTo((float)(Math.PI / 2.0));
                _graphic.SaveState();
                _graphic.Position = position + new Dalrovo.MediaFramework.Graphics.Point(0.5f, 0.0f);
            }
            else {
                _graphic.Position = position + new Dalrovo.MediaFramework.Graphics.Point(0f, 0.5f);
            }

            this.IsHorizontal = isHorizontal;
            // Starting at 45 makes the first Render draw at scale 1 and then step past the growth
            // range.
            _appearanceFrame = skipEntrance ? 45 : 0;
        }

        public bool IsHorizontal { get; }
        
        public override void Render()
        {
            // After passing 45 the growth stops. The frame counter jumps by the tick count but
            // stops at 45 on its way past, so the last scaled frame is full size, and the clamp
            // below keeps any value from exceeding 1.
            if (_appearanceFrame <= 45.0) {
                var scale = _appearanceFrame / 45f;

                // Seams just gradually appear
                scale = Math.Min(1.0f, scale);
                
                // Horizontal walls scale only X and vertical walls scale only Y, and the other
                // axis stays at 1.
                if (IsHorizontal) {
                    _graphic.ScaleBy(new Dalrovo.MediaFramework.Graphics.Size(scale, 1f));
                }
                else {
                    _graphic.ScaleBy(new Dalrovo.MediaFramework.Graphics.Size(1f, scale));   
                }

                // For example, a counter of 40 plus 10 ticks gives 45 rather than 50.
                _appearanceFrame = _appearanceFrame < 45 ? Math.Min(45, _appearanceFrame + TicksSinceLastRender) : _appearanceFrame + TicksSinceLastRender;
            }

            _graphic.Animate(TicksSinceLastRender);
            _graphic.Render(Renderer);
            base.Render();
        }
    }
}
