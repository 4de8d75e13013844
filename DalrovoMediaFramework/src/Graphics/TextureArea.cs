using System.Globalization;

namespace Dalrovo.MediaFramework.Graphics
{
   /// <summary>
   /// The part of a texture that a graphic shows; the quadrangle is in texture coordinates.
   /// </summary>
   public class TextureArea
   {
      public TextureArea(Texture texture, Quadrangle quadrangle)
      {
         Texture = texture;
         Quadrangle = quadrangle;
      }

      public Texture Texture { get; private set; }

      public Quadrangle Quadrangle { get; private set; }

      public override string ToString()
      {
         return string.Format(CultureInfo.InvariantCulture, "{0}: {1}", Texture, Quadrangle);
      }
   }
}
