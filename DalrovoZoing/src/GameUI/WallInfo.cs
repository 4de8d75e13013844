using System;
using Dalrovo.MediaFramework.Graphics;

namespace Dalrovo.Zoing.GameUI
{
   /// <summary>
   /// The walls on the top (North) and left (West) edges of the cell at Position. Walls on the
   /// bottom and right edges of the board are North and West walls of the cells one row or
   /// column past it.
   /// </summary>
   public struct WallInfo
   {
      [Flags]
      public enum WallMask
      {
         North = 1,
         West = 2
      }

      public WallInfo(Point position, WallMask mask)
         : this()
      {
         this.Position = position;
         this.Mask = mask;
      }

      public Point Position { get; }
      public WallMask Mask { get; }
   }
}
