/*
 * Shows a short-lived hit flash. The constructor halves the graphic's size, saves that state,
 * places it at the hit and plays the collision sound once. Each tick moves a frame counter toward
 * 20, and Render turns that counter into a growing scale and a falling alpha.
 */
using System;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.MediaTools;
using Dalrovo.Zoing.UI;


namespace Dalrovo.Zoing.GameUI
{
    
    /// <summary>
    /// The flash where a ship hit something: it plays the collision sound, then grows and fades
    /// out over 20 ticks, after which Rendering is false and the board drops it.
    /// </summary>
    public class Collision : Widget
    {
        private const float CollisionSize = 0.5f;
        private const int CollisionFrames = 20;

        private readonly IGraphicElement _graphic;
        private int _frame = 0;

        public Collision(Action<AnimationElement> renderer, IGraphicElement graphic, AudioProvider audio, Point position) :
            base(renderer)
        {
            if (graphic == null) { throw new ArgumentNullException("graphic"); }

            _graphic = graphic;
            _graphic.ScaleBy(CollisionSize);
            _graphic.SaveState();
            _graphic.Position = position;

            audio.Play(DefinedSample.Collision, position, false);
        }

        public bool Rendering
        {
            get { return _frame < CollisionFrames; }
        }

        protected override void DoTickLogic()
        {
            // The guard stops the counter at CollisionFrames, so percent in Render never goes past
            // 1.
            if (Rendering) {
                _frame++;
            }
        }

        public override void Render()
        {
            // At frame 0, percent is 0, giving scale factor 0.25 and alpha 1. At frame 20, percent
            // is 1, giving scale factor 1 and alpha 0, fully clear.
            var percent = _frame / (double)CollisionFrames;
            _graphic.ScaleBy(Animator.Interpolate(0.25f, 1f, percent));
            _graphic.AdjustColor(new Color(1f, 1f, 1f, Animator.Interpolate(1f, 0f, percent)));
            _graphic.Animate(TicksSinceLastRender);
            _graphic.Render(Renderer);
            base.Render();
        }
    }
}
