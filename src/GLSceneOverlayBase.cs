using OpenGLCanvasBase;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
namespace OpenGLCanvas3DLib
{
	/// <summary>
	/// Scene overlay; returning null from CalculateBoundingBox leaves it out of the combined scene
	/// box.
	/// </summary>
	public abstract class GLSceneOverlayBase : GLOverlayBase
	{
		public virtual RectangleF3D? CalculateBoundingBox()
		{
			return default(RectangleF3D?);
		}
		protected GLSceneOverlayBase(IUserInteractive userInteraction, [MarshalAs(UnmanagedType.U1)] bool autoRefresh) : base(userInteraction, autoRefresh)
		{
		}
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Destroy is called here and again by the base Dispose, so it must tolerate running
			// twice.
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
