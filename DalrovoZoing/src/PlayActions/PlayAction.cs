using Dalrovo.MediaFramework.Graphics;

namespace Dalrovo.Zoing.PlayActions
{
    /// <summary>
    /// Something the player did to the board, at a frame and board position, logged as text.
    /// </summary>
    public abstract class PlayAction
    {
        protected PlayAction(int tick, Point position)
        {
            this.Tick = tick;
            this.X = position.X;
            this.Y = position.Y;
        }

        public int Tick { get; }
        public float X { get; }
        public float Y { get; }
    }
}
