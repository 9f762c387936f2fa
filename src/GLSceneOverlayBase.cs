/*
 * Base for overlays drawn in scene space, whose bounding boxes the window combines. The default
 * returns null, which leaves the overlay out of the box. Dispose runs Destroy and then, in a
 * finally block, the base disposal.
 */
using OpenGLCanvasBase;
using System.Runtime.ExceptionServices;
namespace OpenGLCanvas3DLib
{
	public abstract class GLSceneOverlayBase : GLOverlayBase
	{
		public virtual RectangleF3D? CalculateBoundingBox()
		{
			return default(RectangleF3D?);
		}
		protected GLSceneOverlayBase(IUserInteractive userInteraction, bool autoRefresh) : base(userInteraction, autoRefresh)
		{
		}
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.Destroy();
				}
				finally
				{
					base.Dispose(true);
				}
				return;
			}
			try
			{
				this.Destroy();
			}
			finally
			{
				base.Dispose(false);
			}
		}
	}
}
