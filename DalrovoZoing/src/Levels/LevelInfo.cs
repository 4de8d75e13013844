/*
 * Immutable description of a level layout: grid size, walls, goals, ships, diagonals, gate and
 * required stars. The constructor copies every sequence into an array. It then derives UniqueId by
 * rendering the width and height, a text map of the walls, the goal list and the ship list into
 * one string, and passing that string to the caller's generator. Diagonals, Gate and RequiredStars
 * are not part of that string, so levels that differ only in those give the generator the same
 * input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.GameUI;

namespace Dalrovo.Zoing.Levels
{
   public struct LevelInfo
   {
      public LevelInfo(int width, int height, IEnumerable<WallInfo> walls, IEnumerable<Point> goals, 
                       IEnumerable<ShipInfo> ships, IEnumerable<DiagonalInfo> diagonals, 
                       int gate, int requiredStars, Func<string, string> uniqueIdGenerator)
         : this()
      {
         this.Width = width;
         this.Height = height;
         // ToArray snapshots each sequence, so later changes to the caller's collections do not
         // alter the level or its id.
         this.Walls = walls.ToArray();
         this.Goals = goals.ToArray();
         this.Ships = ships.ToArray();
         this.Diagonals = diagonals.ToArray();
         this.Gate = gate;
         this.RequiredStars = requiredStars;
         // Must stay last: GenerateUniqueId reads the properties set above.
         this.UniqueId = this.GenerateUniqueId(uniqueIdGenerator);
      }

      public int Width { get; }
      public int Height { get; }
      public IEnumerable<DiagonalInfo> Diagonals { get; }
      public IEnumerable<Point> Goals { get; }
      public IEnumerable<ShipInfo> Ships { get; }
      public IEnumerable<WallInfo> Walls { get; }

      public int Gate { get; }
      public int RequiredStars { get; }
      public string UniqueId { get; }

      private string GenerateUniqueId(Func<string, string> uniqueIdGenerator)
      {
         StringBuilder sb = new StringBuilder();

         sb.Append(this.Width).Append(",").Append(this.Height).AppendLine();

         // ToDictionary throws if two walls share a position.
         Dictionary<Point, WallInfo.WallMask> wallLocations = this.Walls.ToDictionary(c => c.Position, c => c.Mask);
         // Both loops run one step past Height and Width, so walls at x == Width or y == Height
         // still appear in the map.
         for (int y = 0; y < this.Height + 1; y++)
         {
            for (int x = 0; x < this.Width + 1; x++)
            {
               string symbol = " ";
               WallInfo.WallMask wallMask;
               if (wallLocations.TryGetValue(new Point(x, y), out wallMask))
               {
                  // North with West gives "┌", North alone gives "─", and West alone gives "│".
                  // Any other mask, or no wall, gives a space.
                  if (wallMask.HasFlag(WallInfo.WallMask.North))
                  {
                     symbol = wallMask.HasFlag(WallInfo.WallMask.West) ? "┌" : "─";
                  }
                  else if (wallMask.HasFlag(WallInfo.WallMask.West))
                  {
                     symbol = "│";
                  }
               }

               sb.Append(symbol);
            }

            sb.AppendLine();
         }

         sb.Append(string.Join(",", this.Goals.Select(LevelInfo.GetGoalString).ToArray())).AppendLine();
         sb.Append(string.Join(",", this.Ships.Select(LevelInfo.GetShipString).ToArray()));

         return uniqueIdGenerator(sb.ToString());
      }

      private static string GetGoalString(Point goalPosition)
      {
         // "0.###" prints up to three decimals with no trailing zeros, e.g. 2.5 becomes "2.5" and
         // 3 becomes "3".
         return string.Format("({0:0.###}, {1:0.###})", goalPosition.X, goalPosition.Y);
      }

      private static string GetShipString(ShipInfo ship)
      {
         // "R" formats the numbers so they parse back to the same value, keeping tiny differences
         // visible in the id input.
         return string.Format("({0}, {1}, ({2:R}, {3:R}), {4:R})", ship.ShipType, ship.Direction, ship.GridX, ship.GridY, ship.Speed);
      }
   }
}
