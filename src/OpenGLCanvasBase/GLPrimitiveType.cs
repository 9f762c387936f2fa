namespace OpenGLCanvasBase
{
	/// <summary>
	/// Primitive types, with the values OpenGL gives them.
	/// </summary>
	public enum GLPrimitiveType : uint
	{
		POINTS = 0x0000,
		LINES = 0x0001,
		TRIANGLES = 0x0004,
		TRIANGLE_STRIP = 0x0005
	}
}
