/*
 * Shows the current LevelFilter as a star or lock graphic between two arrows, and steps through
 * the filters when tapped. The constructor splits the bounds into three rectangles: arrows at
 * indices 0 and 2, and the star display in the middle. The right arrow is the same texture rotated
 * by pi. HandleTouch picks the previous or next filter by which half was tapped, then
 * UpdateFilterImage pushes the matching Status into the Stars. Each render fades every part by the
 * widget's alpha and, for the All filter, cycles the stars through each status.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.Levels;
using Dalrovo.Zoing.MediaTools;

namespace Dalrovo.Zoing.UI
{
   public class LevelFilterSelector : ControllableWidget
   {
      private readonly IGraphicElement _previous;
      private readonly IGraphicElement _next;
      private readonly IGraphicElement _lock;

      private readonly Stars _stars;
      private int _frameCount;

      public LevelFilterSelector(Action<AnimationElement> renderer,
                                 Func<Direction> directionProvider,
                                 ResourceProvider resourceProvider, 
                                 Rectangle bounds, 
                                 LevelFilter filter)
         : base(renderer, bounds, directionProvider, true)
      {
         resourceProvider.Logger.LogDebug("new " + typeof(LevelFilterSelector).Name, true);

         this.Filter = filter;

         // Index 1 holds both the lock icon and the Stars, which overlap in the same rectangle.
         IList<Rectangle> rectangles = bounds.Split(false, 0, 2, 6, 2);
         
         _previous = resourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.LessThan);
         _previous.AdjustColor(Constants.ColorText);
         _previous.ScaleBy(rectangles[0].CenteredSquare.Size);
         _previous.Position = rectangles[0].Center;

         _next = resourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.LessThan);
         _next.RotateTo((float)Math.PI);
         _next.SaveState();
         _next.AdjustColor(Constants.ColorText);
         _next.ScaleBy(rectangles[2].CenteredSquare.Size);
         _next.Position = rectangles[2].Center;

         _lock = resourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Lock);
         _lock.AdjustColor(Constants.ColorLockIcon);
         _lock.ScaleBy(rectangles[1].CenteredSquare.Size);
         _lock.Position = rectangles[1].Center;

         _stars = new Stars(renderer, rectangles[1], directionProvider, resourceProvider.TextureFactory.GetGraphicElement);

         this.UpdateFilterImage();
      }

      public void HandleTouch(Point tap)
      {
         // A tap in the left half steps back by one. Any other tap, including one outside the
         // bounds, steps forward.
         Rectangle previousRect = new Rectangle(this.Bounds.Value.Origin, new Size(this.Bounds.Value.Width / 2, this.Bounds.Value.Height));
         int offset = tap.IsWithinBounds(previousRect) ? -1 : 1;

         List<LevelFilter> filters = Enum.GetValues(typeof(LevelFilter)).Cast<LevelFilter>().ToList();

         // Adding Count keeps the index non-negative before %. For example, index 0 with offset -1
         // gives (0 - 1 + N) % N = N - 1, which wraps to the last filter.
         this.Filter = filters[(filters.IndexOf(this.Filter) + offset + filters.Count) % filters.Count];
         this.UpdateFilterImage();
      }

      public LevelFilter Filter { get; private set; }

      /// <summary>
      /// All has no case here, so the Stars keep their previous Status until DoRender starts
      /// cycling them.
      /// </summary>
      private void UpdateFilterImage()
      {
         switch (this.Filter)
         {
            case LevelFilter.Locked:
               _stars.Status = Status.Locked;
               break;

            case LevelFilter.ZeroStars:
               _stars.Status = Status.ZeroStars;
               break;

            case LevelFilter.OneStar:
               _stars.Status = Status.OneStar;
               break;

            case LevelFilter.TwoStars:
               _stars.Status = Status.TwoStars;
               break;

            case LevelFilter.ThreeStars:
               _stars.Status = Status.ThreeStars;
               break;
         }
      }

      protected override void DoTickLogic()
      {
         _stars.Tick();
      }

      /// <summary>
      /// The order in which the All filter cycles the star display.
      /// </summary>
      private static readonly Status[] _AllStatuses = 
      {
         Status.Locked, Status.ZeroStars, Status.OneStar, Status.TwoStars, Status.ThreeStars, 
      };

      protected override void DoRender()
      {
         // Counts rendered frames, not ticks, so the All cycle speed follows the render rate.
         ++_frameCount;

         Color fadeColor = new Color(1, 1, 1, this.Alpha.Value);
         _previous.AdjustColor(Constants.ColorText * fadeColor);
         _previous.ScaleBy(this.Swell);
         _previous.Animate();

         _next.AdjustColor(Constants.ColorText * fadeColor);
         _next.ScaleBy(this.Swell);
         _next.Animate();

         _lock.AdjustColor(Constants.ColorLockIcon * fadeColor);
         _lock.RotateTo(this.Rotation.Value);
         _lock.Animate();

         if (this.Filter == LevelFilter.All)
         {
            // Each status shows for 60 frames. For example, frame 150 gives 150/60 = 2, so index 2
            // (OneStar) is shown. The five entries repeat every 300 frames.
            _stars.Status = LevelFilterSelector._AllStatuses[(_frameCount/60) % LevelFilterSelector._AllStatuses.Length];
         }

         _stars.Alpha.SetValue(this.Alpha.Value);

         _previous.Render(this.Renderer);
         _next.Render(this.Renderer);
         _stars.Render();

         // The lock is drawn last, after the stars, and only while they show Locked. This holds
         // both for the Locked filter and for that step of the All cycle.
         if (_stars.Status == Status.Locked)
         {
            _lock.Render(this.Renderer);
         }
      }
   }
}
