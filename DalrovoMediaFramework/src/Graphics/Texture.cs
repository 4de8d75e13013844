/*
 * Base for named textures that share one static reduction factor. The factor starts at 1 and
 * doubles on request to at most 4. Subclasses supply Flush and disposal.
 */
using System;

namespace Dalrovo.MediaFramework.Graphics
{
   public abstract class Texture : IDisposable
   {
      private static int _reductionFactor = 1;

      protected internal static Int32 ReductionFactor
      {
         get { return _reductionFactor; }
      }

      protected Texture(String name)
      {
         Name = name;
      }

      public String Name { get; private set; }

      public override String ToString()
      {
         return String.Format("{0} {1}", Name, GetHashCode());
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      protected abstract void Dispose(Boolean disposing);

      public abstract void Flush();

      internal static void IncreaseReductionFactor()
      {
         // Goes 1 to 2 to 4, then stays at 4.
         if (_reductionFactor < 4)
            _reductionFactor *= 2;
      }
   }
}
