namespace Dalrovo.Zoing.UI
{
   /// <summary>
   /// Values equal the Status of the same name (see LevelFilterExtensions); All matches no Status.
   /// </summary>
   public enum LevelFilter
   {
      All = -3,
      Locked = -1,
      ZeroStars = 0,
      OneStar = 1,
      TwoStars = 2,
      ThreeStars = 3
   }
}
