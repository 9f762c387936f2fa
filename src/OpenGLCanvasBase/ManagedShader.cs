/*
 * Turns GLSL source text into a linked program and uses it. RecompileShader compiles both stages
 * through CompileShader, links them, and only then swaps the new program in, so a failed build
 * leaves the previous program in place. ActivateShader makes the program current. Each setter then
 * looks up its uniform by name on every call. SetUniformSampler ties a texture to a numbered unit
 * for sampler uniforms, and Dispose deletes the program and zeroes the handle.
 */
using System;
using System.Text;
namespace OpenGLCanvasBase
{
	/// <summary>
	/// A GLSL program made of one vertex and one fragment shader. Every call needs the rendering
	/// context current, and the uniform setters need the program active.
	/// </summary>
	public class ManagedShader : IDisposable
	{
		private const uint GL_FRAGMENT_SHADER = 0x8B30;
		private const uint GL_VERTEX_SHADER = 0x8B31;
		private const uint GL_COMPILE_STATUS = 0x8B81;
		private const uint GL_LINK_STATUS = 0x8B82;
		private const uint GL_TEXTURE0 = 0x84C0;
		private const uint GL_TEXTURE_1D = 0x0DE0;
		private const uint GL_TEXTURE_2D = 0x0DE1;
		/// <summary>
		/// Program handle; 0 means none, both before the first successful RecompileShader and after
		/// Dispose.
		/// </summary>
		private uint m_program;
		/// <summary>
		/// Compiles and links the two sources into a new program, replacing the previous one;
		/// throws OpenGLCanvasException with GL's log on failure.
		/// </summary>
		public void RecompileShader(string vertexSource, string fragmentSource)
		{
			uint vertexShader = ManagedShader.CompileShader(GL_VERTEX_SHADER, vertexSource);
			uint fragmentShader = ManagedShader.CompileShader(GL_FRAGMENT_SHADER, fragmentSource);
			uint program = NativeMethods.glCreateProgram();
			NativeMethods.glAttachShader(program, vertexShader);
			NativeMethods.glAttachShader(program, fragmentShader);
			NativeMethods.glLinkProgram(program);
			// Once attached, the shaders are only flagged for deletion and live until their
			// program is deleted, so freeing them before reading the link status is fine.
			NativeMethods.glDeleteShader(vertexShader);
			NativeMethods.glDeleteShader(fragmentShader);
			int status;
			NativeMethods.glGetProgramiv(program, GL_LINK_STATUS, out status);
			if (status == 0)
			{
				// GL writes at most Capacity characters including the terminator, so a longer log
				// is cut off.
				StringBuilder log = new StringBuilder(4096);
				int length;
				NativeMethods.glGetProgramInfoLog(program, log.Capacity, out length, log);
				NativeMethods.glDeleteProgram(program);
				OpenGLCanvasException.Throw("Shader link failed: " + log);
			}
			// Reached only after a successful link because Throw always throws, so the old program
			// is deleted only once its replacement exists.
			this.Dispose();
			this.m_program = program;
		}
		public void ActivateShader()
		{
			NativeMethods.glUseProgram(this.m_program);
		}
		public void SetUniformBool(string name, bool value)
		{
			// An unknown or unused uniform name gives location -1, which GL ignores, so the call
			// then does nothing.
			NativeMethods.glUniform1i(NativeMethods.glGetUniformLocation(this.m_program, name), value ? 1 : 0);
		}
		public void SetUniformFloat(string name, float value)
		{
			NativeMethods.glUniform1f(NativeMethods.glGetUniformLocation(this.m_program, name), value);
		}
		public void SetUniformInt(string name, int value)
		{
			NativeMethods.glUniform1i(NativeMethods.glGetUniformLocation(this.m_program, name), value);
		}
		public void SetUniformVector3f(string name, float x, float y, float z)
		{
			NativeMethods.glUniform3f(NativeMethods.glGetUniformLocation(this.m_program, name), x, y, z);
		}
		public void SetUniformSampler1D(string name, uint texture, int unit)
		{
			this.SetUniformSampler(GL_TEXTURE_1D, name, texture, unit);
		}
		public void SetUniformSampler2D(string name, uint texture, int unit)
		{
			this.SetUniformSampler(GL_TEXTURE_2D, name, texture, unit);
		}
		public uint GetAttributeLocation(string name)
		{
			// GL returns -1 for a name it does not know, which the cast turns into uint.MaxValue.
			return (uint)NativeMethods.glGetAttribLocation(this.m_program, name);
		}
		public void Dispose()
		{
			if (this.m_program != 0)
			{
				NativeMethods.glDeleteProgram(this.m_program);
				this.m_program = 0;
			}
		}
		/// <summary>
		/// Binds the texture to the unit and points the sampler at that unit.
		/// </summary>
		private void SetUniformSampler(uint target, string name, uint texture, int unit)
		{
			NativeMethods.glActiveTexture(GL_TEXTURE0 + (uint)unit);
			NativeMethods.glBindTexture(target, texture);
			// Makes unit 0 active again so later binds elsewhere land on it. The uniform gets the
			// unit index itself: unit 2 selects GL_TEXTURE0 + 2 above but stores 2 here.
			NativeMethods.glActiveTexture(GL_TEXTURE0);
			NativeMethods.glUniform1i(NativeMethods.glGetUniformLocation(this.m_program, name), unit);
		}
		private static uint CompileShader(uint type, string source)
		{
			uint shader = NativeMethods.glCreateShader(type);
			NativeMethods.glShaderSource(shader, 1, new string[] { source }, null);
			NativeMethods.glCompileShader(shader);
			int status;
			NativeMethods.glGetShaderiv(shader, GL_COMPILE_STATUS, out status);
			if (status == 0)
			{
				StringBuilder log = new StringBuilder(4096);
				int length;
				NativeMethods.glGetShaderInfoLog(shader, log.Capacity, out length, log);
				NativeMethods.glDeleteShader(shader);
				OpenGLCanvasException.Throw("Shader compilation failed: " + log);
			}
			return shader;
		}
	}
}
