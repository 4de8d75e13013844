/*
 * Presents several AnimationElements as one IGraphicElement. The sequence type, fixed at
 * construction, decides which elements are drawn: Loop shows one element chosen by the running
 * frame count, Random shows one picked at random, and None shows them all. Transforms, saved state
 * and colour apply to every element, shown or not, so switching to another element keeps position
 * and size. Render compares the frame count with its value at the previous render to decide
 * whether to switch elements and how many rotation steps to apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.MediaFramework.MediaTools;

namespace Dalrovo.Zoing.MediaTools {
    public class GraphicElementSequence : IGraphicElement {
        private readonly AnimationElement[] _animationElements;
        private readonly List<AnimationElement> _elementsToRender;
        private readonly int _animationSpeed;
        private readonly AnimationElement.RotationMethod _rotationType;
        private int _frameCount;
        /// <summary>
        /// Frame count at the last Render; the difference from the current count tells Render how
        /// many frames arrived since then.
        /// </summary>
        private int _previousFrameCount;

        public GraphicElementSequence(IEnumerable<AnimationElement> animationElements, AnimationSequenceType sequenceType, int animationCycles, AnimationElement.RotationMethod rotationType, int animationSpeed) {
            if(animationSpeed < 1) {
                throw new ArgumentOutOfRangeException("animationSpeed", "The animationSpeed must be 1 or greater.");
            }

            // Loop and Random read element 0 or a random index at once, so an empty set of
            // elements throws there; None accepts it.
            this._animationElements = animationElements.ToArray();
            this._elementsToRender = new List<AnimationElement>();
            this.SequenceType = sequenceType;
            this._rotationType = rotationType;
            this._animationSpeed = animationSpeed;

            switch(sequenceType) {
                case AnimationSequenceType.Loop:
                    // With 3 elements and 2 cycles, Loop reports 6 frames per animation; Random
                    // reports the cycle count and None the element count.
                    this.FramesPerAnimation = animationCycles * this._animationElements.Length;
                    this._elementsToRender.Add(this._animationElements[0]);
                    break;
                case AnimationSequenceType.Random:
                    this.FramesPerAnimation = animationCycles;
                    this._elementsToRender.Add(this._animationElements[Constants.Random.Next(this._animationElements.Length)]);
                    break;
                case AnimationSequenceType.None:
                default:
                    this.FramesPerAnimation = this._animationElements.Length;
                    this._elementsToRender.AddRange(this._animationElements);
                    break;
            }
        }

        public AnimationSequenceType SequenceType { get; private set; }

        #region IGraphicElement implementation

        /// <summary>
        /// Size is the largest over all elements, not just the ones shown.
        /// </summary>
        public float Width { get { return this._animationElements.Max(element => element.Graphic.DisplayArea.Width); } }
        public float Height { get { return this._animationElements.Max(element => element.Graphic.DisplayArea.Height); } }

        public Point Position {
            // Position is read from the first element; the setter moves all of them, so they share
            // one centre.
            get { return this._animationElements.First().Graphic.DisplayArea.Center; }
            set {
                foreach(var element in this._animationElements) {
                    element.Graphic.DisplayArea.MoveTo(value);
                }
            }
        }

        public void RotateTo(float radians) {
            foreach(var element in this._animationElements) {
                element.Graphic.DisplayArea.RotateTo(radians);
            }
        }

        public void RotateAround(Point origin, float radians) {
            foreach(var element in this._animationElements) {
                element.Graphic.DisplayArea.RotateAround(origin, radians);
            }
        }

        public void ScaleBy(float scale) {
            this.ScaleBy(Size.One * scale);
        }

        public void ScaleBy(Size scale) {
            foreach(var element in this._animationElements) {
                element.Graphic.DisplayArea.ScaleBy(scale);
            }
        }

        public void SaveState() {
            foreach(var element in this._animationElements) {
                element.Graphic.DisplayArea.SaveState();
            }
        }

        public void Animate() {
            this.Animate(1);
        }

        public void Animate(int frames) {
            this._frameCount += frames;
        }

        public void Render(Action<AnimationElement> renderer) {
            if(renderer == null) {
                throw new ArgumentNullException("renderer");
            }

            var frames = this._frameCount - this._previousFrameCount;
            this._previousFrameCount = this._frameCount;
            // Elements change only when frames arrived since the last render; None keeps all of
            // its elements throughout.
            if(frames > 0) {
                switch(this.SequenceType) {
                    case AnimationSequenceType.Loop:
                        this._elementsToRender.Clear();
                        // Indexes by the running total: with 3 elements and a total of 7 frames,
                        // element 1 is shown.
                        this._elementsToRender.Add(this._animationElements[this._frameCount % this._animationElements.Length]);
                        break;
                    case AnimationSequenceType.Random:
                        this._elementsToRender.Clear();
                        this._elementsToRender.Add(this._animationElements[Constants.Random.Next(this._animationElements.Length)]);
                        break;
                }
            }

            // With speed 4, a total going from 3 to 9 gives 9 / 4 - 3 / 4 = 2 - 0 = 2 steps for
            // each shown element.
            foreach(var element in this._elementsToRender) {
                // A step passes each time the running total reaches another multiple of the speed,
                // so frames left over from one render count towards the next.
                element.DoRotation(this._frameCount / this._animationSpeed - (this._frameCount - frames) / this._animationSpeed);
                renderer(element);
            }
        }

        public void AdjustColor(Color newColor) {
            foreach(var element in this._animationElements) {
                element.Graphic.ColorAdjustment = newColor;
            }
        }
        #endregion

        public int FramesPerAnimation { get; private set; }
    }
}
