/*
 * Start screen for level 1 that saves an image once the letter entrance is complete. The
 * constructor animates until the screen reaches Exit, so the capture is queued before any Draw,
 * and it runs at the end of the first Draw.
 */
namespace Dalrovo.Zoing.Screens
{
    using Dalrovo.Zoing.UI;




    public class ScreenshotStartScreen : StartScreen
    {
        


        public ScreenshotStartScreen(ResourceProvider resourceProvider)
            : base(resourceProvider, resourceProvider.LevelManager.GetLevel(1))
        {
            // Runs the whole sequence of the screen inside the constructor; nothing is drawn
            // during this loop.
            while (State != ScreenState.Exit)
            {
                Animate();
            }
        }



        protected override bool DoEntranceFinish()
        {
            var result = base.DoEntranceFinish();
            
            if (result)
            {
                // Resets the shared widget swell only when the base entrance finish reports
                // completion.
                ControllableWidget.ResetSwell();
            }
                
            return result;
        }



        protected override bool DoMain()
        {
            // If the letter entrance is complete...

            if (LetterEntranceComplete)
            {
                // Queued so the image is taken after the frame has been rendered.
                EnqueuePostRenderAction(() => ResourceProvider.SaveImage(ResourceProvider.GraphicsManager.GetScreenshotImage().Result));
                return true;
            }
            else
            {
                base.DoMain();
                return false;
            }
        }



        public override bool CanPause
        {
            get { return false; }
        }
    }
}
