/*
 * Checks drawing coloured by value through a colour scale, drawing with textures, and colour
 * inversion. Scales and textures come from host.Texture. A scale is chosen with
 * SetCurrentColorScale and given a range with SetColorScaleMinMax inside the callback, before the
 * valued calls. At reads the pixel under a scene point, and the checks compare it with scale
 * entries, texture colours and their products. Captured locals and a replaceable draw delegate let
 * one host render several variants.
 */
using OpenGLCanvas3DLib;
using OpenGLCanvasBase;
using System;
using System.Drawing;
using Xunit;

namespace OpenGLCanvas3DLib.Tests
{
	public class ValueTests
	{
		/// <summary>
		/// Fully transparent yellow is the last scale entry in the first test, so values that map
		/// to it show what opacity does.
		/// </summary>
		private static readonly Color Clear = Color.FromArgb(0, Color.Yellow);
		// Two quads, left and right of the centre, each with texture coordinates over its whole face.
		private static readonly float[] Quads = { -0.9f, -0.4f, 0f, -0.1f, -0.4f, 0f, -0.9f, 0.4f, 0f, -0.1f, 0.4f, 0f, 0.1f, -0.4f, 0f, 0.9f, -0.4f, 0f, 0.1f, 0.4f, 0f, 0.9f, 0.4f, 0f };
		/// <summary>
		/// Two floats per vertex for the eight vertices of Quads, running from 0 to 1 across each
		/// quad.
		/// </summary>
		private static readonly float[] TexCoords = { 0f, 0f, 1f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 1f, 0f, 0f, 1f, 1f, 1f };
		/// <summary>
		/// Each quad is two triangles sharing the vertices at index 1 and 2 of that quad.
		/// </summary>
		private static readonly uint[] Left = { 0, 1, 2, 2, 1, 3 };
		private static readonly uint[] Right = { 4, 5, 6, 6, 5, 7 };

		private static Color At(CanvasHost host, Frame frame, float x, float y)
		{
			Point p = host.Px(x, y);
			return Color.FromArgb(frame[p.X, p.Y].ToArgb());
		}

		[Fact]
		public void ValuedPointsAndTrianglesTakeTheScaleEntryOfTheirValue()
		{
			float max = 4f;
			bool force = false, mesh = false;
			using (var host = new CanvasHost())
			{
				uint scale = host.Texture(0, Color.Red, Color.Lime, Color.Blue, Clear);
				host.Add(s =>
				{
					// Four entries over 0 to 4 give each entry one unit. So 0.5 maps to red, 1.5
					// to lime, 2.5 to blue and 3.5 to the clear yellow.
					s.SetCurrentColorScale(scale, 4);
					s.SetColorScaleMinMax(0f, max);
					s.RenderValuedPointCloud(new[] { -0.8f, 0.7f, 0f, -0.4f, 0.7f, 0f, 0f, 0.7f, 0f, 0.4f, 0.7f, 0f }, new[] { 0.5f, 1.5f, 2.5f, 3.5f }, 6f);
					// These indices draw only the lower-left triangle of each quad. The points
					// (-0.7, -0.2) and (0.3, -0.2) both lie inside them.
					s.RenderValuedTriangles(Quads, new[] { 2.5f, 2.5f, 2.5f, 2.5f, 3.5f, 3.5f, 3.5f, 3.5f }, new uint[] { 0, 1, 2, 4, 5, 6 }, force, mesh);
				}, CanvasHost.Cube);
				host.Canvas.ResetView(0f, 0f);
				Frame frame = host.Render();
				Assert.Equal(Color.Red.ToArgb(), At(host, frame, -0.8f, 0.7f).ToArgb());
				Assert.Equal(Color.Lime.ToArgb(), At(host, frame, -0.4f, 0.7f).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), At(host, frame, 0f, 0.7f).ToArgb());
				// Points are always opaque; triangles only with forceOpacity.
				Assert.Equal(Color.Yellow.ToArgb(), At(host, frame, 0.4f, 0.7f).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), At(host, frame, -0.7f, -0.2f).ToArgb());
				Assert.Equal(Color.White.ToArgb(), At(host, frame, 0.3f, -0.2f).ToArgb());

				force = true;
				// Over 0 to 8 each entry spans two units, so 2.5 and 3.5 both map to lime. With
				// forceOpacity both triangles now show.
				max = 8f;
				frame = host.Render();
				Assert.Equal(Color.Lime.ToArgb(), At(host, frame, -0.7f, -0.2f).ToArgb());
				Assert.Equal(Color.Lime.ToArgb(), At(host, frame, 0.3f, -0.2f).ToArgb());

				mesh = true;
				frame = host.Render();
				// As a mesh, the inside of the triangle is white, while lime remains around its
				// bottom edge near (-0.5, -0.4).
				Assert.Equal(Color.White.ToArgb(), At(host, frame, -0.7f, -0.2f).ToArgb());
				Point edge = host.Px(-0.5f, -0.4f);
				Assert.True(frame.Count(Color.Lime, new Rectangle(edge.X - 2, edge.Y - 2, 5, 5)) > 0);
			}
		}

		[Fact]
		public void TexturedTrianglesTakeEachGroupsTextureAloneOrTimesTheScale()
		{
			using (var host = new CanvasHost())
			{
				uint halves = host.Texture(1, Color.Yellow, Color.Cyan);
				uint blue = host.Texture(1, Color.Blue);
				uint lime = host.Texture(1, Color.Lime);
				uint shades = host.Texture(1, Color.White, Color.FromArgb(128, 128, 128));
				uint scale = host.Texture(0, Color.Red, Color.Lime);
				var values = new[] { 0.5f, 0.5f, 0.5f, 0.5f, 1.5f, 1.5f, 1.5f, 1.5f };
				// The middle group is empty, so its lime texture never shows.
				Action<GLRenderingService3D> draw = s => s.RenderTexturedTriangles(Quads, TexCoords, new[] { Left, new uint[0], Right }, new[] { halves, lime, blue });
				host.Add(s => draw(s), CanvasHost.Cube);
				host.Canvas.ResetView(0f, 0f);

				Frame frame = host.Render();
				Assert.Equal(Color.Yellow.ToArgb(), At(host, frame, -0.7f, 0f).ToArgb());
				Assert.Equal(Color.Cyan.ToArgb(), At(host, frame, -0.3f, 0f).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), At(host, frame, 0.5f, 0f).ToArgb());
				Assert.Equal(0, frame.Count(Color.Lime));

				draw = s =>
				{
					s.SetCurrentColorScale(scale, 2);
					s.SetColorScaleMinMax(0f, 2f);
					// Over 0 to 2 with two entries, 0.5 maps to red and 1.5 to lime. Each texture
					// colour is multiplied by that entry. White × red is red and grey 128 × red is
					// (128, 0, 0). Yellow × lime and cyan × lime both give lime.
					s.RenderTexturedAndValuedTriangles(Quads, TexCoords, values, new[] { Left, Right }, new[] { shades, halves });
				};
				frame = host.Render();
				Assert.Equal(Color.Red.ToArgb(), At(host, frame, -0.7f, 0f).ToArgb());
				Assert.Equal(Color.FromArgb(128, 0, 0).ToArgb(), At(host, frame, -0.3f, 0f).ToArgb());
				Assert.Equal(Color.Lime.ToArgb(), At(host, frame, 0.3f, 0f).ToArgb());
				Assert.Equal(Color.Lime.ToArgb(), At(host, frame, 0.7f, 0f).ToArgb());

				// The single-group overloads draw what a one-group call draws.
				draw = s => s.RenderTexturedTriangles(Quads, TexCoords, Right, halves);
				Frame single = host.Render();
				draw = s => s.RenderTexturedTriangles(Quads, TexCoords, new[] { Right }, new[] { halves });
				Assert.True(single.SameAs(host.Render()));
				draw = s => s.RenderTexturedAndValuedTriangles(Quads, TexCoords, values, Left, shades);
				single = host.Render();
				draw = s => s.RenderTexturedAndValuedTriangles(Quads, TexCoords, values, new[] { Left }, new[] { shades });
				Assert.True(single.SameAs(host.Render()));
				// LastFrame is checked against the group form just rendered, with shades on the
				// left quad, so red shows at -0.7.
				Assert.Equal(Color.Red.ToArgb(), At(host, host.LastFrame, -0.7f, 0f).ToArgb());
			}
		}

		[Fact]
		public void InvertColorsInvertsTheDrawingAndTheBackground()
		{
			using (var host = new CanvasHost())
			{
				host.Add(s => s.RenderZAlignedOrthoQuad(new PointF3D(-0.5f, -0.5f, 0f), 1f, 1f, Color.Red, false), CanvasHost.Cube);
				host.Canvas.ResetView(0f, 0f);
				// Set from another thread: the context's own thread applies it.
				var worker = new System.Threading.Thread(() => host.Canvas.RenderingService.InvertColors = true);
				worker.Start();
				// Application messages are processed until the worker ends, so this thread can
				// apply the change the worker requested.
				while (worker.IsAlive)
				{
					System.Windows.Forms.Application.DoEvents();
				}
				// The white background comes back as black with alpha 0.
				Assert.Equal(Color.FromArgb(0, 0, 0, 0), host.Canvas.BackgroundColor);
				Frame frame = host.Render();
				// The white background inverts to black, and red (255, 0, 0) inverts to cyan (0,
				// 255, 255).
				Assert.Equal(Color.Black.ToArgb(), frame[5, 5].ToArgb());
				Assert.Equal(Color.Cyan.ToArgb(), frame[100, 100].ToArgb());
				host.Canvas.RenderingService.InvertColors = false;
				frame = host.Render();
				Assert.Equal(Color.White.ToArgb(), frame[5, 5].ToArgb());
				Assert.Equal(Color.Red.ToArgb(), frame[100, 100].ToArgb());
			}
		}
	}
}
