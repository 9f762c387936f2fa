using OpenGLCanvas3DLib;
using OpenGLCanvasBase;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OpenGLCanvas3DLib.Tests
{
	/// <summary>
	/// A shown form filled by a canvas, with a screen overlay that reads the frame back after
	/// everything else was drawn.
	/// </summary>
	internal sealed class CanvasHost : IDisposable
	{
		public const int Size = 200;
		public static readonly RectangleF3D Cube = new RectangleF3D(-1f, -1f, -1f, 2f, 2f, 2f);
		public readonly Form Form = new Form();
		public readonly Canvas Canvas = new Canvas();
		private readonly PixelProbe m_probe;

		/// <summary>
		/// The setup runs on the placed canvas before InitGL, as a form's own setup code would.
		/// </summary>
		public CanvasHost(Action<Canvas> setup = null)
		{
			this.Form.FormBorderStyle = FormBorderStyle.None;
			this.Form.StartPosition = FormStartPosition.Manual;
			this.Form.Location = new Point(0, 0);
			this.Form.ClientSize = new Size(Size, Size);
			this.Canvas.Dock = DockStyle.Fill;
			this.Form.Controls.Add(this.Canvas);
			setup?.Invoke(this.Canvas);
			this.Canvas.InitGL();
			this.m_probe = new PixelProbe(this.Canvas);
			this.Form.Show();
			Application.DoEvents();
		}

		/// <summary>
		/// Draws a scene overlay with the given box and drawing, and returns the frame.
		/// </summary>
		public SceneOverlay Add(Action<GLRenderingService3D> draw, RectangleF3D? box = null)
		{
			var overlay = new SceneOverlay(this.Canvas, draw, box);
			this.Canvas.RegisterOverlay(overlay);
			return overlay;
		}

		/// <summary>
		/// Draws a frame and returns what it showed, in window pixels with Y down.
		/// </summary>
		public Frame Render()
		{
			// Registered at the first frame, after the test's own screen overlays.
			this.Canvas.RegisterOverlay(this.m_probe);
			this.Canvas.RefreshWindow();
			return this.m_probe.Frame;
		}

		public Frame LastFrame
		{
			get { return this.m_probe.Frame; }
		}

		/// <summary>
		/// Where a point of the scene lands in window pixels, Y down, under the last frame's view.
		/// </summary>
		public Point Px(float x, float y, float z = 0f)
		{
			PointF3D ndc = this.Canvas.RenderingService.TransformPointToNDC(new PointF3D(x, y, z));
			return new Point((int)((ndc.X + 1f) * 0.5f * Size), (int)((1f - ndc.Y) * 0.5f * Size));
		}

		/// <summary>
		/// A texture of one row of colours, made on the context's thread; height 0 makes a 1D one.
		/// </summary>
		public uint Texture(int height, params Color[] colors)
		{
			uint texture = 0;
			this.Canvas.RenderingService.GLRC.RunBlocking(() =>
			{
				uint target = height == 0 ? 0x0DE0u : 0x0DE1u;
				NativeMethods.glGenTextures(1, out texture);
				NativeMethods.glBindTexture(target, texture);
				NativeMethods.glTexParameteri(target, 0x2801, 0x2600);
				NativeMethods.glTexParameteri(target, 0x2800, 0x2600);
				int[] data = Array.ConvertAll(colors, c => c.ToArgb());
				if (height == 0)
				{
					glTexImage1D(target, 0, 0x1908, colors.Length, 0, 0x80E1, 0x1401, data);
				}
				else
				{
					glTexImage2D(target, 0, 0x1908, colors.Length, height, 0, 0x80E1, 0x1401, data);
				}
			});
			return texture;
		}

		[DllImport("libGL.so.1")] private static extern void glTexImage1D(uint target, int level, int internalFormat, int width, int border, uint format, uint type, int[] data);
		[DllImport("libGL.so.1")] private static extern void glTexImage2D(uint target, int level, int internalFormat, int width, int height, int border, uint format, uint type, int[] data);

		public void Dispose()
		{
			this.Form.Dispose();
		}
	}

	internal sealed class Canvas : OpenGLCanvas3D
	{
		public void Mouse(string kind, int x, int y)
		{
			var e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
			switch (kind)
			{
				case "down": this.OnMouseDown(e); break;
				case "up": this.OnMouseUp(e); break;
				case "move": this.OnMouseMove(e); break;
				default: this.OnMouseClick(e); break;
			}
		}
	}

	internal sealed class SceneOverlay : GLSceneOverlayBase
	{
		public Action<GLRenderingService3D> Draw;
		public RectangleF3D? Box;
		public int Destroyed;

		public SceneOverlay(IUserInteractive canvas, Action<GLRenderingService3D> draw, RectangleF3D? box, bool autoRefresh = false) : base(canvas, autoRefresh)
		{
			this.Draw = draw;
			this.Box = box;
		}

		public override RectangleF3D? CalculateBoundingBox()
		{
			return this.Box;
		}

		protected override void DoRender()
		{
			this.Draw?.Invoke(this.RenderService);
		}

		protected override void Destroy()
		{
			this.Destroyed++;
		}
	}

	internal sealed class PixelProbe : GLScreenOverlayBase
	{
		[DllImport("libGL.so.1")]
		private static extern void glReadPixels(int x, int y, int width, int height, uint format, uint type, int[] data);

		public Frame Frame;

		public PixelProbe(IUserInteractive canvas) : base(canvas, false)
		{
		}

		protected override void DoRender()
		{
			Size size = this.UserInteractive.CanvasSize;
			var data = new int[size.Width * size.Height];
			// GL_BGRA with GL_UNSIGNED_BYTE gives the bytes of a little-endian ARGB int.
			glReadPixels(0, 0, size.Width, size.Height, 0x80E1, 0x1401, data);
			this.Frame = new Frame(data, size);
		}

		protected override void Destroy()
		{
		}
	}

	internal sealed class Frame
	{
		private readonly int[] m_data;
		private readonly Size m_size;

		public Frame(int[] data, Size size)
		{
			this.m_data = data;
			this.m_size = size;
		}

		/// <summary>
		/// The colour at window pixel (x, y), Y down, without alpha.
		/// </summary>
		public Color this[int x, int y]
		{
			get { return Color.FromArgb(255, Color.FromArgb(this.m_data[(this.m_size.Height - 1 - y) * this.m_size.Width + x])); }
		}

		/// <summary>
		/// How many pixels in the rectangle are near the colour.
		/// </summary>
		public int Count(Color color, Rectangle area, int tolerance = 40)
		{
			int count = 0;
			for (int y = area.Top; y < area.Bottom; y++)
			{
				for (int x = area.Left; x < area.Right; x++)
				{
					Color c = this[x, y];
					if (Math.Abs(c.R - color.R) + Math.Abs(c.G - color.G) + Math.Abs(c.B - color.B) <= tolerance)
					{
						count++;
					}
				}
			}
			return count;
		}

		public bool SameAs(Frame other)
		{
			return System.Linq.Enumerable.SequenceEqual(this.m_data, other.m_data);
		}

		/// <summary>
		/// How many separate runs of columns (or rows) of the area hold a pixel near the colour.
		/// </summary>
		public int Runs(Color color, Rectangle area, bool columns)
		{
			int runs = 0;
			bool inside = false;
			for (int i = 0; i < (columns ? area.Width : area.Height); i++)
			{
				bool hit = this.Count(color, columns ? new Rectangle(area.X + i, area.Y, 1, area.Height) : new Rectangle(area.X, area.Y + i, area.Width, 1)) > 0;
				runs += hit && !inside ? 1 : 0;
				inside = hit;
			}
			return runs;
		}

		public int Count(Color color)
		{
			return this.Count(color, new Rectangle(0, 0, this.m_size.Width, this.m_size.Height));
		}
	}
}
