/*
 * Base for overlays drawn by the canvas window. It keeps the IUserInteractive host, a visibility
 * flag and the registered and auto-refresh flags, and it asks the host to redraw when visibility
 * changes on a registered auto-refresh overlay. The window calls Render each frame, and Render
 * hands off to DoRender only while the overlay is visible. Dispose runs Destroy whether it is
 * called explicitly or from the finalizer.
 */
using System;
using System.Runtime.ExceptionServices;
namespace OpenGLCanvas3DLib
{
	public abstract class GLOverlayBase : IDisposable
	{
		protected abstract void DoRender();
		protected abstract void Destroy();
		private IUserInteractive m_userInteraction;
		private bool m_visible;
		private bool m_overlayRegistered;
		private bool m_autoRefresh;
		public bool Visible
		{
			set
			{
				if (this.m_visible != value)
				{
					this.m_visible = value;
					if (this.m_overlayRegistered && this.m_autoRefresh)
					{
						this.m_userInteraction.RefreshWindow();
					}
				}
			}
			get
			{
				return this.m_visible;
			}
		}
		public bool OverlayRegistered
		{
			internal set
			{
				this.m_overlayRegistered = value;
			}
			get
			{
				return this.m_overlayRegistered;
			}
		}
		public bool AutoRefresh
		{
			internal set
			{
				this.m_autoRefresh = value;
			}
			get
			{
				return this.m_autoRefresh;
			}
		}
		public IUserInteractive UserInteractive
		{
			get
			{
				return this.m_userInteraction;
			}
		}
		public GLRenderingService3D RenderService
		{
			get
			{
				return this.m_userInteraction.RenderingService;
			}
		}
		protected GLOverlayBase(IUserInteractive userInteraction, bool autoRefresh)
		{
			// Construction fails unless the host exists and already has a rendering service, so
			// UserInteractive and RenderService have something to read. The overlay starts
			// visible.
			if (userInteraction != null && userInteraction.RenderingService != null)
			{
				this.m_userInteraction = userInteraction;
				this.m_visible = true;
				this.m_autoRefresh = autoRefresh;
				return;
			}
			throw new InvalidOperationException("OpenGL canvas is not properly initialized!Please make sure that the InitGL() method of the control is called before creating overlays.");
		}
		~GLOverlayBase()
		{
			this.Dispose(false);
		}
		protected void AutoRefreshWindow()
		{
			// Unlike the Visible setter, this also requires the overlay to be visible, so a hidden
			// overlay changing state causes no redraw.
			if (this.m_visible && this.m_overlayRegistered && this.m_autoRefresh)
			{
				this.m_userInteraction.RefreshWindow();
			}
		}
		internal void Render()
		{
			if (this.m_visible)
			{
				this.DoRender();
			}
		}
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.Destroy();
				return;
			}
			this.Destroy();
		}
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
