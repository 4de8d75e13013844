/*
 * Holds an immutable RGBA value with component-wise arithmetic and exact equality; each operator
 * builds a new value, and hashing and formatting use the same four components in order.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Dalrovo.MediaFramework.Graphics
{
   /// <summary>
   /// Red, green, blue and alpha as floats, normally 0 to 1. Nothing is clamped, so a tint above
   /// 1 brightens and the renderer decides what to do with it.
   /// </summary>
   [StructLayout(LayoutKind.Sequential)]
   public struct Color : IEquatable<Color>
   {
      public static readonly Color Zero = new Color(0, 0, 0, 0);
      public static readonly Color One = new Color(1, 1, 1, 1);

      /// <summary>
      /// The call to this() first sets all four auto-properties to zero, which a struct constructor
      /// needs before it can assign them through their setters.
      /// </summary>
      public Color(float red, float green, float blue, float alpha) : this()
      {
         Red = red;
         Green = green;
         Blue = blue;
         Alpha = alpha;
      }

      public float Red { get; private set; }
      public float Green { get; private set; }
      public float Blue { get; private set; }
      public float Alpha { get; private set; }

      /// <summary>
      /// Component-wise, which is how a tint filters a colour: One leaves it unchanged.
      /// </summary>
      public static Color operator *(Color left, Color right)
      {
         return new Color(left.Red * right.Red, left.Green * right.Green, left.Blue * right.Blue, left.Alpha * right.Alpha);
      }

      public static Color operator *(Color color, float scale)
      {
         // Alpha is scaled too, so One * 0.5 gives (0.5, 0.5, 0.5, 0.5), a half-transparent grey
         // rather than only a dimmer opaque colour.
         return new Color(color.Red * scale, color.Green * scale, color.Blue * scale, color.Alpha * scale);
      }

      public static Color operator -(Color left, Color right)
      {
         // Nothing is clamped, so Zero - One gives -1 in all four components.
         return new Color(left.Red - right.Red, left.Green - right.Green, left.Blue - right.Blue, left.Alpha - right.Alpha);
      }

      public static bool operator ==(Color left, Color right)
      {
         return left.Equals(right);
      }

      public static bool operator !=(Color left, Color right)
      {
         return !left.Equals(right);
      }

      public override bool Equals(object obj)
      {
         if (!(obj is Color))
            return false;
         return Equals((Color) obj);
      }

      public bool Equals(Color other)
      {
         // Floats are compared exactly, so two colours reached by different arithmetic can differ
         // in the last bit and compare unequal, and a NaN component never equals anything.
         return Red == other.Red && Green == other.Green && Blue == other.Blue && Alpha == other.Alpha;
      }

      public override int GetHashCode()
      {
         return Red.GetHashCode() ^ Green.GetHashCode() ^ Blue.GetHashCode() ^ Alpha.GetHashCode();
      }

      public override string ToString()
      {
         return String.Format(CultureInfo.InvariantCulture, "R:{0}, G:{1}, B:{2}, A:{3}", Red, Green, Blue, Alpha);
      }
   }
}
