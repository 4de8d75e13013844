using System;
using Dalrovo.MediaFramework.Graphics;

namespace Dalrovo.Zoing.MediaTools {
    /// <summary>
    /// A drawable element: either a single animation element or a sequence of them.
    /// </summary>
    public interface IGraphicElement {
        float Width { get; }
        float Height { get; }
        Point Position { get; set; }

        void RotateTo(float radians);
        void RotateAround(Point origin, float radians);
        void ScaleBy(float scale);
        void ScaleBy(Size scale);
        void SaveState();
        void Animate();
        void Animate(int frames);
        void Render(Action<AnimationElement> renderer);
        void AdjustColor(Color newColor);
    }
}
