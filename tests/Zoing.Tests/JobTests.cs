using System.Collections.Generic;
using Android.Gms.Ads;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing;
using Dalrovo.Zoing.Screens;
using Xunit;

namespace Zoing.Tests
{
    /// <summary>The start job, driven as the program drives it.</summary>
    public class JobTests
    {
        [Fact]
        public void Start_PlaysTheEntranceShowsTheStartScreenAndRequestsTheBanner()
        {
            using (App app = new App().Start())
            {
                app.WaitForLog("StartScreen: Skin=Plain");
                app.WaitFor(() => app.Do(() => ((BoardScreen)App.Field(App.Field(app.Game, "_screenManager"), "_screen")).State == ScreenState.Main));
                Assert.True(((Dictionary<AdUnit, AdView>)App.Field(app.View, "_loadedAds")).ContainsKey(AdUnit.StartScreen));

                // The frame drawn is read back from the window: it is not blank.
                Image frame = app.Do(() => app.Game.ResourceProvider.GraphicsManager.GetScreenshotImage().Result);
                Assert.Equal(540, frame.Width);
                unsafe
                {
                    uint* pixels = (uint*)frame.Buffer.ToPointer();
                    int lit = 0;
                    for (int i = 0; i < frame.Width * frame.Height; i++)
                        if ((pixels[i] & 0xffffff) != 0) lit++;
                    Assert.True(lit > frame.Width * frame.Height / 20, $"only {lit} pixels drawn");
                }
            }
        }
    }
}
