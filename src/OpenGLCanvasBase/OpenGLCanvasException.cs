using System;
namespace OpenGLCanvasBase
{
	/// <summary>
	/// Error raised by the canvas layers, for example when a shader fails to compile.
	/// </summary>
	public class OpenGLCanvasException : Exception
	{
		public OpenGLCanvasException(string message) : base(message)
		{
		}
		public static void Throw(string message)
		{
			throw new OpenGLCanvasException(message);
		}
	}
}
