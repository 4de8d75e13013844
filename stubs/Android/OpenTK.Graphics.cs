// Stand-in for the parts of Xamarin's Android OpenTK that desktop OpenTK 2.0 lacks: GLVersion and GL.GetErrorCode().
using OpenTK.Graphics.ES20;

namespace OpenTK.Graphics
{
    public enum GLVersion
    {
        ES2 = 2
    }
}

namespace OpenTK.Graphics.ES20
{
    public static class GLExtensions
    {
        extension(GL)
        {
            public static ErrorCode GetErrorCode()
            {
                return GL.GetError();
            }
        }
    }
}
