namespace OpenGLCanvasBase
{
	/// <summary>
	/// The corner of a text that is placed on its anchor point.
	/// </summary>
	public enum TextAnchorType
	{
		BottomLeft,
		TopRight
	}
}
