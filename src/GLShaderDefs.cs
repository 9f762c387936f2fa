namespace OpenGLCanvas3DLib
{
	/// <summary>
	/// The shader of GLRenderingService3D and the names of its uniforms and attributes.
	/// </summary>
	internal static class GLShaderDefs
	{
		public const string ColorScaleUniform = "ColorScale";
		public const string NumColorsUniform = "NumColors";
		public const string MinValueUniform = "MinValue";
		public const string MaxValueUniform = "MaxValue";
		public const string IsOrthoUniform = "IsOrtho";
		public const string OriginUniform = "Origin";
		public const string WindowHeightUniform = "WindowHeight";
		public const string PositionOffsetUniform = "PositionOffset";
		public const string ModelScaleUniform = "ModelScale";
		public const string InvariantScaleUniform = "InvariantScale";
		public const string MapColorUniform = "MapColor";
		public const string ForceOpacityUniform = "ForceOpacity";
		public const string MapTextureUniform = "MapTexture";
		public const string ImageUniform = "Image";
		public const string InvertColorUniform = "InvertColor";
		public const string ValueAttribute = "Value";
		/// <summary>
		/// Vertices are scaled by ModelScale and moved by PositionOffset. With InvariantScale one
		/// model unit is ModelScale pixels on screen at the origin's depth, whatever the zoom: the
		/// projection's vertical scale is the length of the matrix's second row (the rest of the
		/// chain only turns and moves), and w is the origin's depth, or 1 in orthographic views.
		/// </summary>
		public const string VertexShader = @"#version 420 compatibility
uniform vec3 PositionOffset;
uniform float ModelScale;
uniform bool InvariantScale;
uniform bool IsOrtho;
uniform vec3 Origin;
uniform int WindowHeight;
layout(location = 1) in float Value;
out float value;
void main()
{
    float scale = ModelScale;
    if (InvariantScale)
    {
        mat4 m = gl_ModelViewProjectionMatrix;
        float yScale = length(vec3(m[0][1], m[1][1], m[2][1]));
        float w = IsOrtho ? 1.0 : (m * vec4(Origin, 1.0)).w;
        scale *= 2.0 * w / (yScale * float(WindowHeight));
    }
    gl_Position = gl_ModelViewProjectionMatrix * vec4(gl_Vertex.xyz * scale + PositionOffset, 1.0);
    gl_FrontColor = gl_Color;
    gl_TexCoord[0] = gl_MultiTexCoord0;
    value = Value;
}
";
		/// <summary>
		/// The colour is glColor4f's or, with MapColor, the colour scale's entry for the value;
		/// with MapTexture it is multiplied by the image's texel (the texel alone without MapColor).
		/// </summary>
		public const string FragmentShader = @"#version 420 compatibility
layout(binding = 1) uniform sampler1D ColorScale;
layout(binding = 0) uniform sampler2D Image;
uniform int NumColors;
uniform float MinValue;
uniform float MaxValue;
uniform bool MapColor;
uniform bool ForceOpacity;
uniform bool MapTexture;
uniform bool InvertColor;
in float value;
void main()
{
    vec4 color = gl_Color;
    if (MapColor)
    {
        float t = clamp((value - MinValue) / (MaxValue - MinValue), 0.0, 1.0);
        float entry = min(floor(t * float(NumColors)), float(NumColors - 1));
        color = texture(ColorScale, (entry + 0.5) / float(NumColors));
    }
    else if (MapTexture)
    {
        color = vec4(1.0);
    }
    if (MapTexture)
    {
        color *= texture(Image, gl_TexCoord[0].st);
    }
    if (ForceOpacity)
    {
        color.a = 1.0;
    }
    if (InvertColor)
    {
        color.rgb = 1.0 - color.rgb;
    }
    gl_FragColor = color;
}
";
	}
}
