/*
 * Checks the geometry calls of GLRenderingService3D by drawing through a CanvasHost and reading
 * the rendered Frame. Each test builds a host with Host, renders, and then checks pixel counts,
 * runs of colour or single pixels at the positions Px gives for scene coordinates. Some callbacks
 * capture locals that the test changes between renders, so one host draws several variants of the
 * same scene. The last test calls the service directly and expects ArgumentException for array
 * lengths that do not fit together and for a point size of zero.
 */
using OpenGLCanvas3DLib;
using OpenGLCanvasBase;
using System;
using System.Drawing;
using Xunit;

namespace OpenGLCanvas3DLib.Tests
{
	public class GeometryTests
	{

		/// <summary>
		/// Registers draw over CanvasHost.Cube and passes the two angles to ResetView. The tests
		/// pair 0, -90 with x-aligned shapes, 90, 0 with y-aligned shapes and 0, 0 with z-aligned
		/// ones. The caller owns the host and disposes it with using.
		/// </summary>
		private static CanvasHost Host(Action<GLRenderingService3D> draw, float xAngle = 0f, float yAngle = 0f)
		{
			var host = new CanvasHost();
			host.Add(draw, CanvasHost.Cube);
			host.Canvas.ResetView(xAngle, yAngle);
			return host;
		}

		[Fact]
		public void LinesAreSolidOrDashedInTheirColourAndWidth()
		{
			using (var host = Host(s =>
			{
				s.RenderLine(new PointF3D(-3f, 0.5f, 0f), new PointF3D(3f, 0.5f, 0f), Color.Red, 3f, false);
				s.RenderLine(new PointF3D(-3f, -0.5f, 0f), new PointF3D(3f, -0.5f, 0f), Color.Blue, 1f, true);
			}))
			{
				Frame frame = host.Render();
				Point solid = host.Px(0f, 0.5f);
				Point dashed = host.Px(0f, -0.5f);
				// The red line has width 3, so the 11-row band around its row holds 180 × 3 = 540
				// red pixels over the 180 columns. The next check shows its own row has one red
				// pixel in every column, so the line has no gaps.
				Assert.Equal(180 * 3, frame.Count(Color.Red, new Rectangle(10, solid.Y - 5, 180, 11)));
				Assert.Equal(180, frame.Count(Color.Red, new Rectangle(10, solid.Y, 180, 1)));
				// The dashed blue line of width 1 fills only about half of the 180 columns, 70 to
				// 110. These pixels fall into 5 to 7 separate runs along the line.
				Assert.InRange(frame.Count(Color.Blue, new Rectangle(10, dashed.Y - 5, 180, 11)), 70, 110);
				Assert.InRange(frame.Runs(Color.Blue, new Rectangle(10, dashed.Y - 5, 180, 11), true), 5, 7);
			}
		}

		[Fact]
		public void VectorsDrawALineWithATipOrBothWaysAndZeroDrawsNothing()
		{
			using (var host = Host(s =>
			{
				// The start is at x -1 and the vector is 1.5 along x, so the line ends at x 0.5,
				// the point passed to Px below.
				s.RenderVector(new PointF3D(-1f, 0.5f, 0f), new PointF3D(1.5f, 0f, 0f), Color.Red, 1f, false, 4f);
				s.RenderVector(new PointF3D(0f, -0.5f, 0f), new PointF3D(0.5f, 0f, 0f), Color.Blue, 1f, true, 4f);
				s.RenderVector(new PointF3D(0f, 0f, 0f), new PointF3D(), Color.Lime, 1f, false, 4f);
			}))
			{
				Frame frame = host.Render();
				Point start = host.Px(-1f, 0.5f);
				Point end = host.Px(0.5f, 0.5f);
				Assert.Equal(Color.Red.ToArgb(), frame[(start.X + end.X) / 2, start.Y].ToArgb());
				// Without the both-ways flag, nothing is drawn in the 8 columns just before the
				// start.
				Assert.Equal(0, frame.Count(Color.Red, new Rectangle(start.X - 10, start.Y - 5, 8, 11)));
				// The tip: 12 pixels long beyond the end, 8 wide at its base.
				Assert.InRange(frame.Count(Color.Red, new Rectangle(end.X + 1, end.Y - 8, 1, 17)), 6, 9);
				Assert.InRange(frame.Count(Color.Red, new Rectangle(end.X + 4, end.Y, 12, 1)), 7, 12);
				// Past 14 pixels beyond the end there is no red, so the tip stops there.
				Assert.Equal(0, frame.Count(Color.Red, new Rectangle(end.X + 14, end.Y - 8, 10, 17)));

				// Bidirectional: from start - vector to start + vector, with no tip.
				Point left = host.Px(-0.5f, -0.5f);
				Point right = host.Px(0.5f, -0.5f);
				// The blue vector is 0.5 from x 0 with the both-ways flag set, so it spans x -0.5
				// to 0.5. Each column strictly between the two ends holds exactly one blue pixel,
				// because the width is 1.
				Assert.Equal(right.X - left.X - 1, frame.Count(Color.Blue, new Rectangle(left.X + 1, left.Y - 5, right.X - left.X - 1, 11)));
				Assert.Equal(0, frame.Count(Color.Blue, new Rectangle(right.X + 2, right.Y - 8, 12, 17)));
				// The zero vector at the origin leaves no lime anywhere in the frame.
				Assert.Equal(0, frame.Count(Color.Lime));
			}
		}

		[Fact]
		public void InvariantCrossAndArrowTipKeepTheirSizeOnScreenWhenZoomChanges()
		{
			using (var host = Host(s =>
			{
				s.RenderInvariantCross(new PointF3D(0f, 0.5f, 0f), 10f, 1f, Color.Red);
				s.RenderVector(new PointF3D(-0.5f, -0.5f, 0f), new PointF3D(0.5f, 0f, 0f), Color.Blue, 1f, false, 4f);
			}))
			{
				int[] crossWidths = new int[2];
				int[] tipHeights = new int[2];
				for (int i = 0; i < 2; i++)
				{
					// The first pass uses DefaultZoom and the second doubles it, while the scene
					// positions stay the same.
					host.Canvas.Zoom = host.Canvas.DefaultZoom * (i + 1);
					Frame frame = host.Render();
					Point cross = host.Px(0f, 0.5f);
					// The blue vector starts at x -0.5 and runs 0.5 along x, so it ends at x 0.
					// The tip column is measured just past that end.
					Point end = host.Px(0f, -0.5f);
					crossWidths[i] = frame.Count(Color.Red, new Rectangle(cross.X - 30, cross.Y, 61, 1));
					tipHeights[i] = frame.Count(Color.Blue, new Rectangle(end.X + 1, end.Y - 10, 1, 21));
				}
				// A cross of size 10 spans about 20 pixels across, 19 to 22, at the default zoom.
				// At double zoom it stays within one pixel of that width, and the tip height stays
				// exactly the same.
				Assert.InRange(crossWidths[0], 19, 22);
				Assert.InRange(crossWidths[1], crossWidths[0] - 1, crossWidths[0] + 1);
				Assert.InRange(tipHeights[0], 6, 9);
				Assert.Equal(tipHeights[0], tipHeights[1]);
			}
		}

		[Fact]
		public void OrthoQuadsShowTheSideThatReverseOrderChooses()
		{
			// Each quad faces +axis unless reversed; the view looks along -axis.
			var views = new[]
			{
				new { X = 0f, Y = -90f, Draw = (Action<GLRenderingService3D, float, bool, Color>)((s, z, r, c) => s.RenderXAlignedOrthoQuad(new PointF3D(0f, -0.5f, z), 1f, 0.5f, c, r)) },
				new { X = 90f, Y = 0f, Draw = (Action<GLRenderingService3D, float, bool, Color>)((s, x, r, c) => s.RenderYAlignedOrthoQuad(new PointF3D(x, 0f, -0.5f), 0.5f, 1f, c, r)) },
				new { X = 0f, Y = 0f, Draw = (Action<GLRenderingService3D, float, bool, Color>)((s, x, r, c) => s.RenderZAlignedOrthoQuad(new PointF3D(x, -0.5f, 0f), 0.5f, 1f, c, r)) },
			};
			// For each axis, red is drawn at -0.75 as given and blue at 0.25 reversed. Red must
			// fill more than 400 pixels, and the reversed blue quad must show nothing from this
			// view.
			foreach (var view in views)
			{
				using (var host = Host(s =>
				{
					view.Draw(s, -0.75f, false, Color.Red);
					view.Draw(s, 0.25f, true, Color.Blue);
				}, view.X, view.Y))
				{
					Frame frame = host.Render();
					Assert.True(frame.Count(Color.Red) > 400);
					Assert.Equal(0, frame.Count(Color.Blue));
				}
			}
		}

		[Fact]
		public void GridsDrawCutsPlusOneDashedLinesAndCanOmitThoseNearZero()
		{
			var box = CanvasHost.Cube;
			var corner = new PointF3D(-1f, -1f, -1f);
			// For each grid: the view along its normal, then its first and its second set of cuts
			// alone, and whether that set shows as columns on screen.
			var grids = new[]
			{
				new { X = 0f, Y = -90f, Draw = (Action<GLRenderingService3D, int, int, bool>)((s, a, b, o) => s.RenderXAlignedGrid(corner, box, 2f, a, 2f, b, Color.Red, 1f, o)), FirstAsColumns = false },
				new { X = 90f, Y = 0f, Draw = (Action<GLRenderingService3D, int, int, bool>)((s, a, b, o) => s.RenderYAlignedGrid(corner, box, 2f, a, 2f, b, Color.Red, 1f, o)), FirstAsColumns = true },
				new { X = 0f, Y = 0f, Draw = (Action<GLRenderingService3D, int, int, bool>)((s, a, b, o) => s.RenderZAlignedGrid(corner, box, 2f, a, 2f, b, Color.Red, 1f, o)), FirstAsColumns = true },
			};
			var area = new Rectangle(5, 5, 190, 190);
			foreach (var grid in grids)
			{
				// The callback reads first, second and omit when each render runs it, so the
				// assignments below change the next frame.
				int first = 4, second = 0;
				bool omit = false;
				using (var host = Host(s => grid.Draw(s, first, second, omit), grid.X, grid.Y))
				{
					// Four cuts over an extent of 2 from the corner at -1 place lines at -1, -0.5,
					// 0, 0.5 and 1. That gives 5 runs across the screen, and 4 once the line at 0
					// is omitted.
					Assert.Equal(5, host.Render().Runs(Color.Red, area, grid.FirstAsColumns));
					omit = true;
					Assert.Equal(4, host.Render().Runs(Color.Red, area, grid.FirstAsColumns));
					first = 0;
					second = 4;
					Frame frame = host.Render();
					// With first at 0 and second at 4, and omit still true, the second set gives 4
					// runs across its own direction.
					Assert.Equal(4, frame.Runs(Color.Red, area, !grid.FirstAsColumns));
					// Each line is dashed: along it, the colour comes and goes.
					Assert.InRange(frame.Runs(Color.Red, area, grid.FirstAsColumns), 3, 8);
				}
			}
		}

		[Fact]
		public void SolidsPointsAndTrianglesDrawWhereTheyProjectAndDepthTestCanBeSwitched()
		{
			bool cylinderAlongX = true;
			bool mesh = false;
			using (var host = Host(s =>
			{
				// The sphere has radius 0.4 around (-0.5, 0.5). A point at y 0.85 is 0.35 from the
				// centre and so is red, while y 0.95 is 0.45 away and shows the white background.
				s.RenderSphere(new PointF3D(-0.5f, 0.5f, 0f), Color.Red, 0.4f, 32, 16);
				s.RenderCylinder(new PointF3D(0.5f, 0.5f, 0f), cylinderAlongX ? new PointF3D(1f, 0f, 0f) : new PointF3D(0f, 1f, 0f), Color.Blue, 0.1f, 0.8f, 16);
				// Each point has size 5, so it covers a 5 × 5 square of 25 lime pixels. The point
				// between the two stays white.
				s.RenderPointCloud(new[] { -0.8f, -0.2f, 0f, -0.2f, -0.2f, 0f }, Color.Lime, 5f);
				// When mesh is false the triangle is filled, so (0.5, -0.6) inside it is magenta.
				// When mesh is true its inside turns white, but magenta remains near the edge at y
				// -0.8.
				s.RenderTriangles(new[] { 0.2f, -0.8f, 0f, 0.8f, -0.8f, 0f, 0.5f, -0.2f, 0f }, new uint[] { 0, 1, 2 }, Color.Magenta, mesh);
				// The nearer quad hides a farther one drawn after it until the depth test is off.
				s.RenderZAlignedOrthoQuad(new PointF3D(-0.9f, -0.9f, 0.5f), 0.2f, 0.2f, Color.Yellow, false);
				s.DisableDepthTest();
				s.RenderZAlignedOrthoQuad(new PointF3D(-0.9f, -0.9f, -0.5f), 0.2f, 0.2f, Color.Cyan, false);
				s.EnableDepthTest();
				s.RenderZAlignedOrthoQuad(new PointF3D(0.7f, -0.9f, 0.5f), 0.2f, 0.2f, Color.Yellow, false);
				s.RenderZAlignedOrthoQuad(new PointF3D(0.7f, -0.9f, -0.5f), 0.2f, 0.2f, Color.Cyan, false);
			}))
			{
				Frame frame = host.Render();
				Func<float, float, Color> at = (x, y) => { Point p = host.Px(x, y); return frame[p.X, p.Y]; };
				Assert.Equal(Color.Red.ToArgb(), at(-0.5f, 0.5f).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), at(-0.5f, 0.85f).ToArgb());
				Assert.Equal(Color.White.ToArgb(), at(-0.5f, 0.95f).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), at(0.85f, 0.5f).ToArgb());
				Assert.Equal(Color.White.ToArgb(), at(0.5f, 0.8f).ToArgb());
				Point point = host.Px(-0.8f, -0.2f);
				Assert.Equal(25, frame.Count(Color.Lime, new Rectangle(point.X - 4, point.Y - 4, 9, 9)));
				Assert.Equal(Color.White.ToArgb(), at(-0.5f, -0.2f).ToArgb());
				Assert.Equal(Color.Magenta.ToArgb(), at(0.5f, -0.6f).ToArgb());
				Assert.Equal(Color.Cyan.ToArgb(), at(-0.8f, -0.8f).ToArgb());
				Assert.Equal(Color.Yellow.ToArgb(), at(0.8f, -0.8f).ToArgb());

				// The cylinder now runs along y, so (0.5, 0.85) is blue and (0.85, 0.5) is white,
				// the reverse of the first frame.
				cylinderAlongX = false;
				mesh = true;
				frame = host.Render();
				Assert.Equal(Color.Blue.ToArgb(), at(0.5f, 0.85f).ToArgb());
				Assert.Equal(Color.White.ToArgb(), at(0.85f, 0.5f).ToArgb());
				Assert.Equal(Color.White.ToArgb(), at(0.5f, -0.6f).ToArgb());
				Point edge = host.Px(0.5f, -0.8f);
				Assert.True(frame.Count(Color.Magenta, new Rectangle(edge.X - 3, edge.Y - 2, 7, 5)) > 0);
			}
		}

		[Fact]
		public void CallsWhoseLengthsOrPointSizeDoNotFitThrow()
		{
			// No frame is rendered here; the service is called directly.
			using (var host = Host(null))
			{
				GLRenderingService3D s = host.Canvas.RenderingService;
				// Six floats are two xyz points, and one holds a single group of triangle indices.
				float[] two = new float[6];
				uint[][] one = { new uint[] { 0, 1, 0 } };
				// Four floats are not a whole number of xyz points, and the next call has a point
				// size of 0.
				Assert.Throws<ArgumentException>(() => s.RenderPointCloud(new float[4], Color.Red, 1f));
				Assert.Throws<ArgumentException>(() => s.RenderPointCloud(two, Color.Red, 0f));
				Assert.Throws<ArgumentException>(() => s.RenderValuedPointCloud(new float[4], new float[1], 1f));
				// One value does not match two points, and the next call again has a point size of
				// 0.
				Assert.Throws<ArgumentException>(() => s.RenderValuedPointCloud(two, new float[1], 1f));
				Assert.Throws<ArgumentException>(() => s.RenderValuedPointCloud(two, new float[2], 0f));
				Assert.Throws<ArgumentException>(() => s.RenderValuedTriangles(two, new float[1], new uint[] { 0 }, false, false));
				// Two points need four texture coordinates, two per point, two values, and one
				// texture per index group. This call and the ones after it each break one of these
				// rules.
				Assert.Throws<ArgumentException>(() => s.RenderTexturedTriangles(two, new float[2], one, new uint[1]));
				Assert.Throws<ArgumentException>(() => s.RenderTexturedTriangles(two, new float[4], one, new uint[2]));
				Assert.Throws<ArgumentException>(() => s.RenderTexturedAndValuedTriangles(two, new float[2], new float[2], one, new uint[1]));
				Assert.Throws<ArgumentException>(() => s.RenderTexturedAndValuedTriangles(two, new float[4], new float[1], one, new uint[1]));
				Assert.Throws<ArgumentException>(() => s.RenderTexturedAndValuedTriangles(two, new float[4], new float[2], one, new uint[2]));
			}
		}
	}
}
