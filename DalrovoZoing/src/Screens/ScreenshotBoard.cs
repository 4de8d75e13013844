/*
 * A board that captures a screenshot of a level. Its main step first runs the countdown through to
 * its end within a single call. The next call queues a capture, which runs after the following
 * frame has rendered, and returns true. The postgame ends at once, and pausing is disabled.
 */
namespace Dalrovo.Zoing.Screens
{
    using Dalrovo.MediaFramework.Graphics;
    using Dalrovo.MediaFramework.Sound;
    using Dalrovo.Zoing.GameUI;
    using Dalrovo.Zoing.Levels;
    using Dalrovo.Zoing.UI;



    public class ScreenshotBoard : Board
    {
        
        
        #region Constructor



        public ScreenshotBoard(ResourceProvider resourceProvider, Level level, int levelCount)
            : base(resourceProvider, level, 0.05f, levelCount, true, false)
        {
            
        }



        #endregion // Constructor



        #region Overrides



        protected override bool DoMain()
        {
            if (CountdownInProgress)
            {
                // Runs every countdown step back to back in one call, then returns false so the
                // capture happens on a later call.
                while (CountdownInProgress)
                {
                    base.DoMain();
                } // while (CountdownInProgress)

                return false;
            } // if (CountdownInProgress)
    
            // Queued so the image is taken only after Draw has rendered the frame.
            EnqueuePostRenderAction(() => ResourceProvider.SaveImage(ResourceProvider.GraphicsManager.GetScreenshotImage().Result));
            return true;
        }



        protected override bool DoPostgame()
        {
            return true;
        }



        #endregion // Overrides



        #region Properties



        public override bool CanPause
        {
            get { return false; }
        }



        #endregion // Properties
    }
}
