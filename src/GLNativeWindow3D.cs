/*
 * Draws a 3D scene in a native window: the scene overlays go through a chain of view matrices,
 * then the screen overlays are drawn over them in pixel space. The view state has several parts: a
 * static rotation set by ResetView, a dynamic rotation from RotationX/RotationY that
 * CommitRotation merges and zeroes, a translation holding pan and zoom, and an origin
 * displacement. RenderScene recentres the origin on the bounding box unless it is locked. The box
 * comes from the visible scene overlays and also sets DefaultZoom, so RecomputeBoundingBox must
 * run before the default view can fit the scene; ResetView runs it unless ComputeBBOnDemand is
 * set.
 */
using OpenGLCanvasBase;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
namespace OpenGLCanvas3DLib
{
	internal class GLNativeWindow3D : GLNativeWindowBase
	{
		public static readonly Color DefaultBackgroundColor = Color.White;
		private bool m_centerOrigin;
		private bool m_lockOrigin;
		private bool m_ortho;
		private bool m_expandBB;
		private bool m_computeBBOnDemand;
		private float m_rotationX;
		private float m_rotationY;
		private float m_translationX;
		private float m_translationY;
		private float m_zoom;
		private float m_defaultZoom;
		private PointF3D m_origin;
		private RectangleF3D m_bb;
		private List<GLSceneOverlayBase> m_sceneOverlays;
		private List<GLScreenOverlayBase> m_screenOverlays;
		private ManagedMatrix m_originDisplacementMatrix;
		private ManagedMatrix m_staticRotationMatrix;
		private ManagedMatrix m_dynamicRotationMatrix;
		private ManagedMatrix m_translationMatrix;
		private ManagedMatrix m_sceneProjectionMatrix;
		private ManagedMatrix m_screenProjectionMatrix;
		public GLRenderingService3D RenderingService
		{
			get
			{
				return (GLRenderingService3D)this.m_renderingService;
			}
		}
		public override Color BackgroundColor
		{
			get
			{
				Color backgroundColor = base.BackgroundColor;
				// With InvertColors, every channel is mirrored, alpha included: the default white
				// (255,255,255,255) reads as (0,0,0,0).
				if (this.RenderingService != null && this.RenderingService.InvertColors)
				{
					return Color.FromArgb(255 - backgroundColor.A, 255 - backgroundColor.R, 255 - backgroundColor.G, 255 - backgroundColor.B);
				}
				return backgroundColor;
			}
		}
		public RectangleF3D BoundingBox
		{
			get
			{
				return this.m_bb;
			}
			set
			{
				this.m_bb = value;
			}
		}
		public float RotationX
		{
			get
			{
				return this.m_rotationX;
			}
			set
			{
				// An equal value skips the matrix reload; a new value reloads the dynamic rotation
				// from both angles.
				if (value != this.m_rotationX)
				{
					this.SetRotationParams(value, this.m_rotationY);
				}
			}
		}
		public float RotationY
		{
			get
			{
				return this.m_rotationY;
			}
			set
			{
				if (value != this.m_rotationY)
				{
					this.SetRotationParams(this.m_rotationX, value);
				}
			}
		}
		public float TranslationX
		{
			get
			{
				return this.m_translationX;
			}
			set
			{
				if (value != this.m_translationX)
				{
					this.SetTranslationParams(value, this.m_translationY, this.m_zoom);
				}
			}
		}
		public float TranslationY
		{
			get
			{
				return this.m_translationY;
			}
			set
			{
				if (value != this.m_translationY)
				{
					this.SetTranslationParams(this.m_translationX, value, this.m_zoom);
				}
			}
		}
		public float Zoom
		{
			get
			{
				return this.m_zoom;
			}
			set
			{
				if (value != this.m_zoom)
				{
					this.SetTranslationParams(this.m_translationX, this.m_translationY, value);
				}
			}
		}
		public float DefaultZoom
		{
			get
			{
				return this.m_defaultZoom;
			}
		}
		public PointF3D Origin
		{
			get
			{
				return this.m_origin;
			}
			set
			{
				// The origin is compared field by field, so the displacement matrix is reloaded
				// only on a real change. That matrix translates by the negated origin, so origin
				// (2, 0, 1) gives a shift of (-2, 0, -1).
				if (value.X != this.m_origin.X || value.Y != this.m_origin.Y || value.Z != this.m_origin.Z)
				{
					this.m_origin = value;
					this.m_originDisplacementMatrix.LoadTranslation(-value.X, -value.Y, -value.Z);
				}
			}
		}
		public bool CenterOrigin
		{
			set
			{
				this.m_centerOrigin = value;
			}
			get
			{
				return this.m_centerOrigin;
			}
		}
		public bool LockOrigin
		{
			set
			{
				this.m_lockOrigin = value;
			}
			get
			{
				return this.m_lockOrigin;
			}
		}
		public bool Ortho
		{
			set
			{
				this.m_ortho = value;
			}
			get
			{
				return this.m_ortho;
			}
		}
		public bool ExpandBoundingBox
		{
			set
			{
				this.m_expandBB = value;
			}
			get
			{
				return this.m_expandBB;
			}
		}
		public bool ComputeBBOnDemand
		{
			set
			{
				this.m_computeBBOnDemand = value;
			}
			get
			{
				return this.m_computeBBOnDemand;
			}
		}
		public GLNativeWindow3D(Control parent) : base(parent)
		{
			// If any allocation below throws, the finally block disposes the base before the
			// exception leaves the constructor.
			bool constructed = false;
			try
			{
				base.BackgroundColor = GLNativeWindow3D.DefaultBackgroundColor;
				this.m_centerOrigin = true;
				this.m_sceneOverlays = new List<GLSceneOverlayBase>();
				this.m_screenOverlays = new List<GLScreenOverlayBase>();
				this.m_originDisplacementMatrix = new ManagedMatrix(4);
				// Each matrix after the first is built with the previous one as its second
				// argument, in the order origin displacement, static rotation, dynamic rotation,
				// translation, scene projection; the screen projection stands alone.
				this.m_staticRotationMatrix = new ManagedMatrix(4, this.m_originDisplacementMatrix);
				this.m_dynamicRotationMatrix = new ManagedMatrix(4, this.m_staticRotationMatrix);
				this.m_translationMatrix = new ManagedMatrix(4, this.m_dynamicRotationMatrix);
				this.m_sceneProjectionMatrix = new ManagedMatrix(4, this.m_translationMatrix);
				this.m_screenProjectionMatrix = new ManagedMatrix(4);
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
		public void RegisterOverlay(GLOverlayBase overlay)
		{
			// Overlays are sorted by runtime type into the scene or screen list. One already in
			// its list returns early without changing OverlayRegistered.
			GLSceneOverlayBase sceneOverlay = overlay as GLSceneOverlayBase;
			if (sceneOverlay != null)
			{
				if (this.m_sceneOverlays.Contains(sceneOverlay))
				{
					return;
				}
				this.m_sceneOverlays.Add(sceneOverlay);
			}
			GLScreenOverlayBase screenOverlay = overlay as GLScreenOverlayBase;
			if (screenOverlay != null)
			{
				if (this.m_screenOverlays.Contains(screenOverlay))
				{
					return;
				}
				this.m_screenOverlays.Add(screenOverlay);
			}
			overlay.OverlayRegistered = true;
		}
		public void RegisterEvents()
		{
			// Walks the screen overlays from the last registered to the first. Each overlay's own
			// flag means repeated calls subscribe nothing twice.
			for (int i = this.m_screenOverlays.Count - 1; i >= 0; i--)
			{
				this.m_screenOverlays[i].RegisterEventHandlers();
			}
		}
		public void ResetView(float xAngle, float yAngle)
		{
			// With ComputeBBOnDemand set, the box and DefaultZoom stay as last computed, and the
			// caller has to run RecomputeBoundingBox itself.
			if (!this.m_computeBBOnDemand)
			{
				this.RecomputeBoundingBox();
			}
			// The given angles go into the static rotation, while the dynamic rotation, pan and
			// zoom are reset, so the view starts at DefaultZoom.
			this.m_staticRotationMatrix.LoadRotation(xAngle, yAngle, 0f);
			this.SetRotationParams(0f, 0f);
			this.SetTranslationParams(0f, 0f, this.m_defaultZoom);
		}
		public void CommitRotation()
		{
			// Both angles read zero after the commit, so later RotationX/RotationY changes start
			// from zero.
			this.m_rotationY = 0f;
			this.m_rotationX = 0f;
			this.m_dynamicRotationMatrix.Merge();
		}
		public void RecomputeBoundingBox()
		{
			this.m_bb = this.CalculateBoundingBox();
			PointF3D size = new PointF3D(this.m_bb.SizeX, this.m_bb.SizeY, this.m_bb.SizeZ);
			// DefaultZoom is 1.5 times the box diagonal, with a minimum of 1: sizes 2, 3 and 6
			// give a diagonal of 7 and a zoom of 10.5, while an all-zero size gives 1.
			this.m_defaultZoom = Math.Max(size.Length * 1.5f, 1f);
		}
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// Overlays are disposed in list order and null entries are skipped; if one
					// throws, the finally block still disposes the base.
					foreach (GLSceneOverlayBase overlay in this.m_sceneOverlays)
					{
						if (overlay != null)
						{
							overlay.Dispose();
						}
					}
					foreach (GLScreenOverlayBase overlay in this.m_screenOverlays)
					{
						if (overlay != null)
						{
							overlay.Dispose();
						}
					}
				}
				finally
				{
					base.Dispose(true);
				}
				return;
			}
			base.Dispose(false);
		}
		protected override GLRenderingServiceBase CreateRenderingService()
		{
			return new GLRenderingService3D(base.HDeviceContext, this.m_glrc);
		}
		protected RectangleF3D CalculateBoundingBox()
		{
			List<RectangleF3D> list = new List<RectangleF3D>();
			foreach (GLSceneOverlayBase overlay in this.m_sceneOverlays)
			{
				if (overlay.Visible)
				{
					RectangleF3D? box = overlay.CalculateBoundingBox();
					if (box.HasValue)
					{
						list.Add(box.Value);
					}
				}
			}
			// When there is nothing to measure, ExpandBoundingBox keeps the previous box; without
			// it, the box becomes the default value.
			if (list.Count == 0)
			{
				if (this.m_expandBB)
				{
					return this.m_bb;
				}
				return default(RectangleF3D);
			}
			RectangleF3D combined = list[0];
			for (int i = 1; i < list.Count; i++)
			{
				combined = combined.Combine(list[i]);
			}
			// With ExpandBoundingBox the box only grows: the new union is joined with the previous
			// box unless that is still the default value.
			if (this.m_expandBB && this.m_bb != default(RectangleF3D))
			{
				return this.m_bb.Combine(combined);
			}
			return combined;
		}
		/// <summary>
		/// The frame: the scene overlays under the scene projection with the depth test on, then the
		/// screen overlays on top under the screen projection, in pixels with Y down as the mouse
		/// events give them.
		/// </summary>
		protected override void RenderScene(Size canvasSize)
		{
			// The origin follows the box centre, so X 0 with SizeX 4 gives origin X 2. LockOrigin
			// holds the origin at its last value.
			if (this.m_centerOrigin && !this.m_lockOrigin)
			{
				this.Origin = new PointF3D(this.m_bb.X + this.m_bb.SizeX * 0.5f, this.m_bb.Y + this.m_bb.SizeY * 0.5f, this.m_bb.Z + this.m_bb.SizeZ * 0.5f);
			}
			// A 45 degree view across the narrower side; at DefaultZoom (1.5 diagonals away) the
			// box's bounding sphere is inside it. The orthographic view shows the same extent at
			// the origin's depth.
			float aspect = (float)canvasSize.Width / Math.Max(canvasSize.Height, 1);
			// At 800x600 the aspect is 1.33 and halfHeight is tan 22.5° = 0.414, which gives a 45
			// degree vertical angle. At 600x800 halfHeight is 0.552, about 58 degrees vertically
			// and 45 horizontally. With zoom and DefaultZoom both 10.5, far is 210 and the near
			// plane is 0.021.
			double halfHeight = Math.Tan(Math.PI / 8.0) / Math.Min(aspect, 1f);
			float far = Math.Max(Math.Abs(this.m_zoom) + this.m_defaultZoom, 1f) * 10f;
			if (this.m_ortho)
			{
				// The orthographic half-height scales with zoom, e.g. 0.414 × 10.5 ≈ 4.35, and
				// depth spans -far to far.
				float top = (float)(halfHeight * this.m_zoom);
				this.m_sceneProjectionMatrix.LoadOrthographic(-top * aspect, top * aspect, -top, top, -far, far);
			}
			else
			{
				// Atan(halfHeight) * 360 / PI is twice the half-angle, expressed in degrees; the
				// near plane is far / 10000.
				this.m_sceneProjectionMatrix.LoadPerspective((float)(Math.Atan(halfHeight) * 360.0 / Math.PI), aspect, far / 10000f, far);
			}
			GLRenderingService3D renderingService = this.RenderingService;
			renderingService.SetViewMatrices(this.m_sceneProjectionMatrix, this.m_translationMatrix);
			this.m_sceneProjectionMatrix.ApplyToGL();
			renderingService.SetInvariantRenderingParams(this.m_ortho, this.m_origin, canvasSize.Height);
			// Depth testing covers only the scene overlays. Screen overlays are drawn after it is
			// turned off, in registration order, so later ones draw over earlier ones.
			renderingService.EnableDepthTest();
			foreach (GLSceneOverlayBase overlay in this.m_sceneOverlays)
			{
				overlay.Render();
			}
			renderingService.DisableDepthTest();
			this.m_screenProjectionMatrix.LoadOrthographic(0f, canvasSize.Width, canvasSize.Height, 0f, -1f, 1f);
			this.m_screenProjectionMatrix.ApplyToGL();
			foreach (GLScreenOverlayBase overlay in this.m_screenOverlays)
			{
				overlay.Render();
			}
		}
		private void SetRotationParams(float rotationX, float rotationY)
		{
			this.m_rotationX = rotationX;
			this.m_rotationY = rotationY;
			// Stores the angles and rebuilds the dynamic rotation from them, with the third angle
			// fixed at zero.
			this.m_dynamicRotationMatrix.LoadRotation(rotationX, rotationY, 0f);
		}
		private void SetTranslationParams(float translationX, float translationY, float zoom)
		{
			this.m_translationX = translationX;
			this.m_translationY = translationY;
			this.m_zoom = zoom;
			// Zoom moves the scene along negative Z: zoom 10.5 translates by (x, y, -10.5).
			this.m_translationMatrix.LoadTranslation(translationX, translationY, -zoom);
		}
	}
}
