/*
 * Wraps an OpenGL ES 2.0 shader program. The constructor compiles a vertex shader and a fragment
 * shader from source, attaches both, links the program and then deletes the shader objects; GL
 * only flags attached shaders for deletion, so the linked program keeps working. If any step
 * fails, whatever was created is deleted and the exception is rethrown. Attributes registered
 * later get locations in registration order, and each new registration relinks the program. Every
 * GL call here needs a context current on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OpenTK.Graphics.ES20;

namespace Dalrovo.OpenTKConnector.OpenGLES20
{
    public class OpenGLProgram : IDisposable
    {
        /// <summary>
        /// CreateShader never returns zero for a real shader, so this value marks a shader that was
        /// never created during cleanup.
        /// </summary>
        private const int _Unassigned = 0;

        private readonly int _program;
        /// <summary>
        /// Holds attribute names in registration order; each name's index here is the location it
        /// was bound to.
        /// </summary>
        private List<string> _attributes;

        private bool _disposed;

        public OpenGLProgram(string vertexCode, string fragmentCode)
        {
            _attributes = new List<string>();
            _program = GL.CreateProgram();
            int vertexShader = _Unassigned;
            int fragmentShader = _Unassigned;

            try
            {
                vertexShader = CompileShader(ShaderType.VertexShader, vertexCode);
                fragmentShader = CompileShader(ShaderType.FragmentShader, fragmentCode);
                GL.AttachShader(_program, vertexShader);
                GL.AttachShader(_program, fragmentShader);
                Link(_program);
                GL.DeleteShader(vertexShader);
                GL.DeleteShader(fragmentShader);
            }
            catch
            {
                // If vertex compilation failed, CompileShader already deleted that shader and this
                // variable is still _Unassigned, so only shaders this constructor still owns are
                // deleted here.
                if (vertexShader != _Unassigned)
                {
                    GL.DeleteShader(vertexShader);
                }

                if (fragmentShader != _Unassigned)
                {
                    GL.DeleteShader(fragmentShader);
                }

                GL.DeleteProgram(_program);
                // The program is gone, so neither Dispose nor the finalizer deletes its name again.
                _disposed = true;
                throw;
            }
        }

        /// <summary>
        /// Returns a compiled shader name; on a compile failure the shader is deleted before the
        /// FormatException with the info log is thrown, so the caller never holds a failed shader.
        /// </summary>
        private static int CompileShader(ShaderType type, string source)
        {
            int shader = GL.CreateShader(type);
            if (shader == 0)
            {
                throw new InvalidOperationException("Could not create shader.");
            }

            // A null length array makes GL read the whole source string.
            GL.ShaderSource(shader, 1, new string[] { source }, (int[])null);
            GL.CompileShader(shader);
            int compiled;
            GL.GetShader(shader, ShaderParameter.CompileStatus, out compiled);
            if (compiled == 0)
            {
                string info = GL.GetShaderInfoLog(shader);
                GL.DeleteShader(shader);

                throw new FormatException("Could not compile " + type + " shader source." + Environment.NewLine + info);
            }

            return shader;
        }

        /// <summary>
        /// The info log is read before the status check so the exception can carry GL's
        /// explanation.
        /// </summary>
        private static void Validate(int program)
        {
            GL.ValidateProgram(program);

            string info = GL.GetProgramInfoLog(program);

            int validateStatus;
            GL.GetProgram(program, ProgramParameter.ValidateStatus, out validateStatus);
            if (validateStatus == 0)
            {
                throw new InvalidOperationException("Shader program failed validation." + Environment.NewLine + info);
            }
        }

        public void AddAttribute(string attributeName)
        {
            if (!_attributes.Contains(attributeName))
            {
                _attributes.Add(attributeName);
                // The location is the name's position in the list, so the first attribute added
                // gets 0 and the second gets 1. GL applies this binding only at the next link of
                // the program, so the program is linked again.
                GL.BindAttribLocation(_program, _attributes.IndexOf(attributeName), attributeName);
                Link(_program);
            }
        }

        /// <summary>
        /// GL returns -1 for a name that is not an active attribute of the linked program.
        /// </summary>
        public int GetAttributeIndex(string attributeName)
        {
            return GL.GetAttribLocation(_program, attributeName);
        }

        public int GetUniformIndex(string uniformName)
        {
            // GL returns -1 for a name that is not an active uniform.
            return GL.GetUniformLocation(_program, uniformName);
        }

        /// <summary>
        /// Reports failure only by throwing a FormatException with the program info log, which both
        /// the constructor and AddAttribute let propagate.
        /// </summary>
        private static void Link(int program)
        {
            GL.LinkProgram(program);

            int linkStatus;
            GL.GetProgram(program, ProgramParameter.LinkStatus, out linkStatus);
            if (linkStatus == 0)
            {
                string info = GL.GetProgramInfoLog(program);

                throw new FormatException("Could not link program. " + Environment.NewLine + info);
            }
        }

        public void Use()
        {
            // Makes this program current for later draw calls on the current context.
            GL.UseProgram(_program);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // The flag makes later calls do nothing, including a second Dispose or the finalizer
            // after the constructor already deleted the program.
            if (!_disposed)
            {
                if (disposing)
                {
                    // GL calls need the context current on the calling thread, which the finalizer
                    // thread never has, so only Dispose deletes the program.
                    GL.DeleteProgram(_program);
                }

                _disposed = true;
            }
        }

        ~OpenGLProgram()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }
    }
}
