/*
 * Base of all drawable widgets. Ticks count up until the next Render, so subclasses can advance
 * their animations by the number of ticks that passed.
 */
using Dalrovo.MediaFramework.Graphics;
using System;

namespace Dalrovo.Zoing.UI
{
    public abstract class Widget
    {
        protected Widget(
            Action<MediaTools.AnimationElement> renderer)
        {
            Renderer = renderer;
        }

        protected int TicksSinceLastRender { get; private set; }

        protected Action<MediaTools.AnimationElement> Renderer { get; }

        public void Tick()
        {
            TicksSinceLastRender++;

            DoTickLogic();
        }

        protected virtual void DoTickLogic()
        {
        }

        public virtual void Render()
        {
            // Resets the count, so the next render sees only the ticks since this one.
            TicksSinceLastRender = 0;
        }
    }
}
