using Dalrovo.MediaFramework.Graphics;

namespace Dalrovo.Zoing.GameUI
{
   /// <summary>
   /// A diagonal in the cell at Position: southeast runs from the top-left corner to the
   /// bottom-right one, otherwise from the bottom-left corner to the top-right one.
   /// </summary>
   public struct DiagonalInfo
   {
      public DiagonalInfo(Point position, bool isSoutheast)
         : this(position, isSoutheast, new CollisionEffectInfo())
      {
      }

      public DiagonalInfo(Point position, bool isSoutheast, CollisionEffectInfo collisionEffect)
         : this()
      {
         this.Position = position;
         this.IsSoutheast = isSoutheast;
         this.CollisionEffect = collisionEffect;
      }

      public Point Position { get; }
      public bool IsSoutheast { get; }
      public CollisionEffectInfo CollisionEffect { get; }
   }
}
