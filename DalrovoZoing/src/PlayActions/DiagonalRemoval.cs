/*
 * Records a diagonal removal as a play action that holds a tick and a position, and gives it a
 * text form.
 */
using System;
using Dalrovo.MediaFramework.Graphics;

namespace Dalrovo.Zoing.PlayActions
{
    public class DiagonalRemoval : PlayAction
    {
        public DiagonalRemoval(int tick, Point position) : base(tick, position)
        {
        }

        public override string ToString()
        {
            // Tick 5 with X 2 and Y 3 gives DiagonalRemove(5,2,3).
            return String.Format("DiagonalRemove({0},{1},{2})", this.Tick, this.X, this.Y);
        }
    }
}
