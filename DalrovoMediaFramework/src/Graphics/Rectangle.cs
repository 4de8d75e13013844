using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Dalrovo.MediaFramework.Graphics
{
   /// <summary>
   /// Axis-aligned, with y pointing down, so Top is the smaller y. default(Rectangle) has no size
   /// and stands for "no clipping".
   /// </summary>
   [StructLayout(LayoutKind.Sequential)]
   public struct Rectangle : IEquatable<Rectangle>
   {
      public Rectangle(float left, float top, float width, float height) : this()
      {
         Left = left;
         Top = top;
         Width = width;
         Height = height;
      }

      /// <summary>
      /// The point is the top-left corner.
      /// </summary>
      public Rectangle(Point origin, Size size)
         : this(origin.X, origin.Y, size.Width, size.Height)
      {
      }

      /// <summary>
      /// The point is the centre.
      /// </summary>
      public Rectangle(Size size, Point center)
         : this(center.X - size.Width / 2, center.Y - size.Height / 2, size.Width, size.Height)
      {
      }

      public float Left { get; private set; }
      public float Top { get; private set; }
      public float Width { get; private set; }
      public float Height { get; private set; }

      public float Right
      {
         get { return Left + Width; }
      }

      public float Bottom
      {
         get { return Top + Height; }
      }

      public Point Origin
      {
         get { return new Point(Left, Top); }
      }

      public Point Center
      {
         get { return new Point(Left + Width / 2, Top + Height / 2); }
      }

      public Size Size
      {
         get { return new Size(Width, Height); }
      }

      /// <summary>
      /// The largest square sharing this rectangle's centre; e.g. 4x2 at (0,0) gives 2x2 at (1,0).
      /// </summary>
      public Rectangle CenteredSquare
      {
         get
         {
            var side = Math.Min(Width, Height);
            return new Rectangle(new Size(side, side), Center);
         }
      }

      /// <summary>
      /// The largest square resting on the bottom edge, centred across; e.g. 2x4 at (0,0) gives
      /// 2x2 at (0,2).
      /// </summary>
      public Rectangle BottomSquare
      {
         get
         {
            var side = Math.Min(Width, Height);
            return new Rectangle(Left + (Width - side) / 2, Bottom - side, side, side);
         }
      }

      /// <summary>
      /// Cuts the rectangle into weights.Length parts, top to bottom when vertical and left to
      /// right otherwise. Weights are relative shares, and gap is a fraction of the length being
      /// split, left between neighbouring parts. Example: a height of 10 split with gap 0.1 and
      /// weights 1, 3 leaves 9 for the parts, so they are 2.25 and 6.75 high with 1 between.
      /// </summary>
      public IList<Rectangle> Split(bool vertical, float gap, params float[] weights)
      {
         var length = vertical ? Height : Width;
         var gapLength = length * gap;
         var unit = (length - gapLength * (weights.Length - 1)) / weights.Sum();

         var parts = new List<Rectangle>(weights.Length);
         var offset = 0f;
         foreach (var weight in weights)
         {
            var partLength = weight * unit;
            parts.Add(vertical
                         ? new Rectangle(Left, Top + offset, Width, partLength)
                         : new Rectangle(Left + offset, Top, partLength, Height));
            offset += partLength + gapLength;
         }

         return parts;
      }

      public static Rectangle operator +(Rectangle rectangle, Point offset)
      {
         rectangle.Left += offset.X;
         rectangle.Top += offset.Y;
         return rectangle;
      }

      /// <summary>
      /// Component-wise on left, top, width and height; with operator * this lets Animator move
      /// and resize a rectangle in one step.
      /// </summary>
      public static Rectangle operator -(Rectangle left, Rectangle right)
      {
         return new Rectangle(left.Left - right.Left, left.Top - right.Top, left.Width - right.Width, left.Height - right.Height);
      }

      public static Rectangle operator *(Rectangle rectangle, float scale)
      {
         return new Rectangle(rectangle.Left * scale, rectangle.Top * scale, rectangle.Width * scale, rectangle.Height * scale);
      }

      public static bool operator ==(Rectangle left, Rectangle right)
      {
         return left.Equals(right);
      }

      public static bool operator !=(Rectangle left, Rectangle right)
      {
         return !left.Equals(right);
      }

      public override bool Equals(object obj)
      {
         if (!(obj is Rectangle))
            return false;
         return Equals((Rectangle) obj);
      }

      public bool Equals(Rectangle other)
      {
         return Left == other.Left && Top == other.Top && Width == other.Width && Height == other.Height;
      }

      public override int GetHashCode()
      {
         return Left.GetHashCode() ^ Top.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode();
      }

      public override string ToString()
      {
         return String.Format(CultureInfo.InvariantCulture, "Left:{0}, Top:{1}, Width:{2}, Height:{3}", Left, Top, Width, Height);
      }
   }
}
