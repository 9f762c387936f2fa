using OpenGLCanvasBase;
using System;
using System.Drawing;
using System.Windows.Forms;
namespace OpenGLCanvas3DLib
{
	/// <summary>
	/// The control that callers place on a form: it draws the 3D scene with OpenGL once InitGL has
	/// been called, and hands its view state and overlays on to its native window, which it holds
	/// from its creation so that it can be set up before InitGL.
	/// </summary>
	public class OpenGLCanvas3D : UserControl, IUserInteractive
	{
		private GLNativeWindow3D m_nativeWindow;
		public event MouseEventHandler CanvasMouseDown;
		public event MouseEventHandler CanvasMouseUp;
		public event MouseEventHandler CanvasMouseMove;
		public event MouseEventHandler CanvasMouseClick;
		/// <summary>
		/// Null until InitGL has run.
		/// </summary>
		public GLRenderingService3D RenderingService
		{
			get
			{
				return this.m_nativeWindow?.RenderingService;
			}
		}
		public Size CanvasSize
		{
			get
			{
				return base.ClientSize;
			}
		}
		public Color BackgroundColor
		{
			get
			{
				return this.m_nativeWindow.BackgroundColor;
			}
			set
			{
				this.m_nativeWindow.BackgroundColor = value;
			}
		}
		public RectangleF3D BoundingBox
		{
			get
			{
				return this.m_nativeWindow.BoundingBox;
			}
			set
			{
				this.m_nativeWindow.BoundingBox = value;
			}
		}
		public float RotationX
		{
			get
			{
				return this.m_nativeWindow.RotationX;
			}
			set
			{
				this.m_nativeWindow.RotationX = value;
			}
		}
		public float RotationY
		{
			get
			{
				return this.m_nativeWindow.RotationY;
			}
			set
			{
				this.m_nativeWindow.RotationY = value;
			}
		}
		public float TranslationX
		{
			get
			{
				return this.m_nativeWindow.TranslationX;
			}
			set
			{
				this.m_nativeWindow.TranslationX = value;
			}
		}
		public float TranslationY
		{
			get
			{
				return this.m_nativeWindow.TranslationY;
			}
			set
			{
				this.m_nativeWindow.TranslationY = value;
			}
		}
		public float Zoom
		{
			get
			{
				return this.m_nativeWindow.Zoom;
			}
			set
			{
				this.m_nativeWindow.Zoom = value;
			}
		}
		public float DefaultZoom
		{
			get
			{
				return this.m_nativeWindow.DefaultZoom;
			}
		}
		public PointF3D Origin
		{
			get
			{
				return this.m_nativeWindow.Origin;
			}
			set
			{
				this.m_nativeWindow.Origin = value;
			}
		}
		public bool CenterOrigin
		{
			get
			{
				return this.m_nativeWindow.CenterOrigin;
			}
			set
			{
				this.m_nativeWindow.CenterOrigin = value;
			}
		}
		public bool LockOrigin
		{
			get
			{
				return this.m_nativeWindow.LockOrigin;
			}
			set
			{
				this.m_nativeWindow.LockOrigin = value;
			}
		}
		public bool Ortho
		{
			get
			{
				return this.m_nativeWindow.Ortho;
			}
			set
			{
				this.m_nativeWindow.Ortho = value;
			}
		}
		public bool ExpandBoundingBox
		{
			get
			{
				return this.m_nativeWindow.ExpandBoundingBox;
			}
			set
			{
				this.m_nativeWindow.ExpandBoundingBox = value;
			}
		}
		public bool ComputeBBOnDemand
		{
			get
			{
				return this.m_nativeWindow.ComputeBBOnDemand;
			}
			set
			{
				this.m_nativeWindow.ComputeBBOnDemand = value;
			}
		}
		public OpenGLCanvas3D()
		{
			// Opaque, so that WinForms paints no background over the OpenGL picture.
			base.SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			this.m_nativeWindow = new GLNativeWindow3D(this);
		}
		/// <summary>
		/// Creates the OpenGL context and the rendering service of the native window; call it before
		/// creating overlays.
		/// </summary>
		public void InitGL()
		{
			this.m_nativeWindow.InitGL();
		}
		public void RegisterOverlay(GLOverlayBase overlay)
		{
			this.m_nativeWindow.RegisterOverlay(overlay);
		}
		public void RegisterEvents()
		{
			this.m_nativeWindow.RegisterEvents();
		}
		public void ResetView(float xAngle, float yAngle)
		{
			this.m_nativeWindow.ResetView(xAngle, yAngle);
		}
		public void CommitRotation()
		{
			this.m_nativeWindow.CommitRotation();
		}
		public void RecomputeBoundingBox()
		{
			this.m_nativeWindow.RecomputeBoundingBox();
		}
		/// <summary>
		/// Draws a frame now; draws nothing before InitGL.
		/// </summary>
		public void RefreshWindow()
		{
			if (this.RenderingService != null)
			{
				this.m_nativeWindow.RenderFrame();
			}
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			this.RefreshWindow();
		}
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			this.RefreshWindow();
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			this.CanvasMouseDown?.Invoke(this, e);
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			this.CanvasMouseUp?.Invoke(this, e);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			this.CanvasMouseMove?.Invoke(this, e);
		}
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			this.CanvasMouseClick?.Invoke(this, e);
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.m_nativeWindow != null)
			{
				this.m_nativeWindow.Dispose();
				this.m_nativeWindow = null;
			}
			base.Dispose(disposing);
		}
	}
}
