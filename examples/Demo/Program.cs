/*
 * Opens a 640 by 480 window filled by one 3D canvas and draws a fixed scene through an overlay
 * whose DoRender asks the canvas's rendering service for a grid, sphere, cylinder, vector and text
 * label. Main sets up GL on the canvas before it creates the overlay, and only then starts the
 * message loop.
 */
using OpenGLCanvas3DLib;
using OpenGLCanvasBase;
using System;
using System.Drawing;
using System.Windows.Forms;
namespace Demo
{
	/// <summary>
	/// A form holding one canvas, with a scene overlay that draws a few of the service's shapes.
	/// </summary>
	internal static class Program
	{
		private class ShapesOverlay : GLSceneOverlayBase
		{
			public ShapesOverlay(IUserInteractive userInteraction) : base(userInteraction, true)
			{
			}
			public override RectangleF3D? CalculateBoundingBox()
			{
				return new RectangleF3D(-1f, -1f, -1f, 2f, 2f, 2f);
			}
			protected override void DoRender()
			{
				GLRenderingService3D service = base.RenderService;
				// The grid takes the overlay's own bounding box, so a change to
				// CalculateBoundingBox moves the grid with it.
				service.RenderZAlignedGrid(new PointF3D(-1f, -1f, -1f), this.CalculateBoundingBox().Value, 2f, 4, 2f, 4, Color.Gray, 1f, false);
				service.RenderSphere(new PointF3D(0f, 0f, 0f), Color.SteelBlue, 0.6f, 32, 16);
				service.RenderCylinder(new PointF3D(0.8f, 0f, 0f), new PointF3D(1f, 1f, 0f), Color.Orange, 0.15f, 1f, 24);
				service.RenderVector(new PointF3D(-1f, -1f, 0f), new PointF3D(1.5f, 0f, 0f), Color.Red, 2f, false, 4f);
				service.RenderText(new PointF3D(-1f, 1f, 0f), Color.Black, SystemFonts.DefaultFont, "OpenGLCanvas3D");
			}
			protected override void Destroy()
			{
			}
		}
		[STAThread]
		private static void Main()
		{
			Form form = new Form();
			form.Text = "OpenGLCanvas3D demo";
			form.ClientSize = new Size(640, 480);
			OpenGLCanvas3D canvas = new OpenGLCanvas3D();
			canvas.Dock = DockStyle.Fill;
			form.Controls.Add(canvas);
			// This must come before the overlay is created, because the canvas's RenderingService
			// stays null until InitGL has run.
			canvas.InitGL();
			canvas.RegisterOverlay(new ShapesOverlay(canvas));
			canvas.ResetView(20f, -30f);
			Application.Run(form);
		}
	}
}
