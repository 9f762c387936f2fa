/*
 * xUnit tests that drive a real, shown canvas through CanvasHost and check results by reading
 * pixels back or by projecting points through the rendering service. They cover clearing and
 * drawing, bounding-box building, the origin, mouse routing to screen overlays, and how rotation,
 * translation, zoom and projection mode move points. They also cover work on the context's thread,
 * shader errors, and repaint and disposal. The client area is 200 by 200 with Y down, so (100,
 * 100) is the centre.
 */
using OpenGLCanvas3DLib;
using OpenGLCanvasBase;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace OpenGLCanvas3DLib.Tests
{
	public class CanvasTests
	{

		[Fact]
		public void ShownCanvasClearsToBackgroundAndDrawsSceneOverlayWhereItProjects()
		{
			using (var early = new Canvas())
			{
				// Creating an overlay on a canvas whose GL was never set up throws, while
				// RefreshWindow on it returns without error.
				Assert.Throws<InvalidOperationException>(() => new SceneOverlay(early, null, null));
				early.RefreshWindow();
			}
			// Set before InitGL, and seen in the first frame.
			using (var host = new CanvasHost(c => c.BackgroundColor = Color.Blue))
			{
				// A quad in the upper right quarter of the box, seen straight on.
				host.Add(s => s.RenderZAlignedOrthoQuad(new PointF3D(0.5f, 0.5f, 0f), 0.5f, 0.5f, Color.Red, false), CanvasHost.Cube);
				host.Canvas.ResetView(0f, 0f);
				Frame frame = host.Render();
				Assert.Equal(Color.Blue.ToArgb(), frame[5, 5].ToArgb());
				// (135, 65) lies right of centre and, with Y down, above it, inside the quad; (65,
				// 135) is in the opposite quarter and shows the background.
				Assert.Equal(Color.Red.ToArgb(), frame[135, 65].ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), frame[65, 135].ToArgb());
			}
		}

		[Fact]
		public void RecomputeBoundingBoxCombinesVisibleOverlaysAndExpandKeepsTheOldBox()
		{
			using (var host = new CanvasHost())
			{
				host.Add(null, new RectangleF3D(0f, 0f, 0f, 1f, 2f, 1f));
				SceneOverlay second = host.Add(null, new RectangleF3D(1f, 0f, 0f, 1f, 1f, 1f));
				host.Add(null, new RectangleF3D(-10f, -10f, -10f, 1f, 1f, 1f)).Visible = false;
				host.Add(null, null);
				// The hidden overlay and the one with no box are left out, so (0,0,0,1,2,1)
				// combined with (1,0,0,1,1,1) gives (0,0,0,2,2,1).
				host.Canvas.RecomputeBoundingBox();
				Assert.True(new RectangleF3D(0f, 0f, 0f, 2f, 2f, 1f) == host.Canvas.BoundingBox);
				Assert.Equal(4.5f, host.Canvas.DefaultZoom, 4);

				second.Box = new RectangleF3D(0f, 0f, -1f, 1f, 1f, 1f);
				host.Canvas.ExpandBoundingBox = true;
				host.Canvas.RecomputeBoundingBox();
				// Expanding combines the new result with the previous box, so z reaches -1 while x
				// keeps its size of 2.
				Assert.True(new RectangleF3D(0f, 0f, -1f, 2f, 2f, 2f) == host.Canvas.BoundingBox);
				host.Canvas.ExpandBoundingBox = false;
				host.Canvas.RecomputeBoundingBox();
				// Without expansion the box is rebuilt from the overlays alone: x shrinks back to
				// 0..1 while z stays -1..1.
				Assert.True(new RectangleF3D(0f, 0f, -1f, 1f, 2f, 2f) == host.Canvas.BoundingBox);

				// ResetView recomputes the box unless that is left to the caller.
				second.Box = new RectangleF3D(0f, 0f, 0f, 3f, 1f, 1f);
				host.Canvas.ComputeBBOnDemand = true;
				host.Canvas.ResetView(0f, 0f);
				// The box stays stale even though the second overlay now reaches x = 3.
				Assert.True(new RectangleF3D(0f, 0f, -1f, 1f, 2f, 2f) == host.Canvas.BoundingBox);
				host.Canvas.ComputeBBOnDemand = false;
				host.Canvas.ResetView(0f, 0f);
				Assert.True(new RectangleF3D(0f, 0f, 0f, 3f, 2f, 1f) == host.Canvas.BoundingBox);
			}
		}

		[Fact]
		public void CenterOriginFollowsTheBoxUnlessLocked()
		{
			using (var host = new CanvasHost())
			{
				host.Canvas.BoundingBox = new RectangleF3D(0f, 0f, 0f, 2f, 4f, 6f);
				host.Render();
				// The origin is the box centre: corner (0,0,0) plus half of (2,4,6).
				Assert.Equal(new PointF3D(1f, 2f, 3f), host.Canvas.Origin);
				host.Canvas.LockOrigin = true;
				host.Canvas.BoundingBox = CanvasHost.Cube;
				host.Render();
				Assert.Equal(new PointF3D(1f, 2f, 3f), host.Canvas.Origin);
			}
		}

		private sealed class MouseOverlay : GLScreenOverlayBase
		{
			private readonly List<string> m_log;
			private readonly string m_name;
			private Point m_mouse = new Point(-10, -10);

			public MouseOverlay(IUserInteractive canvas, List<string> log, string name) : base(canvas, false)
			{
				this.m_log = log;
				this.m_name = name;
			}

			public Point Clamp(Point pt, int offset)
			{
				return this.ClampPointCoordsToWindow(pt, offset);
			}

			protected override void OnMouseDown(object sender, MouseEventArgs e) { this.m_log.Add(this.m_name + " down " + e.X); }
			protected override void OnMouseUp(object sender, MouseEventArgs e) { this.m_log.Add(this.m_name + " up " + e.X); }
			protected override void OnMouseMove(object sender, MouseEventArgs e)
			{
				this.m_log.Add(this.m_name + " move " + e.X);
				this.m_mouse = e.Location;
			}
			protected override void OnMouseClick(object sender, MouseEventArgs e) { this.m_log.Add(this.m_name + " click " + e.X); }
			// A dot where the mouse last moved, in the screen overlays' pixel coordinates.
			protected override void DoRender()
			{
				this.RenderService.RenderPointCloud(new float[] { this.m_mouse.X, this.m_mouse.Y, 0f }, Color.Red, 5f);
			}
			protected override void Destroy() { }
		}

		[Fact]
		public void MouseEventsReachVisibleScreenOverlaysLastRegisteredFirst()
		{
			using (var host = new CanvasHost())
			{
				var log = new List<string>();
				var first = new MouseOverlay(host.Canvas, log, "first");
				host.Canvas.RegisterOverlay(first);
				host.Canvas.RegisterOverlay(new MouseOverlay(host.Canvas, log, "second"));
				var hidden = new MouseOverlay(host.Canvas, log, "hidden");
				hidden.Visible = false;
				host.Canvas.RegisterOverlay(hidden);
				// Before RegisterEvents no event reaches the overlays.
				host.Canvas.Mouse("down", 1, 0);
				Assert.Empty(log);

				host.Canvas.RegisterEvents();
				host.Canvas.Mouse("down", 1, 0);
				host.Canvas.Mouse("move", 2, 0);
				host.Canvas.Mouse("up", 3, 0);
				host.Canvas.Mouse("click", 4, 0);
				// Each event reaches the visible overlays in reverse registration order, and never
				// reaches the hidden one.
				Assert.Equal(new[] { "second down 1", "first down 1", "second move 2", "first move 2", "second up 3", "first up 3", "second click 4", "first click 4" }, log);
				log.Clear();
				first.UnregisterEventHandlers();
				host.Canvas.RegisterEvents();
				host.Canvas.Mouse("down", 5, 0);
				// After unregistering, RegisterEvents hooks first up again at its old place in the
				// order.
				Assert.Equal(new[] { "second down 5", "first down 5" }, log);
				// Clamping keeps a point offset pixels inside the 200-pixel canvas: x -3 rises to
				// 5 and y 290 falls to 200 - 5 = 195.
				Assert.Equal(new Point(5, 195), first.Clamp(new Point(-3, 290), 5));
				host.Canvas.Mouse("move", 30, 40);
				Frame frame = host.Render();
				Assert.Equal(Color.Red.ToArgb(), frame[30, 40].ToArgb());
				// Both visible overlays put their dot at (30, 40). A 5-pixel point covers a square
				// of about 4 to 5 pixels a side, hence 16 to 25. The whole-frame count matching
				// shows no red anywhere else.
				Assert.InRange(frame.Count(Color.Red, new Rectangle(27, 37, 7, 7)), 16, 25);
				Assert.Equal(frame.Count(Color.Red, new Rectangle(27, 37, 7, 7)), frame.Count(Color.Red));
			}
		}

		[Fact]
		public void ViewSettingsMoveProjectedPoints()
		{
			using (var host = new CanvasHost())
			{
				host.Add(null, CanvasHost.Cube);
				host.Canvas.ResetView(0f, 0f);
				host.Render();
				GLRenderingService3D service = host.Canvas.RenderingService;
				var right = new PointF3D(1f, 0f, 0f);
				var front = new PointF3D(0f, 0f, 1f);
				var up = new PointF3D(0f, 1f, 0f);
				PointF3D centre = service.TransformPointToNDC(new PointF3D());
				Assert.Equal(0f, centre.X, 4);
				Assert.Equal(0f, centre.Y, 4);
				Assert.True(service.TransformPointToNDC(right).X > 0.1f);
				Assert.Equal(new PointF3D(0f, 0f, host.Canvas.DefaultZoom), service.GetCameraPositionInWorldCoords());
				Assert.True(service.PointIsValid(right));
				Assert.False(service.PointIsValid(new PointF3D(100f, 0f, 0f)));
				// One point lies far outside the view and the other behind the camera, so neither
				// is valid.
				Assert.False(service.PointIsValid(new PointF3D(0f, 0f, host.Canvas.DefaultZoom + 1f)));

				// A right-handed quarter turn about Y takes +Z to +X and +X away from the viewer.
				host.Canvas.RotationY = 90f;
				host.Render();
				Assert.Equal(0f, service.TransformPointToNDC(right).X, 4);
				PointF3D turned = service.TransformPointToNDC(front);
				Assert.True(turned.X > 0.1f);
				host.Canvas.CommitRotation();
				host.Render();
				Assert.Equal(0f, host.Canvas.RotationY);
				// CommitRotation folds the pending rotation into the view: RotationY reads 0
				// again, but the projection does not change.
				Assert.Equal(turned, service.TransformPointToNDC(front));
				host.Canvas.RotationX = 90f;
				host.Render();
				Assert.Equal(0f, service.TransformPointToNDC(up).Y, 4);
				// A quarter turn about X puts +Y on the line of sight, at a smaller NDC depth than
				// the centre.
				Assert.True(service.TransformPointToNDC(up).Z < centre.Z);

				host.Canvas.ResetView(0f, 0f);
				host.Canvas.TranslationX = 1f;
				host.Canvas.TranslationY = 1f;
				host.Render();
				PointF3D moved = service.TransformPointToNDC(new PointF3D());
				Assert.True(moved.X > 0.1f && moved.Y > 0.1f);
				// Translating the scene by (1, 1) shows up in world coordinates as the camera
				// moving by (-1, -1).
				Assert.Equal(new PointF3D(-1f, -1f, host.Canvas.DefaultZoom), service.GetCameraPositionInWorldCoords());

				host.Canvas.ResetView(0f, 0f);
				host.Render();
				float near = service.TransformPointToNDC(right).X;
				host.Canvas.Zoom = host.Canvas.DefaultZoom * 2f;
				host.Render();
				// Doubling the camera distance roughly halves the projected offset, so 0.6 leaves
				// room for perspective error.
				Assert.True(service.TransformPointToNDC(right).X < near * 0.6f);

				// Perspective shows a nearer point further out; orthographic does not.
				var nearRight = new PointF3D(1f, 0f, 1f);
				Assert.True(service.TransformPointToNDC(nearRight).X > service.TransformPointToNDC(right).X);
				host.Canvas.Ortho = true;
				host.Render();
				Assert.Equal(service.TransformPointToNDC(right).X, service.TransformPointToNDC(nearRight).X, 4);
			}
		}

		[Fact]
		public void RunBlockingRunsOnTheContextsThreadAndRethrowsToTheCaller()
		{
			using (var host = new CanvasHost())
			{
				ManagedRenderingContext context = host.Canvas.RenderingService.GLRC;
				System.Threading.Thread ranOn = null;
				Exception caught = null;
				var worker = new System.Threading.Thread(() =>
				{
					context.RunBlocking(() => ranOn = System.Threading.Thread.CurrentThread);
					try
					{
						context.RunBlocking(() => throw new FormatException("on the context's thread"));
					}
					catch (Exception e)
					{
						caught = e;
					}
				});
				worker.Start();
				// Pumping messages instead of joining keeps this thread free, since the actions
				// are expected to run on it while the worker waits.
				while (worker.IsAlive)
				{
					Application.DoEvents();
				}
				Assert.Same(System.Threading.Thread.CurrentThread, ranOn);
				Assert.IsType<FormatException>(caught);
			}
		}

		[Fact]
		public void ShaderThatDoesNotCompileThrowsWithGLsLog()
		{
			using (var host = new CanvasHost())
			{
				// RunBlocking runs the compile on the context's thread with the context current,
				// and the shader's exception passes out of it to the test.
				var error = Assert.Throws<OpenGLCanvasException>(() => host.Canvas.RenderingService.GLRC.RunBlocking(() =>
				{
					using (var shader = new ManagedShader())
					{
						// The vertex stage uses an undeclared name, so compilation fails before
						// linking and the fragment source is never compiled.
						shader.RecompileShader("#version 120\nvoid main() { gl_Position = undefinedName; }", "void main() { }");
					}
				}));
				Assert.Contains("undefinedName", error.Message);
			}
		}

		private sealed class Marker : GLComponentBase
		{
			public int Drawn;
			public int Destroyed;
			public override PointF3D Center { get { return new PointF3D(); } }
			protected override void DoRender(GLRenderingService3D renderService)
			{
				this.Drawn++;
				renderService.RenderZAlignedOrthoQuad(new PointF3D(-1f, -1f, 0f), 2f, 2f, Color.Lime, false);
			}
			protected override void Destroy() { this.Destroyed++; }
		}

		[Fact]
		public void VisibleRepaintsComponentsHideAndDisposingTheCanvasDisposesOverlays()
		{
			// Not in a using block, so the test can dispose the host itself and then check that
			// the overlay was destroyed.
			var host = new CanvasHost();
			var marker = new Marker();
			var overlay = new SceneOverlay(host.Canvas, s => marker.Render(s), CanvasHost.Cube, true);
			host.Canvas.RegisterOverlay(overlay);
			host.Canvas.ResetView(0f, 0f);
			host.Render();
			Assert.Equal(Color.Lime.ToArgb(), host.LastFrame[100, 100].ToArgb());

			// Each change of Visible repaints by itself.
			overlay.Visible = false;
			// LastFrame changes without calling Render because the probe was registered by the
			// first Render.
			Assert.Equal(Color.White.ToArgb(), host.LastFrame[100, 100].ToArgb());
			overlay.Visible = true;
			Assert.Equal(Color.Lime.ToArgb(), host.LastFrame[100, 100].ToArgb());

			marker.Visible = false;
			host.Render();
			// Drawn once by the first Render and once by the repaint when the overlay became
			// visible again; the hidden marker was skipped.
			Assert.Equal(1 + 1, marker.Drawn);
			Assert.Equal(Color.White.ToArgb(), host.LastFrame[100, 100].ToArgb());
			marker.Dispose();
			Assert.Equal(1, marker.Destroyed);

			host.Dispose();
			// Disposing the form with its canvas reaches the overlay's Destroy.
			Assert.True(overlay.Destroyed > 0);
		}
	}
}
