using Xunit;

namespace Zoing.Tests
{
    /// <summary>One short test a job of JOBS.md, driven as the program drives it.</summary>
    public class JobTests
    {
        [Fact]
        public void Start_ShowsTheStartScreen()
        {
            using (App app = new App().Start())
            {
                app.WaitForLog("StartScreen: Skin=Plain");
            }
        }
    }
}
