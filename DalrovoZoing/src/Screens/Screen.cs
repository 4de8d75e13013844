/*
 * Base class for every screen: it keeps the resource provider and screen size, advances its
 * widgets once per animation step, and draws them. Subclasses supply the widgets through
 * WidgetsToRender, which is enumerated on both Animate and Draw. Work that must see a finished
 * frame, such as taking a screenshot, is queued with EnqueuePostRenderAction and runs at the end
 * of the next Draw, after the graphics manager has rendered.
 */
namespace Dalrovo.Zoing.Screens
{
    using System;
    using System.Collections.Generic;
    using Dalrovo.MediaFramework.Graphics;
    using Dalrovo.Zoing.MediaTools;
    using Dalrovo.Zoing.UI;



    public abstract class Screen
    {
        /// <summary>
        /// One-shot actions in first-in, first-out order; Draw empties the queue every frame, so
        /// each action runs exactly once.
        /// </summary>
        private Queue<Action> _postRenderActions;



        #region Constructor



        protected Screen(ResourceProvider resourceProvider)
        {
            // Checked first because ScreenSize is read from the provider on the next line.
            if (resourceProvider == null)
            {
                throw new ArgumentNullException("resourceProvider");
            } // if (resourceProvider == null)

            ScreenSize = resourceProvider.ScreenSize;
            ResourceProvider = resourceProvider;
            _postRenderActions = new Queue<Action>();
        }



        #endregion // Constructor



        #region Methods



        public virtual void Animate()
        {
            // Advances the shared widget frame counter once per animation step, before any widget
            // ticks.
            ControllableWidget.IncrementFrame();

            foreach (var widget in WidgetsToRender)
            {
                widget.Tick();
            } // foreach (var widget in WidgetsToRender)
        }



        /// <summary>
        /// Order matters: widgets render, then the graphics manager renders, then queued actions
        /// run, so a screenshot action captures the completed frame.
        /// </summary>
        public void Draw(bool renderToTexture)
        {
            foreach (var widget in WidgetsToRender)
            {
                widget.Render();
            } // foreach (var widget in WidgetsToRender)

            ResourceProvider.GraphicsManager.Render(renderToTexture);

            // Count is checked on every pass, so an action queued by another action during the
            // drain also runs in this same Draw.
            while (_postRenderActions.Count > 0)
            {
                _postRenderActions.Dequeue()();
            }
        }



        protected void EnqueuePostRenderAction(Action action)
        {
            _postRenderActions.Enqueue(action);   
        }


        public void AddAnimationElement(AnimationElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Passes a default Rectangle as the clipping bounds; the overload below takes explicit
            // bounds.
            ResourceProvider.GraphicsManager.AddGraphic(element.Graphic, new Rectangle());
        }


        public void AddAnimationElement(AnimationElement element, Rectangle clippingBounds)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            ResourceProvider.GraphicsManager.AddGraphic(element.Graphic, clippingBounds);
        }


        #endregion // Methods



        #region Properties

        public Size ScreenSize { get; private set; }
        protected ResourceProvider ResourceProvider { get; private set; }

        protected Rectangle OrthographicCoordinates {get; set;}

        protected abstract IEnumerable<Widget> WidgetsToRender { get; }

        #endregion // Properties
    }
}
