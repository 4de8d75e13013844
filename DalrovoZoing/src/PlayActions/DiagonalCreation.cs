/*
 * A PlayAction for the player creating a diagonal: the base keeps the frame and position, this
 * class adds the direction, and ToString writes all four on one line.
 */
using System;
using Dalrovo.MediaFramework.Graphics;

namespace Dalrovo.Zoing.PlayActions
{
    public class DiagonalCreation : PlayAction
    {
        public DiagonalCreation(int tick, Point position, bool isSoutheast) : base(tick, position)
        {
            this.IsSoutheast = isSoutheast;
        }

        public bool IsSoutheast { get; }

        public override string ToString()
        {
            // Tick 5 at (3,4), southeast, gives "DiagonalCreate(5,3,4,True)".
            return String.Format("DiagonalCreate({0},{1},{2},{3})", this.Tick, this.X, this.Y, this.IsSoutheast);
        }
    }
}
