/*
 * A goal's square corner and state, as Goal.GoalInfo reports them and SavedGame stores them in
 * XML.
 */
using Dalrovo.MediaFramework.Graphics;

namespace Dalrovo.Zoing.GameUI
{
   public struct GoalInfo
   {
      public GoalInfo(Point position, GoalState state)
         : this()
      {
         this.Position = position;
         this.State = state;
      }

      public Point Position { get; }
      public GoalState State { get; }
   }
}
