/*
 * Base for pixel-space overlays that react to the canvas's mouse events. The constructor creates
 * four private handlers once and keeps them in fields, so the same delegate instances are added in
 * RegisterEventHandlers and removed in UnregisterEventHandlers. A flag stops repeated calls from
 * subscribing twice or removing handlers that were never added. Each handler passes the event to
 * its protected virtual hook only while the overlay is visible.
 */
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
namespace OpenGLCanvas3DLib
{
	public abstract class GLScreenOverlayBase : GLOverlayBase
	{
		private bool m_eventsRegistered;
		private MouseEventHandler m_onMouseDownPrivateHandler;
		private MouseEventHandler m_onMouseUpPrivateHandler;
		private MouseEventHandler m_onMouseMovePrivateHandler;
		private MouseEventHandler m_onMouseClickPrivateHandler;
		protected GLScreenOverlayBase(IUserInteractive userInteraction, bool autoRefresh) : base(userInteraction, autoRefresh)
		{
			// If creating a handler throws, the base disposal runs before the exception leaves the
			// constructor.
			bool constructed = false;
			try
			{
				this.m_onMouseDownPrivateHandler = new MouseEventHandler(this.OnMouseDownPrivate);
				this.m_onMouseUpPrivateHandler = new MouseEventHandler(this.OnMouseUpPrivate);
				this.m_onMouseMovePrivateHandler = new MouseEventHandler(this.OnMouseMovePrivate);
				this.m_onMouseClickPrivateHandler = new MouseEventHandler(this.OnMouseClickPrivate);
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}
		protected Point ClampPointCoordsToWindow(Point pt, int offset)
		{
			Size canvasSize = base.UserInteractive.CanvasSize;
			// Keeps the point at least offset pixels inside each edge: with a 400x300 canvas and
			// offset 5, (-3, 310) becomes (5, 295).
			return new Point(Math.Min(Math.Max(pt.X, offset), canvasSize.Width - offset), Math.Min(Math.Max(pt.Y, offset), canvasSize.Height - offset));
		}
		protected virtual void OnMouseDown(object sender, MouseEventArgs e)
		{
		}
		protected virtual void OnMouseUp(object sender, MouseEventArgs e)
		{
		}
		protected virtual void OnMouseMove(object sender, MouseEventArgs e)
		{
		}
		protected virtual void OnMouseClick(object sender, MouseEventArgs e)
		{
		}
		internal void RegisterEventHandlers()
		{
			// The window's RegisterEvents calls this for every screen overlay, possibly more than
			// once; after the first call the flag makes it do nothing.
			if (!this.m_eventsRegistered)
			{
				base.UserInteractive.CanvasMouseDown += this.m_onMouseDownPrivateHandler;
				base.UserInteractive.CanvasMouseUp += this.m_onMouseUpPrivateHandler;
				base.UserInteractive.CanvasMouseMove += this.m_onMouseMovePrivateHandler;
				base.UserInteractive.CanvasMouseClick += this.m_onMouseClickPrivateHandler;
				this.m_eventsRegistered = true;
			}
		}
		/// <summary>
		/// Clears the flag, so a later RegisterEventHandlers call attaches the handlers again.
		/// </summary>
		internal void UnregisterEventHandlers()
		{
			if (this.m_eventsRegistered)
			{
				base.UserInteractive.CanvasMouseDown -= this.m_onMouseDownPrivateHandler;
				base.UserInteractive.CanvasMouseUp -= this.m_onMouseUpPrivateHandler;
				base.UserInteractive.CanvasMouseMove -= this.m_onMouseMovePrivateHandler;
				base.UserInteractive.CanvasMouseClick -= this.m_onMouseClickPrivateHandler;
				this.m_eventsRegistered = false;
			}
		}
		private void OnMouseDownPrivate(object sender, MouseEventArgs e)
		{
			// Hidden overlays get no mouse input, which matches Render drawing only visible
			// overlays.
			if (base.Visible)
			{
				this.OnMouseDown(sender, e);
			}
		}
		private void OnMouseUpPrivate(object sender, MouseEventArgs e)
		{
			if (base.Visible)
			{
				this.OnMouseUp(sender, e);
			}
		}
		private void OnMouseMovePrivate(object sender, MouseEventArgs e)
		{
			if (base.Visible)
			{
				this.OnMouseMove(sender, e);
			}
		}
		private void OnMouseClickPrivate(object sender, MouseEventArgs e)
		{
			if (base.Visible)
			{
				this.OnMouseClick(sender, e);
			}
		}
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.Destroy();
					// The handlers are detached during disposal so the host stops calling into
					// this overlay.
					this.UnregisterEventHandlers();
				}
				finally
				{
					base.Dispose(true);
				}
				return;
			}
			try
			{
				this.Destroy();
				this.UnregisterEventHandlers();
			}
			finally
			{
				base.Dispose(false);
			}
		}
	}
}
