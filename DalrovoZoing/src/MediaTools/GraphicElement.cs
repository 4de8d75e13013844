/*
 * Presents a single AnimationElement through the IGraphicElement interface. Position, size,
 * rotation, scaling, saved state and colour all go straight to the wrapped element's graphic and
 * its display area. Animate only counts frames. Render turns the counted frames into rotation
 * steps at the configured speed, then hands the element to the caller's renderer.
 */
using System;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.MediaFramework.MediaTools;

namespace Dalrovo.Zoing.MediaTools {
    public class GraphicElement : IGraphicElement {
        private readonly AnimationElement _animationElement;
        private readonly int _animationSpeed;
        private int _frameCount;

        public GraphicElement(AnimationElement animationElement, int animationSpeed) {
            // The speed is the number of frames per rotation step and is the divisor in Render, so
            // it must be at least 1.
            if(animationSpeed < 1) {
                throw new ArgumentOutOfRangeException("animationSpeed", "The animationSpeed must be 1 or greater.");
            }

            this._animationElement = animationElement;
            this._animationSpeed = animationSpeed;
        }

        #region IGraphicElement implementation

        public float Width { get { return this._animationElement.Graphic.DisplayArea.Width; } }
        public float Height { get { return this._animationElement.Graphic.DisplayArea.Height; } }

        /// <summary>
        /// The position is the display area's centre, and setting it moves the area there.
        /// </summary>
        public Point Position {
            get { return this._animationElement.Graphic.DisplayArea.Center; }
            set { this._animationElement.Graphic.DisplayArea.MoveTo(value); }
        }

        public void RotateTo(float radians) {
            this._animationElement.Graphic.DisplayArea.RotateTo(radians);
        }

        public void RotateAround(Point origin, float radians) {
            this._animationElement.Graphic.DisplayArea.RotateAround(origin, radians);
        }

        public void ScaleBy(float scale) {
            // A single factor scales width and height equally.
            this.ScaleBy(Size.One * scale);
        }

        public void ScaleBy(Size scale) {
            this._animationElement.Graphic.DisplayArea.ScaleBy(scale);
        }

        public void SaveState() {
            this._animationElement.Graphic.DisplayArea.SaveState();
        }

        public void Animate() {
            this.Animate(1);
        }

        public void Animate(int frames) {
            // Frames only add up here; the next Render applies those that make whole steps.
            this._frameCount += frames;
        }

        public void Render(Action<AnimationElement> renderer) {
            if(renderer == null) {
                throw new ArgumentNullException("renderer");
            }

            // Passes one step for each speed's worth of waiting frames and keeps the rest for the
            // next render. With speed 4 and 9 waiting frames, 9 / 4 = 2 steps and 1 frame waits.
            this._animationElement.DoRotation(this._frameCount / this._animationSpeed);
            this._frameCount %= this._animationSpeed;
            // The renderer is called on every Render, even when no step passed.
            renderer(this._animationElement);
        }

        public void AdjustColor(Color newColor) {
            this._animationElement.Graphic.ColorAdjustment = newColor;
        }
        #endregion
    }
}
