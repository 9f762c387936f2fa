/*
 * Wraps one OpenGL element buffer: the constructor generates it, LoadIndices uploads 32-bit
 * indices and records their count, and Render draws that many over whichever vertex buffer is
 * active. Each method binds the buffer only for its own call and unbinds it afterwards.
 */
using System;
namespace OpenGLCanvasBase
{
	/// <summary>
	/// One OpenGL buffer of vertex indices, drawn over the activated vertex buffer.
	/// </summary>
	public class ManagedIndexBuffer : IDisposable
	{
		private const uint GL_ELEMENT_ARRAY_BUFFER = 0x8893;
		private const uint GL_DYNAMIC_DRAW = 0x88E8;
		private const uint GL_UNSIGNED_INT = 0x1405;
		private uint m_buffer;
		private int m_indexCount;
		public ManagedIndexBuffer()
		{
			NativeMethods.glGenBuffers(1, out this.m_buffer);
		}
		public void LoadIndices(uint[] indices)
		{
			NativeMethods.glBindBuffer(GL_ELEMENT_ARRAY_BUFFER, this.m_buffer);
			NativeMethods.glBufferData(GL_ELEMENT_ARRAY_BUFFER, (IntPtr)(indices.Length * sizeof(uint)), indices, GL_DYNAMIC_DRAW);
			NativeMethods.glBindBuffer(GL_ELEMENT_ARRAY_BUFFER, 0);
			this.m_indexCount = indices.Length;
		}
		public void Render(GLPrimitiveType type)
		{
			NativeMethods.glBindBuffer(GL_ELEMENT_ARRAY_BUFFER, this.m_buffer);
			// The count comes from the last LoadIndices; before any load it is zero, so nothing is
			// drawn.
			NativeMethods.glDrawElements((uint)type, this.m_indexCount, GL_UNSIGNED_INT, IntPtr.Zero);
			NativeMethods.glBindBuffer(GL_ELEMENT_ARRAY_BUFFER, 0);
		}
		public void Dispose()
		{
			// Zeroing the name after deletion makes a second Dispose do nothing.
			if (this.m_buffer != 0)
			{
				NativeMethods.glDeleteBuffers(1, ref this.m_buffer);
				this.m_buffer = 0;
			}
		}
	}
}
