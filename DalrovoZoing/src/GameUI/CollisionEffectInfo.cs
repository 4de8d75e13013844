/*
 * Holds an immutable snapshot of a collision effect and round-trips it through a comma-separated
 * string. ToString writes State, Duration, RampDown, ReturnToNormal and FramesRemaining in that
 * order, and the string constructor reads them back by the same positions, so the two must be
 * changed together.
 */
using System;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.MediaTools;
using Dalrovo.Zoing.UI;

namespace Dalrovo.Zoing.GameUI
{
   public struct CollisionEffectInfo
   {
      public CollisionEffectInfo(CollisionEffectState state, int duration, int framesRemaining, bool rampDown, bool returnToNormal)
         : this()
      {
         this.State = state;
         this.Duration = duration;
         this.FramesRemaining = framesRemaining;
         this.RampDown = rampDown;
         this.ReturnToNormal = returnToNormal;
      }

      /// <summary>
      /// Field order here differs from the other constructor's parameter order: FramesRemaining is
      /// fifth, not third. Fewer than five fields, or any field that fails to parse, throws.
      /// </summary>
      public CollisionEffectInfo(string data)
         : this()
      {
         string[] split = data.Split(',');
         this.State = (CollisionEffectState) Enum.Parse(typeof(CollisionEffectState), split[0]);
         this.Duration = int.Parse(split[1]);
         this.RampDown = bool.Parse(split[2]);
         this.ReturnToNormal = bool.Parse(split[3]);
         this.FramesRemaining = int.Parse(split[4]);
      }

      public CollisionEffectState State { get; }
      public int Duration { get; }
      public int FramesRemaining { get; }
      public bool RampDown { get; }
      public bool ReturnToNormal { get; }
      public override string ToString()
      {
         return $"{this.State},{this.Duration},{this.RampDown},{this.ReturnToNormal},{this.FramesRemaining}";
      }
   }
}
