namespace Dalrovo.Zoing.Levels
{
   /// <summary>
   /// ZeroStars to ThreeStars equal their star counts. Locked and NotYetPlayed are negative so
   /// no star is lit for them, and Locked shares its value with LevelFilter.Locked.
   /// </summary>
   public enum Status
   {
      NotYetPlayed = -2,
      Locked = -1,
      ZeroStars = 0,
      OneStar = 1,
      TwoStars = 2,
      ThreeStars = 3
   }
}
