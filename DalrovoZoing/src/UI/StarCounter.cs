/*
 * Displays a star icon, a times symbol and a number, laid out along the current down direction and
 * animated when that direction changes. The layout is kept as origin-relative rectangles in
 * WidgetBounds and recomputed on every render. When the star's target changes, all three parts
 * start a half-duration animation toward the new layout. Each render advances those animations,
 * offsets them by the widget origin, copies Count into the text and draws the three parts. Count
 * is settable and read only at render time.
 */
using System;
using System.Collections.Generic;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.MediaTools;

namespace Dalrovo.Zoing.UI
{
   public class StarCounter : ControllableWidget
   {
      public StarCounter(Action<AnimationElement> renderer, 
                         Func<Direction> directionProvider, 
                         ResourceProvider resourceProvider, 
                         Rectangle bounds, 
                         int count)
         : base(renderer, bounds, directionProvider, true)
      {
         resourceProvider.Logger.LogDebug("new " + typeof(StarCounter).Name, true);

         this.Count = count;

         // Digit count sets the space given to the number. For example, 0 gives 1, 9 gives
         // ceil(log10 10) = 1, 10 gives ceil(1.04) = 2, and 99 gives 2. It is fixed here, so a
         // later larger Count keeps this width.
         _digits = count == 0 ? 1 : (int) Math.Ceiling(Math.Log10(count + 1));
         // The same size at (0, 0), so the layout can be computed once and shifted by
         // Bounds.Origin when rendering.
         _originBounds = new Rectangle(0, 0, this.Bounds.Value.Width, this.Bounds.Value.Height);
         _widgetBounds = new WidgetBounds();
         // Must run before the animated values and symbols below, which take their starting
         // rectangles from _widgetBounds.
         this.CalculateWidgetBounds();

         _starBounds = new AnimatedValue<Rectangle>(_widgetBounds.Star);
         _star = new Symbol(renderer, 
                            resourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.StarOn), 
                            Color.One, 
                            _widgetBounds.Star, 
                            directionProvider, 
                            false);

         _timesBounds = new AnimatedValue<Rectangle>(_widgetBounds.Times);
         _times = new Symbol(renderer, 
                             resourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Quit), 
                             Color.One, 
                             _widgetBounds.Times, 
                             directionProvider, 
                             false);

         _countBounds = new AnimatedValue<Rectangle>(_widgetBounds.Count);
         _count = new TextString(renderer, 
                                 resourceProvider.TextureFactory.GetCharacter, 
                                 _widgetBounds.Count + this.Bounds.Value.Origin, 
                                 Color.One, 
                                 directionProvider, 
                                 TextString.RotationMethod.IndividualLetters);
      }

      public int Count { get; set; }

      public Rectangle StarBounds { get { return _star.Bounds.Value; } }

      private readonly Symbol _star;
      private readonly Symbol _times;
      private readonly TextString _count;
      private readonly int _digits;
      private readonly Rectangle _originBounds;
      private readonly WidgetBounds _widgetBounds;

      private AnimatedValue<Rectangle> _starBounds;
      private AnimatedValue<Rectangle> _timesBounds;
      private AnimatedValue<Rectangle> _countBounds;

      protected override void DoTickLogic()
      {
         _star.Tick();
         _times.Tick();
         _count.Tick();
      }

      protected override void DoRender()
      {
         this.CalculateWidgetBounds();

         // Only the star's target is checked as the trigger. All three parts are recalculated
         // together, so they restart together.
         if (_starBounds.TargetValue != _widgetBounds.Star)
         {
            _starBounds.BeginAnimation(_widgetBounds.Star, Constants.AnimationDuration / 2);
            _timesBounds.BeginAnimation(_widgetBounds.Times, Constants.AnimationDuration / 2);
            _countBounds.BeginAnimation(_widgetBounds.Count, Constants.AnimationDuration / 2);
         }

         // Advancing by ticks since the last render keeps the animation length independent of the
         // render rate.
         _starBounds.AdvanceAnimation(this.TicksSinceLastRender);
         _star.Alpha.SetValue(this.Alpha.Value);
         _star.Bounds.SetValue(_starBounds.Value + this.Bounds.Value.Origin);

         _timesBounds.AdvanceAnimation(this.TicksSinceLastRender);
         _times.Alpha.SetValue(this.Alpha.Value);
         _times.Bounds.SetValue(_timesBounds.Value + this.Bounds.Value.Origin);

         _countBounds.AdvanceAnimation(this.TicksSinceLastRender);
         _count.Text = this.Count.ToString();
         _count.Alpha.SetValue(this.Alpha.Value);
         _count.Bounds.SetValue(_countBounds.Value + this.Bounds.Value.Origin);

         _star.Render();
         _times.Render();
         _count.Render();
      }

      /// <summary>
      /// Left and Right place star, times and count in that order, with the count taking _digits
      /// shares. Up and Down reverse the order to count, times, star. Any other direction leaves
      /// the previous bounds in place.
      /// </summary>
      private void CalculateWidgetBounds()
      {
         switch (this.GetDownDirection())
         {
            case Direction.Left:
            case Direction.Right:
               IList<Rectangle> rectangles = _originBounds.Split(false, 0, 1, 1, _digits);
               _widgetBounds.Star = rectangles[0].CenteredSquare;
               _widgetBounds.Times = rectangles[1].CenteredSquare;
               _widgetBounds.Count = rectangles[2];
               break;

            case Direction.Up:
            case Direction.Down:
               rectangles = _originBounds.Split(false, 0, _digits, 1, 1);
               _widgetBounds.Count = rectangles[0];
               _widgetBounds.Times = rectangles[1].CenteredSquare;
               _widgetBounds.Star = rectangles[2].CenteredSquare;
               break;
         }
      }

      /// <summary>
      /// A mutable class, so CalculateWidgetBounds can update the instance held by the readonly
      /// field in place.
      /// </summary>
      private class WidgetBounds
      {
         public Rectangle Star;
         public Rectangle Times;
         public Rectangle Count;
      }
   }
}
