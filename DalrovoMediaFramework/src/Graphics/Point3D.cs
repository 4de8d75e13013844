using System;
using System.Globalization;

namespace Dalrovo.MediaFramework.Graphics
{
   /// <summary>
   /// A position for sound: X and Y on the board, Z out of the screen.
   /// </summary>
   public struct Point3D
   {
      public Point3D(float x, float y, float z) : this()
      {
         X = x;
         Y = y;
         Z = z;
      }

      public float X { get; private set; }
      public float Y { get; private set; }
      public float Z { get; private set; }

      public override string ToString()
      {
         return String.Format(CultureInfo.InvariantCulture, "X:{0}, Y:{1}, Z:{2}", X, Y, Z);
      }
   }
}
