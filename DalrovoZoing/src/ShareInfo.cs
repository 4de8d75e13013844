using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.Levels;

namespace Dalrovo.Zoing
{
    /// <summary>
    /// What is handed to the platform when the player shares a completed level.
    /// </summary>
    public class ShareInfo
    {
        public ShareInfo(Level level, Image image, string text, string url)
        {
            Level = level;
            Image = image;
            Text = text;
            Url = url;
        }

        public Level Level { get; }
        public Image Image { get; }
        public string Text { get; }
        public string Url { get; }
    }
}
