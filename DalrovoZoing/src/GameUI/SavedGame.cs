using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Dalrovo.Infrastructure.Extensions;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;

namespace Dalrovo.Zoing.GameUI
{
   /// <summary>
   /// An interrupted game: the level, the frames played so far and the state of everything that
   /// moves or changes. default(SavedGame) means there is none. Walls come from the level.
   /// </summary>
   public struct SavedGame
   {
      public SavedGame(int levelNumber, int score, IEnumerable<DiagonalInfo> diagonals, IEnumerable<GoalInfo> goals, 
                       IEnumerable<ShipInfo> ships)
         : this()
      {
         this.LevelNumber = levelNumber;
         this.Score = score;
         this.Diagonals = diagonals.ToArray();
         this.Goals = goals.ToArray();
         this.Ships = ships.ToArray();
      }

      /// <summary>
      /// Parses the XML that ToString writes. Text that is not XML throws XmlException.
      /// </summary>
      public SavedGame(string serialized)
         : this(XElement.Parse(serialized))
      {
      }

      private SavedGame(XElement root)
         : this(root.AsInt32("level"), 
                root.AsInt32("score"),
                from c in root.Elements("diagonal") 
                select new DiagonalInfo(new Point(c.AsSingle("x"), c.AsSingle("y")), c.AsBoolean("isSoutheast"), 
                                        new CollisionEffectInfo(c.Attribute("effect").Value)),
                from c in root.Elements("goal") 
                select new GoalInfo(new Point(c.AsSingle("x"), c.AsSingle("y")), c.AsEnum<GoalState>("state")),
                from c in root.Elements("ship") 
                select new ShipInfo(c.AsEnum<ShipType>("type"), c.AsEnum<Direction>("direction"), c.AsDouble("x"), c.AsDouble("y"), 
                                    c.AsDouble("speed"), new CollisionEffectInfo(c.Attribute("effect").Value), 
                                    from p in c.Elements("point") select new Point(p.AsSingle("x"), p.AsSingle("y")), 
                                    c.AsTimeSpan("tailLength")))
      {
      }

      public int LevelNumber { get; }
      /// <summary>
      /// Frames elapsed when the game was saved.
      /// </summary>
      public int Score { get; }
      public IEnumerable<DiagonalInfo> Diagonals { get; }
      public IEnumerable<GoalInfo> Goals { get; }
      public IEnumerable<ShipInfo> Ships { get; }

      /// <summary>
      /// XML in the style of the level files; XAttribute writes numbers in the invariant culture
      /// and in a form that reads back exactly.
      /// </summary>
      public override string ToString()
      {
         return new XElement("SavedGame",
            new XAttribute("level", this.LevelNumber),
            new XAttribute("score", this.Score),
            from c in this.Diagonals 
            select new XElement("diagonal", new XAttribute("x", c.Position.X), new XAttribute("y", c.Position.Y), 
                                new XAttribute("isSoutheast", c.IsSoutheast), new XAttribute("effect", c.CollisionEffect)),
            from c in this.Goals 
            select new XElement("goal", new XAttribute("x", c.Position.X), new XAttribute("y", c.Position.Y), 
                                new XAttribute("state", c.State)),
            from c in this.Ships 
            select new XElement("ship", new XAttribute("type", c.ShipType), new XAttribute("direction", c.Direction), 
                                new XAttribute("x", c.GridX), new XAttribute("y", c.GridY), new XAttribute("speed", c.Speed), 
                                new XAttribute("effect", c.CollisionEffect), new XAttribute("tailLength", c.TailLength),
                                from p in c.Tail select new XElement("point", new XAttribute("x", p.X), new XAttribute("y", p.Y))))
            .ToString();
      }
   }
}
