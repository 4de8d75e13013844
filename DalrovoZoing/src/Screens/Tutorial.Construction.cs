using System;

using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.Collections;
using Dalrovo.Zoing.MediaTools;
using Dalrovo.Zoing.UI;

namespace Dalrovo.Zoing.Screens
{
    public sealed partial class Tutorial
    {
        /// <summary>
        /// Plays the lesson as a board numbered from 1, with the score panel, and with the entrance,
        /// because the finger script starts when the entrance finishes. The board's own finger is
        /// off, since the lesson drives its own.
        /// </summary>
        private Tutorial(int tutorialNumber, TutorialData data, ResourceProvider resourceProvider)
            : base(resourceProvider, GetLevel(data, resourceProvider.FileManager.GetMD5Hash, tutorialNumber + 1), 0.05f, TutorialCount, false, false)
        {
            TutorialNumber = tutorialNumber;

            // The finger waits off the board's bottom right corner, and the first step brings it in.
            _finger = CreateFinger();

            // A red cross over the middle of the screen, hidden until the player touches the board
            // while the finger is showing the way.
            _forbidden = new Symbol(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Quit), Constants.ColorQuit,
                                    new Rectangle(Size.One * Math.Min(ScreenSizeInBoardUnits.Width, ScreenSizeInBoardUnits.Height) * 0.5f, CenterOfScreenInBoardUnits),
                                    GetDownDirection, true);
            _forbidden.Alpha.SetValue(0);

            // Filled with the dim layer and the replay, next and quit buttons after the lesson.
            _navigationElements = new WidgetSet<Symbol>();
        }
    }
}
