/*
 * Checks RenderText and RenderLabeledAxisLine by measuring where text pixels land around the pixel
 * that Px gives for the anchor point. Each test keeps one host whose callback runs whatever draw
 * holds at render time, so each assignment to draw changes the next frame. Bounds finds the box
 * around the pixels near a colour. The axis test renders the axis call and then a hand-built
 * sequence of RenderLine and RenderText calls, and requires the two frames to match.
 */
using OpenGLCanvas3DLib;
using OpenGLCanvasBase;
using System;
using System.Drawing;
using Xunit;

namespace OpenGLCanvas3DLib.Tests
{
	public class TextTests
	{
		private static readonly Font Font = new Font(FontFamily.GenericSansSerif, 12f);

		/// <summary>
		/// The bounds of the pixels near the colour.
		/// </summary>
		private static Rectangle Bounds(Frame frame, Color color)
		{
			// The starting values let the first match set all four edges through Min and Max. If
			// nothing matches, FromLTRB gets Size, Size, 0, 0 and returns a negative width and
			// height.
			int left = CanvasHost.Size, top = CanvasHost.Size, right = -1, bottom = -1;
			for (int y = 0; y < CanvasHost.Size; y++)
			{
				for (int x = 0; x < CanvasHost.Size; x++)
				{
					// Each pixel is tested alone through a 1 × 1 rectangle, and the 150 sets how
					// near to the colour it must be.
					if (frame.Count(color, new Rectangle(x, y, 1, 1), 150) > 0)
					{
						left = Math.Min(left, x);
						top = Math.Min(top, y);
						right = Math.Max(right, x);
						bottom = Math.Max(bottom, y);
					}
				}
			}
			// Right and bottom are inclusive pixel indices, and FromLTRB's far edges are
			// exclusive, hence the + 1.
			return Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
		}

		[Fact]
		public void TextIsDrawnWithTheAnchorCornerOnItsPointMovedByTheOffsetOverABox()
		{
			Action<GLRenderingService3D> draw = null;
			using (var host = new CanvasHost())
			{
				host.Add(s => draw(s), CanvasHost.Cube);
				// The blue background lets the checks below tell the box behind the text apart
				// from the plain background.
				host.Canvas.BackgroundColor = Color.Blue;
				host.Canvas.ResetView(0f, 0f);
				var point = new PointF3D(0f, 0f, 0f);

				draw = s => s.RenderText(point, Color.Black, Font, "Hello", TextAnchorType.BottomLeft, false);
				Frame frame = host.Render();
				Point anchor = host.Px(0f, 0f);
				Rectangle bottomLeft = Bounds(frame, Color.Black);
				// The glyphs stand above and to the right of the point, about a line high.
				Assert.InRange(bottomLeft.Left - anchor.X, 0, 4);
				Assert.InRange(anchor.Y - bottomLeft.Bottom, 0, 8);
				Assert.InRange(bottomLeft.Height, 9, 20);
				Assert.InRange(bottomLeft.Width, 30, 60);
				Assert.InRange(frame.Count(Color.Black), 60, bottomLeft.Width * bottomLeft.Height * 2 / 3);
				// With the last argument false, a pixel just inside the text's corner still shows
				// plain blue, so no box is drawn.
				Assert.Equal(Color.Blue.ToArgb(), frame[anchor.X + 2, anchor.Y - 1].ToArgb());

				// The short overload places the text at the same corner as BottomLeft, to within
				// one pixel.
				draw = s => s.RenderText(point, Color.Black, Font, "Hello");
				Rectangle boxed = Bounds(host.Render(), Color.Black);
				Assert.InRange(boxed.Left - bottomLeft.Left, -1, 1);
				Assert.InRange(boxed.Bottom - bottomLeft.Bottom, -1, 1);

				draw = s => s.RenderText(point, Color.Black, Font, "Hello", new SizeF(20f, 10f));
				Rectangle moved = Bounds(host.Render(), Color.Black);
				// An offset of (20, 10) moves the text exactly 20 pixels right and 10 pixels up.
				Assert.Equal(new Rectangle(boxed.X + 20, boxed.Y - 10, boxed.Width, boxed.Height), moved);

				draw = s => s.RenderText(point, Color.Black, Font, "Hello", TextAnchorType.TopRight);
				frame = host.Render();
				Rectangle topRight = Bounds(frame, Color.Black);
				// TopRight puts the text to the left of the anchor and below it, with the same
				// size.
				Assert.InRange(anchor.X - topRight.Right, 0, 6);
				Assert.InRange(topRight.Top - anchor.Y, 0, 6);
				Assert.Equal(boxed.Size, topRight.Size);
				// Behind the text, a white box at 0.4 over the blue background.
				Assert.Equal(1, frame.Count(Color.FromArgb(102, 102, 255), new Rectangle(anchor.X - 2, anchor.Y + 1, 1, 1), 6));

				draw = s => s.RenderText(point, Color.Black, Font, "Hi");
				// "Hi" must come out narrower than two thirds of the width of "Hello".
				Assert.True(Bounds(host.Render(), Color.Black).Width < bottomLeft.Width * 2 / 3);
			}
		}

		[Fact]
		public void LabeledAxisLineDrawsTheLineValueLabelsAndTheName()
		{
			Action<GLRenderingService3D> draw = null;
			using (var host = new CanvasHost())
			{
				host.Add(s => draw(s), CanvasHost.Cube);
				host.Canvas.ResetView(0f, 0f);
				host.Canvas.Zoom = host.Canvas.DefaultZoom / 4f;
				var start = new PointF3D(-0.5f, 0f, 0f);
				var textStart = new PointF3D(-0.5f, -0.2f, 0f);
				var direction = new PointF3D(1f, 0f, 0f);
				// Four steps over a length of 1 give five labels 0.25 apart. Each label reads the
				// position times 1000, formatted with "F0".
				Action<GLRenderingService3D, bool, bool> axis = (s, nameAtStart, omit) => s.RenderLabeledAxisLine(
					start, 1f, textStart, 1f, direction, 4, Color.Red, 2f, Color.Black, Font, "X", Color.Blue, nameAtStart, omit, 1000f, "F0");
				// What the axis must draw, with RenderLine and RenderText: labels at -0.5 to 0.5
				// read -500 to 500, so the one at 0.25 reads 250.
				Action<GLRenderingService3D, bool, bool, bool> expected = (s, nameAtStart, omit, hidden) =>
				{
					s.RenderLine(start, new PointF3D(0.5f, 0f, 0f), Color.Red, 2f, false);
					if (hidden)
					{
						return;
					}
					string[] labels = { "-500", "-250", "0", "250", "500" };
					for (int i = 0; i < 5; i++)
					{
						// With omit set, only the "0" label is left out.
						if (!omit || labels[i] != "0")
						{
							s.RenderText(new PointF3D(-0.5f + 0.25f * i, -0.2f, 0f), Color.Black, Font, labels[i]);
						}
					}
					// The name is drawn in blue with TopRight, at the start when nameAtStart is
					// set and otherwise at the end, x 0.5.
					s.RenderText(nameAtStart ? start : new PointF3D(0.5f, 0f, 0f), Color.Blue, Font, "X", TextAnchorType.TopRight);
				};
				// One flag drives both nameAtStart and omit, so two renders cover both settings.
				foreach (bool variant in new[] { false, true })
				{
					draw = s => axis(s, variant, variant);
					Frame actual = host.Render();
					draw = s => expected(s, variant, variant, false);
					Assert.True(actual.SameAs(host.Render()));
				}
				// With HideLabels set, the axis must draw only its line, with no value labels and
				// no name, which matches expected with hidden true.
				host.Canvas.RenderingService.HideLabels = true;
				draw = s => axis(s, false, false);
				Frame bare = host.Render();
				draw = s => expected(s, false, false, true);
				Assert.True(bare.SameAs(host.Render()));
			}
		}
	}
}
