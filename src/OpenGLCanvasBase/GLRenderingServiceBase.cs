using System;
namespace OpenGLCanvasBase
{
	/// <summary>
	/// Base of the rendering services: holds the context and the shared vertex and index buffers,
	/// and sets the GL state every draw relies on.
	/// </summary>
	public abstract class GLRenderingServiceBase : IDisposable
	{
		private const uint GL_DEPTH_TEST = 0x0B71;
		private const uint GL_BLEND = 0x0BE2;
		private const uint GL_SRC_ALPHA = 0x0302;
		private const uint GL_ONE_MINUS_SRC_ALPHA = 0x0303;
		private IntPtr m_hdc;
		private ManagedRenderingContext m_glrc;
		private ManagedVertexBuffer m_vbo;
		private ManagedIndexBuffer m_ebo;
		public ManagedRenderingContext GLRC
		{
			get
			{
				return this.m_glrc;
			}
		}
		public ManagedVertexBuffer VBO
		{
			get
			{
				return this.m_vbo;
			}
		}
		public ManagedIndexBuffer EBO
		{
			get
			{
				return this.m_ebo;
			}
		}
		protected GLRenderingServiceBase(IntPtr hdc, ManagedRenderingContext glrc)
		{
			this.m_hdc = hdc;
			this.m_glrc = glrc;
		}
		~GLRenderingServiceBase()
		{
			this.Dispose(false);
		}
		/// <summary>
		/// Runs Init once on the context's thread.
		/// </summary>
		internal void Initialize()
		{
			this.m_glrc.RunBlocking(this.Init);
		}
		/// <summary>
		/// Creates the buffers and sets the depth test, alpha blending and the dash pattern of
		/// stippled lines (16 pixels on, 16 off).
		/// </summary>
		protected virtual void Init()
		{
			NativeMethods.glEnable(GL_DEPTH_TEST);
			NativeMethods.glEnable(GL_BLEND);
			NativeMethods.glBlendFunc(GL_SRC_ALPHA, GL_ONE_MINUS_SRC_ALPHA);
			NativeMethods.glLineStipple(2, 0x00FF);
			this.m_vbo = new ManagedVertexBuffer();
			this.m_ebo = new ManagedIndexBuffer();
		}
		protected virtual void Destroy()
		{
			this.m_vbo?.Dispose();
			this.m_ebo?.Dispose();
		}
		/// <summary>
		/// Destroy runs through the context only when disposing; the finalizer path touches no GL.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.m_glrc.RunBlocking(this.Destroy);
			}
		}
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
