/*
 * Draws multi-line text from per-character graphics inside the widget bounds, fitting and centring
 * the lines. When the screen orientation changes, each character slides to its new place in step
 * with the rotation. Every render builds a fresh set of character graphics and keeps the last
 * frames in a history. Older frames are redrawn with rising opacity toward the newest, leaving a
 * fading trail behind moving text.
 */
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrovo.Zoing.UI
{
    /// <summary>
    /// Represents a text string of graphic elements
    /// </summary>
    public class TextString : ControllableWidget
    {
        private readonly Func<char, MediaTools.IGraphicElement> _characterFactory;
        /// <summary>
        /// Each entry holds the character graphics built in one render, oldest first.
        /// </summary>
        private readonly LinkedList<List<MediaTools.IGraphicElement>> _textHistory;
        /// <summary>
        /// Animated positions are keyed by (column, row), so a character in the same slot keeps
        /// moving smoothly when the text changes.
        /// </summary>
        private readonly Dictionary<Point, AnimatedValue<Point>> _characterPositions;
        private readonly AnimatedValue<Size> _sizeToFitText;
        private string _text;
        private string[] _lines;
        private Size _characterDimensions;
        private Direction _previousDown;

        public enum RotationMethod
        {
            AllText,
            IndividualLetters
        }

        public TextString(Action<MediaTools.AnimationElement> renderer, Func<char, MediaTools.IGraphicElement> characterFactory, Rectangle bounds, Color baseColor, Func<Direction> directionProvider, RotationMethod rotation)
             : base(renderer, bounds, directionProvider, false)
        {
            if (characterFactory == null)
            {
                throw new ArgumentNullException("characterFactory");
            }

            _characterFactory = characterFactory;
            // The '0' glyph sets the character aspect ratio, fitted into a 1 by 1 box.
            _characterDimensions = new Size(_characterFactory('0').Width, _characterFactory('0').Height).ScaleToFit(new Size(1, 1));

            _textHistory = new LinkedList<List<MediaTools.IGraphicElement>>();
            _characterPositions = new Dictionary<Point, AnimatedValue<Point>>();
            _sizeToFitText = new AnimatedValue<Size>(Bounds.Value.Size, Animator.Curve.EaseIn);

            Text = string.Empty;
            BaseColor = baseColor;
            TextRotation = rotation;
            Tick();

            _sizeToFitText.SetValue(_sizeToFitText.Value);
            _previousDown = GetDownDirection();
        }

        public string Text
        {
            get
            {
                return _text;
            }

            set
            {
                _text = value;
                // Split always returns at least one element, so _lines is never empty; empty text
                // gives one empty line.
                _lines = _text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            }
        }

        public Color BaseColor { get; set; }

        public RotationMethod TextRotation { get; set; }

        protected override void DoRender()
        {
            // The history is cut to 15 frames before this frame is added, so up to 16 frames are
            // drawn.
            while (_textHistory.Count > 15)
            {
                _textHistory.RemoveFirst();
            }

            var directionChanged = (_previousDown != GetDownDirection());

            if (directionChanged)
            {
                _previousDown = GetDownDirection();
            }

            // At least 1, so empty text does not cause a division by zero in the character width.
            var longestLine = Math.Max(1, _lines.Max(str => str.Length));
            var textInScreenCoordinates = (TextRotation == RotationMethod.AllText);
            var textIsHorizontal = (GetDownDirection() == Direction.Down) || (GetDownDirection() == Direction.Up);

            // When the whole text is rotated and lies on its side, the box's width and height are
            // swapped to measure in the text's own axes.
            var unscaledSizeToFit = !textInScreenCoordinates || textIsHorizontal ? Bounds.Value.Size : new Size(Bounds.Value.Size.Height, Bounds.Value.Size.Width);

            var sizeToFit = (textInScreenCoordinates || textIsHorizontal) ?
                new Size(longestLine * _characterDimensions.Width, _lines.Length * _characterDimensions.Height).ScaleToFit(unscaledSizeToFit)
                :                                                                                                   
                new Size(longestLine * _characterDimensions.Height, _lines.Length * _characterDimensions.Width).ScaleToFit(unscaledSizeToFit);

            if (_sizeToFitText.TargetValue != sizeToFit)
            {
                _sizeToFitText.BeginAnimation(sizeToFit, Constants.AnimationDuration / 2);
            }

            // The size animation's progress is tied to the rotation's progress, so the text
            // resizes in step with the turn.
            _sizeToFitText.SetPercent(1, Rotation.PercentAnimated);

            sizeToFit = _sizeToFitText.Value;
            var characterWidth = sizeToFit.Width / longestLine;
            var characterHeight = sizeToFit.Height / _lines.Length;
            var characterScale = Math.Max(characterWidth, characterHeight);

            var newTextHistory = new List<MediaTools.IGraphicElement>();
            _textHistory.AddLast(newTextHistory);

            int y = 0;
            foreach (var line in _lines)
            {
                // Rows are stacked from the top of the fitted box. For example, with centre y 0,
                // height 2 and two lines, each row is 1 high and the rows land at -0.5 and 0.5.
                var yAdjusted = Bounds.Value.Center.Y - (sizeToFit.Height / 2) + (characterHeight / 2) + (y * characterHeight);

                int x = 0;
                for (var col = 0; col < line.Length; col++)
                {
                    // Each line is centred on its own length, so shorter lines sit in the middle.
                    var xAdjusted = Bounds.Value.Center.X - (line.Length * characterWidth / 2) + (characterWidth / 2) + (x * characterWidth);
                    var character = _characterFactory(line[col]);
                    character.AdjustColor(BaseColor * new Color(1, 1, 1, Alpha.Value));
                    character.ScaleBy(characterScale);

                    Point glyphReferencePoint;
                    if (textInScreenCoordinates)
                    {
                        glyphReferencePoint = new Point(xAdjusted, yAdjusted).RotateAround(Bounds.Value.Center, Rotation.Value);
                    }
// ReSharper disable once ConvertIfStatementToConditionalTernaryExpression
                    else if (GetDownDirection() == Direction.Left)
                    {
                        // With the left edge down the holder's top is East, so the letters are
                        // mirrored about the centre in X to read in the right order from there.
                        glyphReferencePoint = new Point(Bounds.Value.Center.X + (Bounds.Value.Center.X - xAdjusted), yAdjusted);
                    }
                    else
                    {
                        glyphReferencePoint = new Point(xAdjusted, yAdjusted);
                    }

                    var glyph = GetCharacterPosition(x, y, glyphReferencePoint);

                    // On a direction change, the glyph starts moving from where it is now.
                    // Otherwise the animation restarts from its previous value and its progress
                    // follows the rotation.
                    if (directionChanged)
                    {
                        glyph.BeginAnimation(glyphReferencePoint, Constants.AnimationDuration);
                    }
                    else
                    {
                        glyph.BeginAnimation(glyph.PreviousValue, glyphReferencePoint, Constants.AnimationDuration);
                        glyph.SetPercent(1, Rotation.PercentAnimated);
                    }

                    character.Position = glyph.Value;
                    character.RotateTo(Rotation.Value);
                    newTextHistory.Add(character);
                    x++;
                }

                y++;
            }

            // Frame i (1 = oldest) gets opacity alphaPerTick·i/2. The target alpha is capped below
            // 1 so the power has a positive base. For example, 16 frames give a weight of 136; at
            // full alpha, alphaPerTick ≈ 0.040 and the newest frame ≈ 0.32.
            var totalWeight = _textHistory.Count * (_textHistory.Count + 1) / 2;
            var alphaPerTick = 1 - (float)Math.Pow(1 - Math.Min(byte.MaxValue / 256d, BaseColor.Alpha * Alpha.Value), 1f / totalWeight);

            {
                var i = 1;
                for (var frame = _textHistory.First; frame != null; frame = frame.Next)
                {
                    var alpha = (alphaPerTick * i * 0.5f);

                    foreach (var character in frame.Value)
                    {
                        // This replaces the tint set during layout with the frame's trail opacity.
                        character.AdjustColor(new Color(BaseColor.Red, BaseColor.Green, BaseColor.Blue, alpha));
                        character.Animate();
                        character.Render(Renderer);
                    }

                    i++;
                }
            }
        }

        private AnimatedValue<Point> GetCharacterPosition(int x, int y, Point initialPosition)
        {
            var position = new Point(x, y);

            AnimatedValue<Point> result;
            if (!_characterPositions.TryGetValue(position, out result))
            {
                // A new slot starts at its first position, so it does not slide in from elsewhere.
                result = new AnimatedValue<Point>(initialPosition, Animator.Curve.Sine);
                _characterPositions.Add(position, result);
            }

            return result;
        }
    }
}
