/*
 * Base for renderable 3D components. Render skips DoRender while Visible is false. Destroy runs
 * only on an explicit Dispose; the finalizer passes false, which destroys nothing here.
 */
using OpenGLCanvasBase;
using System;
using System.Runtime.ExceptionServices;
namespace OpenGLCanvas3DLib
{
	public abstract class GLComponentBase : IDisposable
	{
		public abstract PointF3D Center
		{
			get;
		}
		protected abstract void DoRender(GLRenderingService3D renderService);
		protected abstract void Destroy();
		private bool m_visible = true;
		private string m_name;
		public string Name
		{
			get
			{
				return this.m_name;
			}
			set
			{
				this.m_name = value;
			}
		}
		public bool Visible
		{
			set
			{
				this.m_visible = value;
			}
			get
			{
				return this.m_visible;
			}
		}
		protected GLComponentBase()
		{
		}
		~GLComponentBase()
		{
			this.Dispose(false);
		}
		public void Render(GLRenderingService3D renderService)
		{
			if (this.m_visible)
			{
				this.DoRender(renderService);
			}
		}
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.Destroy();
			}
		}
		public void Dispose()
		{
			this.Dispose(true);
			// Suppressing finalization keeps the finalizer from calling Dispose(false) later on an
			// object already destroyed.
			GC.SuppressFinalize(this);
		}
	}
}
