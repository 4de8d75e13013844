/*
 * A float width and height with a cached width-to-height ratio, set in the constructor and in
 * subtraction. Equality and hashing use only the two sides. A zero height gives an infinite ratio,
 * and Zero, being 0/0, gives NaN.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Dalrovo.MediaFramework.Graphics
{
   [StructLayout(LayoutKind.Sequential)]
   public struct Size : IEquatable<Size>
   {
      public static readonly Size Zero = new Size(0, 0);
      public static readonly Size One = new Size(1, 1);

      public Size(float width, float height) : this()
      {
         Width = width;
         Height = height;
         WidthToHeightRatio = width / height;
      }

      public float Width { get; private set; }
      public float Height { get; private set; }

      public float WidthToHeightRatio { get; private set; }

      /// <summary>
      /// The struct arrives as a copy, so changing left affects only the returned value, never the
      /// caller's operand. The sides change apart, so the ratio is worked out again.
      /// </summary>
      public static Size operator -(Size left, Size right)
      {
         // Works on a copy of left, so the caller's operand keeps its values.
         left.Width -= right.Width;
         left.Height -= right.Height;
         left.WidthToHeightRatio = left.Width / left.Height;
         return left;
      }

      /// <summary>
      /// Scales both sides by the factor.
      /// </summary>
      public static Size operator *(Size size, float scale)
      {
         size.Width *= scale;
         size.Height *= scale;
         return size;
      }

      public static Size operator *(float scale, Size size)
      {
         size.Width *= scale;
         size.Height *= scale;
         return size;
      }

      public static Size operator /(Size size, float scale)
      {
         // Multiplies by the reciprocal, so a scale of 0 makes both sides infinite or NaN.
         var factor = 1 / scale;
         size.Width *= factor;
         size.Height *= factor;
         return size;
      }

      public static bool operator ==(Size left, Size right)
      {
         return left.Equals(right);
      }

      public static bool operator != (Size left, Size right)
      {
         return !left.Equals(right);
      }

      public Point ToPoint()
      {
         return new Point(Width, Height);
      }

      public override bool Equals(object obj)
      {
         if (!(obj is Size))
         return false;
         return Equals((Size)obj);
      }

      /// <summary>
      /// Exact float comparison; the ratio is not compared.
      /// </summary>
      public bool Equals(Size other)
      {
         return Width == other.Width && Height == other.Height;
      }

      public override int GetHashCode()
      {
         // XOR of the two hashes, so swapped sides such as 2x3 and 3x2 hash alike.
         return Width.GetHashCode() ^ Height.GetHashCode();
      }

      public override string ToString()
      {
         return String.Format(CultureInfo.InvariantCulture, "Width:{0}, Height:{1}", Width, Height);
      }

      /// <summary>
      /// Uses the smaller of the two scale factors so both sides fit the container. For 200x100 in
      /// 100x100, widthScale is 0.5 and heightScale is 1, giving 100x50.
      /// </summary>
      public Size ScaleToFit(Size container)
      {
         var widthScale = container.Width / Width;
         var heightScale = container.Height / Height;

         return widthScale < heightScale
                   ? this * widthScale
                   : this * heightScale;
      }
   }
}
