/*
 * Tests a level Status against a filter. All matches every status, and otherwise the numeric
 * values must match. Filter value 0 also matches NotYetPlayed.
 */
using Dalrovo.Zoing.Levels;

namespace Dalrovo.Zoing.UI
{
   public static class LevelFilterExtensions
   {
      public static bool EqualsStatus(this LevelFilter filter, Status status)
      {
         return filter == LevelFilter.All ||
                (int) filter == (int) status ||
                (int) filter == 0 && status == Status.NotYetPlayed;
      }
   }
}
