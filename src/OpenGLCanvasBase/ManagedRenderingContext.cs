using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
namespace OpenGLCanvasBase
{
	/// <summary>
	/// The GLX context of one control's X window, on a connection of its own. The thread that
	/// creates it owns it; calls from other threads are handed to that thread through the control.
	/// </summary>
	public class ManagedRenderingContext : IDisposable
	{
		private const int VisualIDMask = 0x1;
		private Control m_control;
		private IntPtr m_display;
		private IntPtr m_window;
		private IntPtr m_context;
		private Thread m_thread;
		public ManagedRenderingContext(Control control)
		{
			this.m_control = control;
			this.m_window = control.Handle;
			this.m_thread = Thread.CurrentThread;
			this.m_display = NativeMethods.XOpenDisplay(IntPtr.Zero);
			if (this.m_display == IntPtr.Zero)
			{
				OpenGLCanvasException.Throw("Cannot open the X display.");
			}
			// The context is made for the visual the window already has.
			NativeMethods.XWindowAttributes attributes;
			NativeMethods.XGetWindowAttributes(this.m_display, this.m_window, out attributes);
			NativeMethods.XVisualInfo template = default(NativeMethods.XVisualInfo);
			template.visualid = NativeMethods.XVisualIDFromVisual(attributes.visual);
			int count;
			IntPtr visualInfo = NativeMethods.XGetVisualInfo(this.m_display, (IntPtr)VisualIDMask, ref template, out count);
			this.m_context = NativeMethods.glXCreateContext(this.m_display, visualInfo, IntPtr.Zero, true);
			NativeMethods.XFree(visualInfo);
			if (this.m_context == IntPtr.Zero)
			{
				NativeMethods.XCloseDisplay(this.m_display);
				OpenGLCanvasException.Throw("Cannot create an OpenGL context for the window.");
			}
		}
		/// <summary>
		/// Runs the action on the owning thread with the context current, and returns once it has
		/// run; an exception thrown there is rethrown to the caller.
		/// </summary>
		public void RunBlocking(Action action)
		{
			if (Thread.CurrentThread != this.m_thread)
			{
				ExceptionDispatchInfo error = null;
				this.m_control.Invoke(new Action(delegate
				{
					try
					{
						this.RunBlocking(action);
					}
					catch (Exception e)
					{
						error = ExceptionDispatchInfo.Capture(e);
					}
				}));
				if (error != null)
				{
					error.Throw();
				}
				return;
			}
			NativeMethods.glXMakeCurrent(this.m_display, this.m_window, this.m_context);
			action();
		}
		/// <summary>
		/// Shows what was drawn; call it with the context current.
		/// </summary>
		public void SwapBuffers()
		{
			NativeMethods.glXSwapBuffers(this.m_display, this.m_window);
			NativeMethods.XSync(this.m_display, false);
		}
		/// <summary>
		/// Releases the context and closes the connection.
		/// </summary>
		public void Dispose()
		{
			if (this.m_context != IntPtr.Zero)
			{
				NativeMethods.glXMakeCurrent(this.m_display, IntPtr.Zero, IntPtr.Zero);
				NativeMethods.glXDestroyContext(this.m_display, this.m_context);
				NativeMethods.XCloseDisplay(this.m_display);
				this.m_context = IntPtr.Zero;
			}
		}
	}
}
