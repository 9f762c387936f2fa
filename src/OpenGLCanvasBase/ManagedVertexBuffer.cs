/*
 * Keeps several float arrays in one GL buffer object, each in its own block at a float offset.
 * Reallocate sets the total size, and the Load methods copy arrays into place and record how to
 * read them. Activate points the fixed-function vertex and texture-coordinate arrays, plus one
 * shader attribute, at those blocks. Render wraps a draw of every loaded vertex between Activate
 * and Deactivate.
 */
using System;
namespace OpenGLCanvasBase
{
	/// <summary>
	/// One OpenGL buffer of floats holding the vertices and, after them, optional texture
	/// coordinates and one generic attribute. Offsets and sizes count floats.
	/// </summary>
	public class ManagedVertexBuffer : IDisposable
	{
		private const uint GL_ARRAY_BUFFER = 0x8892;
		private const uint GL_DYNAMIC_DRAW = 0x88E8;
		private const uint GL_FLOAT = 0x1406;
		private const uint GL_VERTEX_ARRAY = 0x8074;
		private const uint GL_TEXTURE_COORD_ARRAY = 0x8078;
		private uint m_buffer;
		private int m_vertexCount;
		private int m_vertexComponents;
		private int m_vertexOffset;
		private int m_texCoordOffset;
		private int m_attribComponents;
		private int m_attribOffset;
		private uint m_attribIndex;
		public ManagedVertexBuffer()
		{
			NativeMethods.glGenBuffers(1, out this.m_buffer);
		}
		/// <summary>
		/// Sizes the buffer for floatCount floats and forgets what was loaded before.
		/// </summary>
		public void Reallocate(int floatCount)
		{
			NativeMethods.glBindBuffer(GL_ARRAY_BUFFER, this.m_buffer);
			// Null data reserves uninitialized storage of floatCount * 4 bytes; 300 floats take
			// 1200 bytes. The resets after it make Activate skip texture coordinates and
			// attributes until they are loaded again.
			NativeMethods.glBufferData(GL_ARRAY_BUFFER, (IntPtr)(floatCount * sizeof(float)), IntPtr.Zero, GL_DYNAMIC_DRAW);
			NativeMethods.glBindBuffer(GL_ARRAY_BUFFER, 0);
			this.m_vertexCount = 0;
			this.m_texCoordOffset = -1;
			this.m_attribComponents = 0;
		}
		public void LoadVertices(float[] data, int components, int floatOffset)
		{
			this.Load(data, floatOffset);
			this.m_vertexComponents = components;
			this.m_vertexOffset = floatOffset;
			// Integer division drops a trailing partial vertex, so 10 floats at 3 components give
			// 3 vertices; components of 0 throws DivideByZeroException.
			this.m_vertexCount = data.Length / components;
		}
		/// <summary>
		/// Two texture coordinates per vertex.
		/// </summary>
		public void LoadTextureCoords(float[] data, int floatOffset)
		{
			this.Load(data, floatOffset);
			this.m_texCoordOffset = floatOffset;
		}
		public void LoadVertexAttribs(float[] data, int components, int floatOffset, uint attributeIndex)
		{
			this.Load(data, floatOffset);
			this.m_attribComponents = components;
			this.m_attribOffset = floatOffset;
			this.m_attribIndex = attributeIndex;
		}
		public void Activate()
		{
			NativeMethods.glBindBuffer(GL_ARRAY_BUFFER, this.m_buffer);
			NativeMethods.glEnableClientState(GL_VERTEX_ARRAY);
			// With the buffer bound, the last argument is a byte offset into it, not a pointer;
			// stride 0 means the values are tightly packed.
			NativeMethods.glVertexPointer(this.m_vertexComponents, GL_FLOAT, 0, (IntPtr)(this.m_vertexOffset * sizeof(float)));
			if (this.m_texCoordOffset >= 0)
			{
				NativeMethods.glEnableClientState(GL_TEXTURE_COORD_ARRAY);
				NativeMethods.glTexCoordPointer(2, GL_FLOAT, 0, (IntPtr)(this.m_texCoordOffset * sizeof(float)));
			}
			if (this.m_attribComponents > 0)
			{
				NativeMethods.glEnableVertexAttribArray(this.m_attribIndex);
				NativeMethods.glVertexAttribPointer(this.m_attribIndex, this.m_attribComponents, GL_FLOAT, 0, 0, (IntPtr)(this.m_attribOffset * sizeof(float)));
			}
		}
		public void Deactivate()
		{
			NativeMethods.glDisableClientState(GL_VERTEX_ARRAY);
			NativeMethods.glDisableClientState(GL_TEXTURE_COORD_ARRAY);
			if (this.m_attribComponents > 0)
			{
				NativeMethods.glDisableVertexAttribArray(this.m_attribIndex);
			}
			NativeMethods.glBindBuffer(GL_ARRAY_BUFFER, 0);
		}
		/// <summary>
		/// Draws every loaded vertex; activates the buffer for the draw itself.
		/// </summary>
		public void Render(GLPrimitiveType type)
		{
			this.Activate();
			// Count is 0 after Reallocate until LoadVertices runs, so nothing is drawn then.
			NativeMethods.glDrawArrays((uint)type, 0, this.m_vertexCount);
			this.Deactivate();
		}
		public void Dispose()
		{
			if (this.m_buffer != 0)
			{
				NativeMethods.glDeleteBuffers(1, ref this.m_buffer);
				this.m_buffer = 0;
			}
		}
		private void Load(float[] data, int floatOffset)
		{
			NativeMethods.glBindBuffer(GL_ARRAY_BUFFER, this.m_buffer);
			// Writes into the storage made by Reallocate; GL rejects a range that reaches past
			// that size.
			NativeMethods.glBufferSubData(GL_ARRAY_BUFFER, (IntPtr)(floatOffset * sizeof(float)), (IntPtr)(data.Length * sizeof(float)), data);
			NativeMethods.glBindBuffer(GL_ARRAY_BUFFER, 0);
		}
	}
}
