using System.Drawing;
using System.Windows.Forms;
namespace OpenGLCanvas3DLib
{
	/// <summary>
	/// What an overlay needs of the canvas that holds it: its rendering service, a repaint, its
	/// size and its mouse events.
	/// </summary>
	public interface IUserInteractive
	{
		GLRenderingService3D RenderingService
		{
			get;
		}
		Size CanvasSize
		{
			get;
		}
		event MouseEventHandler CanvasMouseDown;
		event MouseEventHandler CanvasMouseUp;
		event MouseEventHandler CanvasMouseMove;
		event MouseEventHandler CanvasMouseClick;
		void RefreshWindow();
	}
}
