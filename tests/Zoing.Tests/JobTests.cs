/*
 * Starts the app once and checks its start job end to end. It then runs two graphics checks on the
 * same live OpenGL context: the blend state while drawing into a texture, and attribute indices
 * after relinking. Every step that touches GL runs inside app.Do, so it executes on the app's main
 * thread.
 */
using System.Collections.Generic;
using Android.Gms.Ads;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.OpenTKConnector.OpenGLES20;
using Dalrovo.Zoing;
using Dalrovo.Zoing.Screens;
using OpenTK.Graphics.ES20;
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
                // The banner request shows as an entry for the start-screen unit in the view's ad
                // map, read here from the test thread.
                Assert.True(((Dictionary<AdUnit, AdView>)App.Field(app.View, "_loadedAds")).ContainsKey(AdUnit.StartScreen));

                // The frame drawn is read back from the window: it is not blank.
                Image frame = app.Do(() => app.Game.ResourceProvider.GraphicsManager.GetScreenshotImage().Result);
                Assert.Equal(540, frame.Width);
                unsafe
                {
                    // Each pixel is one uint. A pixel counts as lit when its low three bytes are
                    // not all zero, and more than a twentieth of the frame must be lit.
                    uint* pixels = (uint*)frame.Buffer.ToPointer();
                    int lit = 0;
                    for (int i = 0; i < frame.Width * frame.Height; i++)
                        if ((pixels[i] & 0xffffff) != 0) lit++;
                    Assert.True(lit > frame.Width * frame.Height / 20, $"only {lit} pixels drawn");
                }

                GraphicsManager graphics = app.Do(() => app.Game.ResourceProvider.GraphicsManager);
                // A batch ended early while drawing into a texture keeps the texture's alpha blend.
                int blend = app.Do(() =>
                {
                    MutableQuadrangle quad = new MutableQuadrangle(new Point(0, 0), new Point(1, 0), new Point(1, 1), new Point(0, 1));
                    using (Image image = new Image(1, 1))
                    using (Texture white = graphics.GetTexture(image))
                    {
                        int srcAlpha = 0;
                        graphics.GetTexture(8, 8, () =>
                        {
                            graphics.AddGraphic(new Graphic(new TextureArea(white, quad), quad, new Color(1, 1, 1, 0.5f)), new Rectangle());
                            graphics.AddGraphic(new Graphic(new TextureArea(white, quad), quad, new Color(1, 0, 0, 0.5f)), new Rectangle());
                            // The blend factor is read inside the texture's draw callback, after
                            // both graphics are added and before Render.
                            GL.GetInteger(GetPName.BlendSrcAlpha, out srcAlpha);
                            graphics.Render(true);
                        }, () => { }).Dispose();
                        return srcAlpha;
                    }
                });
                Assert.Equal((int)BlendingFactorSrc.One, blend);

                // An attribute bound after the program is built takes its place: the program is linked again.
                Assert.Equal((0, 1), app.Do(() =>
                {
                    // The two shader sources are read by name from the graphics manager's members,
                    // whatever their visibility.
                    using (OpenGLProgram program = new OpenGLProgram((string)App.Field(graphics, "VertexShaderSimple"), (string)App.Field(graphics, "FragmentShaderNoPremultiply")))
                    {
                        program.AddAttribute("textureCoordinates");
                        program.AddAttribute("position");
                        // Attributes added in the order textureCoordinates, position get indices 0
                        // and 1, so the order of AddAttribute calls decides each index.
                        return (program.GetAttributeIndex("textureCoordinates"), program.GetAttributeIndex("position"));
                    }
                }));
            }
        }
    }
}
