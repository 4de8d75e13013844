/*
 * Wraps a LevelInfo with the player's best score for that level and turns the score into a star
 * Status. Lower scores are better. int.MaxValue marks a locked level and int.MaxValue - 1 marks an
 * unlocked but unplayed one. The Score setter only accepts a smaller value and then calls the
 * supplied saver callback. Because of that, Unlock moving a level from locked to unplayed also
 * triggers a save.
 */
using System;
using System.Collections.Generic;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.GameUI;

namespace Dalrovo.Zoing.Levels
{
   public class Level
   {
      internal Level(Action scoreSaver, LevelInfo info, int score, int number)
      {
         _scoreSaver = scoreSaver;
         _info = info;
         // A stored score of 0 is read as "locked".
         _score = score == 0 ? int.MaxValue : score;
         this.Number = number;
      }

      public IEnumerable<DiagonalInfo> Diagonals { get { return _info.Diagonals; } }
      public int Gate { get { return _info.Gate; } }

      public Status GetStatus(int score)
      {
         if (score == int.MaxValue)
         {
            return Status.Locked;
         }

         if (score == int.MaxValue - 1)
         {
            return Status.NotYetPlayed;
         }

         // Each 20% of Gate above Gate costs one star, clamped to 0..3, and the cast truncates.
         // Example: with Gate 100 and score 130, (130-100)/20 = 1.5, and 3 - 1.5 = 1.5 truncates
         // to numeric value 1. Any score at or below Gate gives 3.
         return (Status) Math.Min(3, Math.Max(0, 3 - ((score - this.Gate) / (this.Gate * .2f))));
      }

      public IEnumerable<Point> Goals { get { return _info.Goals; } }
      public int Height { get { return _info.Height; } }
      public int Number { get; }
      /// <summary>
      /// With Gate 100 this is 140, which GetStatus maps to numeric value 1.
      /// </summary>
      public int RequiredScore { get { return (int)(this.Gate * 1.4f); } }
      public int RequiredStars { get { return _info.RequiredStars; } }
      internal int Score
      {
         get { return _score; }
         set
         {
            // A worse or equal score is ignored, so the saver runs only on improvement.
            if (value < _score)
            {
               _score = value;
               _scoreSaver();
            }
         }
      }

      public IEnumerable<ShipInfo> Ships { get { return _info.Ships; } }
      public Status Status { get { return this.GetStatus(this.Score); } }
      public string UniqueId { get { return _info.UniqueId; } }
      public void Unlock()
      {
         if (this.Status == Status.Locked)
         {
            this.Score = int.MaxValue - 1;
         }
      }
      public IEnumerable<WallInfo> Walls { get { return _info.Walls; } }
      public int Width { get { return _info.Width; } }

      private Action _scoreSaver;
      private LevelInfo _info;
      private int _score;
   }
}
