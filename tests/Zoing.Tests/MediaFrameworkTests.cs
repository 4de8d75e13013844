/*
 * Exercises the media framework's building blocks: interpolation curves and AnimatedValue timing,
 * Image joining, scaling, rotating and decoding, size and quadrangle geometry, and the turning of
 * animated graphic elements. Images are built by Create, which copies an int array into the
 * image's unmanaged buffer, and read back by Pixels, which flattens that buffer into a
 * comma-separated string. Each expected string therefore lists pixels row by row from the top
 * left.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.MediaTools;
using Xunit;

namespace Zoing.Tests
{
    public class MediaFrameworkTests
    {
        /// <summary>
        /// Each row runs from 0 to 10 at current/total of the time. Linear at 1/4 gives 2.5 and
        /// None matches it, 0.3 of a total of 1 gives 3, EaseIn at half time covers only a quarter,
        /// and Sine at 1/4 gives 10 · (1 − cos(π/4)) / 2 = 1.4645.
        /// </summary>
        [Theory]
        [InlineData(Animator.Curve.Linear, 1, 4, 2.5)]
        [InlineData(Animator.Curve.Linear, 0.3, 1, 3)]
        [InlineData(Animator.Curve.None, 1, 4, 2.5)]
        [InlineData(Animator.Curve.Logarithmic, 2, 4, 6.2011)]
        [InlineData(Animator.Curve.Logarithmic, 0, 4, 0)]
        [InlineData(Animator.Curve.EaseIn, 2, 4, 2.5)]
        [InlineData(Animator.Curve.Sine, 1, 4, 1.4645)]
        [InlineData(Animator.Curve.Sine, 4, 4, 10)]
        public void AnimatorFollowsItsCurve(Animator.Curve curve, double current, double total, double expected)
        {
            // The last argument, 3, compares to three decimal places.
            Assert.Equal(expected, Animator.Interpolate(0f, 10f, total, current, curve), 3);
        }

        [Fact]
        public void AnimatorInterpolatesEachSupportedTypeAndRejectsOthers()
        {
            Assert.Equal(new Point(1, 2), Animator.Interpolate(Point.Zero, new Point(2, 4), 0.5));
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), Animator.Interpolate(new Color(0, 0, 0, 1), Color.One, 0.5));
            // double compiles but is not a supported type, so the call is refused at run time.
            Assert.Throws<InvalidOperationException>(() => Animator.Interpolate(0d, 1d, 0.5));
        }

        [Fact]
        public void AnimatedValueRunsClampsAndRestartsFromWhereItIs()
        {
            // Starts at 5 with the default curve, which moves linearly in the checks below.
            var value = new AnimatedValue<float>(5f);
            // The explicit start of 0 replaces the current 5.
            value.BeginAnimation(0f, 10f, 4);
            value.AdvanceAnimation(1);
            Assert.Equal(2.5f, value.Value, 4);
            Assert.Equal(0.25, value.PercentAnimated, 6);
            // Advancing past the 4-frame duration clamps at the target instead of overshooting it.
            value.AdvanceAnimation(10);
            Assert.Equal(10f, value.Value);
            Assert.Equal(1d, value.PercentAnimated);

            // A new animation starts from the current value.
            value.BeginAnimation(20f, 2);
            // Going from 10 towards 20 over 2 frames, one frame is half way: 15.
            value.AdvanceAnimation(1);
            Assert.Equal(15f, value.Value, 4);
            Assert.Equal(10f, value.PreviousValue);

            // SetPercent maps current/total onto this animation's own duration.
            value.SetPercent(4, 1);
            // A quarter of the way from 10 to 20 is 12.5.
            Assert.Equal(12.5f, value.Value, 4);
            Assert.Equal(0.25, value.PercentAnimated, 6);

            // SetValue ends the animation at that value.
            value.SetValue(3f);
            value.AdvanceAnimation(1);
            // The advance that follows does not move the value again.
            Assert.Equal(3f, value.Value);

            // A zero duration counts as done and never moves.
            value.BeginAnimation(9f, 0);
            value.AdvanceAnimation(1);
            // PercentAnimated reads 1 at once, yet the value stays at 3 instead of jumping to 9.
            Assert.Equal(1d, value.PercentAnimated);
            Assert.Equal(3f, value.Value);

            var eased = new AnimatedValue<float>(0f, Animator.Curve.EaseIn);
            eased.BeginAnimation(10f, 4);
            eased.AdvanceAnimation(2);
            // EaseIn at half the duration covers a quarter of the way from 0 to 10.
            Assert.Equal(2.5f, eased.Value, 4);
        }

        /// <summary>
        /// The 2 by 2 image is 1,2 over 3,4. The other image holds 5,6 as one row for North and
        /// South and as one column for West and East, so it adds a row or a column on that side.
        /// </summary>
        [Theory]
        [InlineData(Direction.North, 2, 1, 2, 3, "5,6,1,2,3,4")]
        [InlineData(Direction.South, 2, 1, 2, 3, "1,2,3,4,5,6")]
        [InlineData(Direction.West, 1, 2, 3, 2, "5,1,2,6,3,4")]
        [InlineData(Direction.East, 1, 2, 3, 2, "1,2,5,3,4,6")]
        public void ImageJoinsOnTheGivenSide(Direction direction, int width, int height, int joinedWidth, int joinedHeight, string expected)
        {
            using (var image = Create(2, 2, 1, 2, 3, 4))
            using (var other = Create(width, height, 5, 6))
            using (var joined = image.Join(other, direction))
            {
                Assert.Equal(joinedWidth, joined.Width);
                Assert.Equal(joinedHeight, joined.Height);
                Assert.Equal(expected, Pixels(joined));
                // The other side needs the matching edge: a mismatched image is refused.
                Assert.Throws<ArgumentException>(() => image.Join(Create(height, width, 5, 6), direction));
            }
        }

        [Fact]
        public void ImageScaleAveragesTheBlockEachPixelCovers()
        {
            // The rows are 1,1,2,8 and 1,1,6,8.
            using (var image = Create(4, 2, 1, 1, 2, 8, 1, 1, 6, 8))
            {
                // Halving both sides averages each 2 by 2 block: 1,1,1,1 gives 1, and 2,8,6,8
                // gives 24 / 4 = 6.
                Assert.Equal("1,6", Pixels(image.Scale(2, 1)));
                // Keeping the 2:1 ratio, a width of 2 brings the height to 1.
                var scaled = image.ScaleToWidth(2);
                Assert.Equal(2, scaled.Width);
                Assert.Equal(1, scaled.Height);
                Assert.Equal("1,6", Pixels(scaled));
                // Enlarging repeats each source pixel over the pixels it covers.
                Assert.Equal("1,1,3,3", Pixels(Create(2, 1, 1, 3).Scale(4, 1)));
                // Each channel of a packed colour is averaged apart: 0x0000FF and 0x000100 give 0x00007F.
                Assert.Equal("127", Pixels(Create(2, 1, 0xFF, 0x100).Scale(1, 1)));
            }
        }

        [Fact]
        public void GeometryResultsMatchTheirSidesAndAnAnchorTurnIsAppliedOnce()
        {
            // 4 by 3 minus 2 by 2 is 2 by 1, a ratio of 2.
            Assert.Equal(2f, (new Size(4, 3) - new Size(2, 2)).WidthToHeightRatio);

            var square = new MutableQuadrangle(new Point(0, 0), new Point(2, 0), new Point(2, 2), new Point(0, 2));
            // A quarter turn about the origin moves the square's centre away from (1,1).
            square.RotateAround(Point.Zero, (float)(Math.PI / 2));
            var turned = square.Center;
            // A flip about its own centre leaves the centre where the turn put it.
            square.FlipHorizontally();
            // If the flip applied the turn a second time, the centre would move and these checks
            // would fail.
            Assert.Equal(turned.X, square.Center.X, 4);
            Assert.Equal(turned.Y, square.Center.Y, 4);
        }

        [Fact]
        public void GraphicElementsTurnOneStepForEachSpeedsWorthOfFrames()
        {
            // A 2 by 2 square around the origin that turns by a constant 0.5 radians per step.
            AnimationElement Element() => new AnimationElement(null, new MutableQuadrangle(new Point(-1, -1), new Point(1, -1), new Point(1, 1), new Point(-1, 1)),
                                                               AnimationElement.RotationMethod.Constant, 0.5, Color.One);
            AnimationElement single = Element(), inSequence = Element();
            // The trailing 4 is the speed. The sequence holds two fresh elements, and only its
            // first is checked.
            IGraphicElement[] elements = { new GraphicElement(single, 4), new GraphicElementSequence(new[] { inSequence, Element() }, AnimationSequenceType.None, 1, AnimationElement.RotationMethod.Constant, 4) };
            // Four renders of one frame each at speed 4 make one step of 0.5 radians.
            for (var render = 0; render < 4; render++)
                foreach (var element in elements)
                {
                    element.Animate(1);
                    element.Render(_ => { });
                }
            // After one step, the corner (-1,-1) should sit where a 0.5 radian turn about the
            // centre puts it.
            var expected = new Point(-1, -1).RotateAround(Point.Zero, 0.5f);
            foreach (var element in new[] { single, inSequence })
            {
                Assert.Equal(expected.X, element.Graphic.DisplayArea.Point1.X, 4);
                Assert.Equal(expected.Y, element.Graphic.DisplayArea.Point1.Y, 4);
            }
        }

        /// <summary>
        /// The 3 by 2 source is 1,2,3 over 4,5,6. A clockwise quarter turn makes a 2 by 3 image
        /// whose rows are 4,1 then 5,2 then 6,3, and a half turn reverses the order.
        /// </summary>
        [Theory]
        [InlineData(Rotation.Rotation90, 2, 3, "4,1,5,2,6,3")]
        [InlineData(Rotation.Rotation180, 3, 2, "6,5,4,3,2,1")]
        [InlineData(Rotation.Rotation270, 2, 3, "3,6,2,5,1,4")]
        public void ImageRotatesClockwise(Rotation rotation, int width, int height, string expected)
        {
            using (var rotated = Create(3, 2, 1, 2, 3, 4, 5, 6).Rotate(rotation))
            {
                Assert.Equal(width, rotated.Width);
                Assert.Equal(height, rotated.Height);
                Assert.Equal(expected, Pixels(rotated));
            }
        }

        /// <summary>
        /// Sizes divide down and drop the remainder. So 5 by 4 at factor 2 keeps columns 0 and 2
        /// and rows 0 and 2, ending with pixel 100 · 2 + 2 = 202.
        /// </summary>
        [Theory]
        [InlineData(3, 2, 1, 3, 2, "0,1,2,100,101,102")]
        [InlineData(5, 4, 2, 2, 2, "0,2,200,202")]
        [InlineData(4, 5, 2, 2, 2, "0,2,200,202")]
        public void ImageDecodeKeepsEveryNthPixelOfEveryNthRow(int width, int height, int factor, int reducedWidth, int reducedHeight, string expected)
        {
            // The format: gzip of uint16 width, uint16 height, then row by row 32-bit pixels;
            // each pixel here holds 100 * y + x.
            var data = new MemoryStream();
            // Passing true leaves data open after the writer closes. Disposing the writer before
            // reading writes out the end of the gzip stream.
            using (var writer = new BinaryWriter(new GZipStream(data, CompressionMode.Compress, true)))
            {
                writer.Write((ushort)width);
                writer.Write((ushort)height);
                for (var y = 0; y < height; y++)
                    for (var x = 0; x < width; x++)
                        writer.Write((uint)(100 * y + x));
            }
            // Rewinds so that the Image constructor reads from the start.
            data.Position = 0;

            // The second argument is the reduction factor.
            using (var image = new Image(data, factor))
            {
                Assert.Equal(reducedWidth, image.Width);
                Assert.Equal(reducedHeight, image.Height);
                Assert.Equal(expected, Pixels(image));
            }
        }

        private static Image Create(int width, int height, params int[] pixels)
        {
            var image = new Image(width, height);
            // Pads the given pixels with zeros, or cuts them, to exactly width · height values,
            // then copies them into the image's unmanaged buffer in row order.
            Marshal.Copy(pixels.Concat(Enumerable.Repeat(0, width * height)).Take(width * height).ToArray(), 0, image.Buffer, width * height);
            return image;
        }

        private static string Pixels(Image image)
        {
            var pixels = new int[image.Width * image.Height];
            // Reads the buffer back in the same row order that Create wrote it in.
            Marshal.Copy(image.Buffer, pixels, 0, pixels.Length);
            return string.Join(",", pixels);
        }
    }
}
