using System;
using System.Drawing;
using System.Windows.Forms;
namespace OpenGLCanvasBase
{
	/// <summary>
	/// Base of the native windows: the rendering context on a control's window, the rendering
	/// service and the frame drawn into it.
	/// </summary>
	public abstract class GLNativeWindowBase : IDisposable
	{
		private const uint GL_COLOR_BUFFER_BIT = 0x4000;
		private const uint GL_DEPTH_BUFFER_BIT = 0x0100;
		protected GLRenderingServiceBase m_renderingService;
		protected ManagedRenderingContext m_glrc;
		private Control m_parent;
		private Color m_backgroundColor;
		/// <summary>
		/// The X window that the context draws to.
		/// </summary>
		public IntPtr HDeviceContext
		{
			get
			{
				return this.m_parent.Handle;
			}
		}
		public virtual Color BackgroundColor
		{
			get
			{
				return this.m_backgroundColor;
			}
			set
			{
				this.m_backgroundColor = value;
			}
		}
		protected GLNativeWindowBase(Control parent)
		{
			this.m_parent = parent;
		}
		~GLNativeWindowBase()
		{
			this.Dispose(false);
		}
		protected abstract GLRenderingServiceBase CreateRenderingService();
		/// <summary>
		/// Draws the window's content; runs with the context current, the viewport set and the
		/// buffers cleared.
		/// </summary>
		protected abstract void RenderScene(Size canvasSize);
		/// <summary>
		/// Creates the context and the rendering service, and runs the service's Init.
		/// </summary>
		public void InitGL()
		{
			this.m_glrc = new ManagedRenderingContext(this.m_parent);
			this.m_renderingService = this.CreateRenderingService();
			this.m_renderingService.Initialize();
		}
		/// <summary>
		/// Draws one frame and shows it.
		/// </summary>
		public void RenderFrame()
		{
			this.m_glrc.RunBlocking(delegate
			{
				Size size = this.m_parent.ClientSize;
				NativeMethods.glViewport(0, 0, size.Width, size.Height);
				Color color = this.BackgroundColor;
				NativeMethods.glClearColor(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
				NativeMethods.glClear(GL_COLOR_BUFFER_BIT | GL_DEPTH_BUFFER_BIT);
				this.RenderScene(size);
				this.m_glrc.SwapBuffers();
			});
		}
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.m_renderingService?.Dispose();
				this.m_glrc?.Dispose();
			}
		}
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
