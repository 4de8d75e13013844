using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Dalrovo.MediaFramework.Graphics
{
   [StructLayout(LayoutKind.Sequential)]
   public struct Point : IEquatable<Point>
   {
      public static readonly Point Zero = new Point(0, 0);

      public Point(float x, float y) : this()
      {
         X = x;
         Y = y;
      }

      public float X { get; private set; }
      public float Y { get; private set; }

      /// <summary>
      /// Rounds both coordinates down, so any point inside a cell gives the cell's top-left
      /// corner; e.g. (2.7, -0.2) gives (2, -1).
      /// </summary>
      public Point Floor
      {
         get { return new Point((float) Math.Floor(X), (float) Math.Floor(Y)); }
      }

      /// <summary>
      /// Edges count as inside.
      /// </summary>
      public bool IsWithinBounds(Rectangle bounds)
      {
         return X >= bounds.Left && X <= bounds.Right && Y >= bounds.Top && Y <= bounds.Bottom;
      }

      public Point FlipHorizontally(Point center)
      {
         return new Point(center.X + center.X - X, Y);
      }

      public Point FlipVertically(Point center)
      {
         return new Point(X, center.Y + center.Y - Y);
      }

      /// <summary>
      /// With y pointing down a positive angle turns clockwise on screen; e.g. (1, 0) turned by
      /// π/2 about the origin gives (0, 1).
      /// </summary>
      public Point RotateAround(Point anchor, float radians)
      {
         var cos = Math.Cos(radians);
         var sin = Math.Sin(radians);
         var x = X - anchor.X;
         var y = Y - anchor.Y;

         return new Point((float) (anchor.X + x * cos - y * sin), (float) (anchor.Y + x * sin + y * cos));
      }

      public DPoint ToDPoint()
      {
         return new DPoint(X, Y);
      }

      public Size ToSize()
      {
         return new Size(X, Y);
      }

      public static Point operator +(Point left, Point right)
      {
         left.X += right.X;
         left.Y += right.Y;
         return left;
      }

      public static Point operator -(Point left, Point right)
      {
         left.X -= right.X;
         left.Y -= right.Y;
         return left;
      }

      /// <summary>
      /// Component-wise, so a point can be scaled by a different factor on each axis.
      /// </summary>
      public static Point operator *(Point left, Point right)
      {
         left.X *= right.X;
         left.Y *= right.Y;
         return left;
      }

      public static Point operator *(Point point, float scale)
      {
         point.X *= scale;
         point.Y *= scale;
         return point;
      }

      public static Point operator *(float scale, Point point)
      {
         point.X *= scale;
         point.Y *= scale;
         return point;
      }

      public static Point operator /(Point point, float scale)
      {
         point.X /= scale;
         point.Y /= scale;
         return point;
      }

      public static bool operator ==(Point left, Point right)
      {
         return left.Equals(right);
      }

      public static bool operator !=(Point left, Point right)
      {
         return !left.Equals(right);
      }

      public override bool Equals(object obj)
      {
         if (!(obj is Point))
            return false;
         return Equals((Point) obj);
      }

      public bool Equals(Point other)
      {
         return X == other.X && Y == other.Y;
      }

      /// <summary>
      /// Points are used as dictionary keys for board cells, so X is shifted to keep (1, 2) and
      /// (2, 1) apart.
      /// </summary>
      public override int GetHashCode()
      {
         return (X.GetHashCode() * 397) ^ Y.GetHashCode();
      }

      public override string ToString()
      {
         return String.Format(CultureInfo.InvariantCulture, "X:{0}, Y:{1}", X, Y);
      }
   }
}
