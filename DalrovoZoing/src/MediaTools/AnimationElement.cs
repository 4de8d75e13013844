/*
 * Holds one drawable graphic together with a rule for turning it between animation steps. The
 * constructor builds the Graphic from the texture area, display area and colour. Given a number of
 * steps, DoRotation either keeps turning the graphic at a fixed speed or picks a fresh random
 * orientation. For the diagonal rule, a flag records whether the last choice flipped the graphic
 * so that the next call can undo it first.
 */
using System;
using Dalrovo.MediaFramework.Animation;
using Dalrovo.MediaFramework.Graphics;

namespace Dalrovo.Zoing.MediaTools {
    public class AnimationElement {
        public enum RotationMethod {
            None,
            Random,
            RandomHorizontal,
            RandomDiagonal,
            Constant,
            ConstantRandomDirection
        }

        private RotationMethod _rotationMethod;
        private double _rotationSpeed;
        /// <summary>
        /// Angle built up by the constant rules, in radians, and passed whole to RotateTo on each
        /// step.
        /// </summary>
        private double _rotation;
        private bool _flippedHorizontally;

        public AnimationElement(TextureArea textureArea, MutableQuadrangle displayArea, RotationMethod rotation, double rotationSpeed, Color colorAdjustment) {
            this.Graphic = new Graphic(textureArea, displayArea, colorAdjustment);
            this._rotationMethod = rotation;
            this._rotationSpeed = rotationSpeed;
        }

        public Graphic Graphic { get; private set; }

        public void DoRotation(int frames) {
            // Zero steps leave the graphic untouched. For the random rules, any positive count
            // makes exactly one new choice, however large.
            if(frames == 0) {
                return;
            }

            switch(this._rotationMethod) {
                case RotationMethod.Random:
                    if(Constants.Random.Next(2) == 0) {
                        this.Graphic.DisplayArea.FlipHorizontally();
                    }
                    this.Graphic.DisplayArea.RotateTo((float)(Constants.Random.NextDouble() * 2 * Math.PI));
                    break;
                case RotationMethod.Constant:
                case RotationMethod.ConstantRandomDirection:
                    // Constant and ConstantRandomDirection are handled alike here: a speed of 0.1
                    // over 3 steps adds 0.3 radians.
                    this._rotation += this._rotationSpeed * frames;
                    this.Graphic.DisplayArea.RotateTo((float)this._rotation);
                    break;
                case RotationMethod.RandomHorizontal:
                    this.Graphic.DisplayArea.RotateTo((float)(Math.PI * Constants.Random.Next(2)));
                    if(Constants.Random.Next(2) == 0) {
                        this.Graphic.DisplayArea.FlipHorizontally();
                    }
                    break;
                case RotationMethod.RandomDiagonal:
                    // Undoing the earlier flip and rotation first makes each of the four choices
                    // start from the unflipped, unrotated state instead of stacking on the last
                    // one.
                    this.UndoRandomDiagonal();
                    switch(Constants.Random.Next(4)) {
                        case 0:// Up
                            break;
                        case 1:// Down
                            this.Graphic.DisplayArea.RotateTo((float)Math.PI);
                            break;
                        case 2:// left
                            this.Graphic.DisplayArea.FlipHorizontally();
                            this._flippedHorizontally = true;
                            this.Graphic.DisplayArea.RotateTo((float)(Math.PI / 2));
                            break;
                        case 3:// right
                            this.Graphic.DisplayArea.FlipHorizontally();
                            this._flippedHorizontally = true;
                            this.Graphic.DisplayArea.RotateTo((float)(-Math.PI / 2));
                            break;
                    }
                    break;
            }
        }

        private void UndoRandomDiagonal() {
            if(this._flippedHorizontally) {
                this.Graphic.DisplayArea.FlipHorizontally();
                this._flippedHorizontally = false;
            }

            this.Graphic.DisplayArea.RotateTo(0);
        }
    }
}
