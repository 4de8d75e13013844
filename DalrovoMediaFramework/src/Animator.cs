/*
 * Blends two values of a supported type along a chosen curve. Interpolate turns current and total
 * into a fraction shaped by the curve. It then looks up a blending function for the exact type T
 * in a table built once, when the class is first used. Float, Point, Size, Rectangle and Color are
 * registered; any other type throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using Dalrovo.MediaFramework.Graphics;

namespace Dalrovo.MediaFramework
{
    public static class Animator
    {
        #region Static Fields

        private static readonly Dictionary<Type, object> TypeCalculators = GetCalculators();

        #endregion

        #region Static Methods

        /// <summary>
        /// Treats percent as current out of a total of 1 on the linear curve, so 0.5 returns the
        /// midpoint.
        /// </summary>
        public static T Interpolate<T>(T start, T finish, double percent)
        {
            return Interpolate(start, finish, 1, percent, Curve.Linear);
        }

        public static T Interpolate<T>(T start, T finish, double total, double current, Curve curve = Curve.Linear)
        {
            if (total == 1)
            {
                total = Math.E;
                current *= Math.E;
            }

            double percent;

            // The fraction is not clamped, so a current beyond total extrapolates past finish on
            // Linear.
            switch (curve)
            {
                case Curve.Linear:
                    percent = current / total;
                    break;
                case Curve.Logarithmic:
                    // Maps ratio r in 0..1 to ln(r(e-1)+1), which also runs from 0 to 1 but rises
                    // fast early; r=0.5 gives about 0.62.
                    percent = current != 0 ? Math.Log(((current / total) * (Math.E - 1)) + 1) : 0;
                    break;
                case Curve.EaseIn:
                    // Squares the ratio, so it starts slowly and speeds up; r=0.5 gives 0.25.
                    percent = (current / total) * (current / total);
                    break;
                case Curve.Sine:
                    // Half a cosine wave from 0 to 1: slow at both ends, fastest in the middle.
                    percent = (1 - Math.Cos((current / total) * Math.PI)) / 2;
                    break;
                default:
                    percent = current / total;
                    break;
            }

            object calculator;
            if (!TypeCalculators.TryGetValue(typeof(T), out calculator))
            {
                throw new InvalidOperationException("Animator doesn't support type " + typeof(T) + ".");
            }

            // The cast holds because each table entry is stored under the type its function takes.
            return ((Func<T, T, double, T>) calculator)(start, finish, percent);
        }

        private static Dictionary<Type, object> GetCalculators()
        {
            var calculators = new Dictionary<Type, object>();

            // Computes finish - (finish - start)(1 - p), which equals start + (finish - start)p:
            // from 10 to 20 at p=0.25 gives 20 - 10*0.75 = 12.5. The other types use the same
            // formula through their own subtraction and float multiplication operators.
            var floatCalculator = new Func<float, float, double, float>((start, finish, percent) => finish - ((finish - start) * (1f - (float) percent)));
            calculators.Add(typeof(float), floatCalculator);

            var pointCalculator = new Func<Point, Point, double, Point>((start, finish, percent) => finish - ((finish - start) * (1f - (float) percent)));
            calculators.Add(typeof(Point), pointCalculator);

            var sizeCalculator = new Func<Size, Size, double, Size>((start, finish, percent) => finish - ((finish - start) * (1f - (float) percent)));
            calculators.Add(typeof(Size), sizeCalculator);

            var rectangleCalculator = new Func<Rectangle, Rectangle, double, Rectangle>((start, finish, percent) => finish - ((finish - start) * (1f - (float) percent)));
            calculators.Add(typeof(Rectangle), rectangleCalculator);

            var colorCalculator = new Func<Color, Color, double, Color>((start, finish, percent) => finish - ((finish - start) * (1f - (float) percent)));
            calculators.Add(typeof(Color), colorCalculator);

            return calculators;
        }

        #endregion

        #region Nested Types

        public enum Curve
        {
            Linear,
            Logarithmic,
            /// <summary>
            /// No easing: the value moves in a straight line, as with Linear.
            /// </summary>
            None,
            EaseIn,
            Sine
        }

        #endregion
    }
}
