/*
 * Holds an immutable two-component double vector with length, unit vector, dot product,
 * subtraction, scaling and exact equality; each operation returns a new value.
 */
using System;
using System.Globalization;

namespace Dalrovo.MediaFramework.Graphics
{
   /// <summary>
   /// A double precision vector, for calculations where float rounding would add up.
   /// </summary>
   public struct DPoint : IEquatable<DPoint>
   {
      public static readonly DPoint Zero = new DPoint(0, 0);

      public DPoint(double x, double y) : this()
      {
         X = x;
         Y = y;
      }

      public double X { get; private set; }
      public double Y { get; private set; }

      public double Magnitude
      {
         // E.g. (3, 4) gives 5.
         get { return Math.Sqrt(X * X + Y * Y); }
      }

      /// <summary>
      /// The same direction with length 1; Zero has no direction and gives NaN components.
      /// </summary>
      public DPoint Normalize
      {
         get
         {
            var magnitude = Magnitude;
            // E.g. (3, 4) gives (0.6, 0.8).
            return new DPoint(X / magnitude, Y / magnitude);
         }
      }

      public double Dot(DPoint other)
      {
         // Positive when the vectors point within 90 degrees of each other and zero when they are
         // perpendicular; e.g. (1, 0) with (0, 1) gives 0.
         return X * other.X + Y * other.Y;
      }

      public static DPoint operator -(DPoint left, DPoint right)
      {
         return new DPoint(left.X - right.X, left.Y - right.Y);
      }

      public static DPoint operator *(DPoint point, double scale)
      {
         return new DPoint(point.X * scale, point.Y * scale);
      }

      public static bool operator ==(DPoint left, DPoint right)
      {
         return left.Equals(right);
      }

      public static bool operator !=(DPoint left, DPoint right)
      {
         return !left.Equals(right);
      }

      public override bool Equals(object obj)
      {
         if (!(obj is DPoint))
            return false;
         return Equals((DPoint) obj);
      }

      public bool Equals(DPoint other)
      {
         return X == other.X && Y == other.Y;
      }

      public override int GetHashCode()
      {
         // Multiplying X by 397 before the xor makes swapped coordinates hash differently in
         // general, where a bare xor would always give (1, 2) and (2, 1) the same hash.
         return (X.GetHashCode() * 397) ^ Y.GetHashCode();
      }

      public override string ToString()
      {
         // The invariant culture keeps the decimal point a dot on every device locale.
         return String.Format(CultureInfo.InvariantCulture, "X:{0}, Y:{1}", X, Y);
      }
   }
}
