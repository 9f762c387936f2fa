using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using OpenGLCanvasBase;

namespace OpenGLCanvas3DLib
{
    /*!
     * \brief GLRenderingService3D is the class that actually does all the OpenGL rendering
     * when rendering in 3D. It is available as a service object to graphics items when they
     * render themselves. It is not an object that can be created and used by client code
     * (to do that, you need to use OpenGLCanvas3D).
     */
    public sealed partial class GLRenderingService3D : GLRenderingServiceBase
    {
        // OpenGL constants ---------------------------------------------------

        private const uint GL_DEPTH_TEST = 0x0B71;
        private const uint GL_LINE = 0x1B01;
        private const uint GL_LINE_STIPPLE = 0x0B24;
        private const uint GL_FILL = 0x1B02;
        private const uint GL_BACK = 0x0405;
        private const uint GL_FRONT_AND_BACK = 0x0408;
        private const uint GL_CULL_FACE = 0x0B44;
        private const uint GL_POLYGON_OFFSET_FILL = 0x8037;
        /// <summary>
        /// Unit 1 holds the 1D colour scale so that unit 0 stays free for the 2D image sampler
        /// bound per index group in the textured renderers.
        /// </summary>
        private const int COLOR_SCALE_TEXTURE_UNIT = 1;

        // other fields -------------------------------------------------------

        private bool m_hideLabels;
        private bool m_invertColors;

        private ManagedMatrix m_mvp;
        private ManagedMatrix m_mv;
        private ManagedShader m_shader;

        /// <summary>
        /// Static, so one value is shared by every instance of this service.
        /// </summary>
        private static float m_textBackgroundAlpha = 0.4f;

        internal GLRenderingService3D(IntPtr hdc, ManagedRenderingContext glrc)
            : base(hdc, glrc)
        {
        }

        // public properties --------------------------------------------------

        public bool HideLabels
        {
            get { return m_hideLabels; }
            set { m_hideLabels = value; }
        }

        public bool InvertColors
        {
            get { return m_invertColors; }

            set {
                // Only a real change goes to the GL thread, so setting the same value repeatedly
                // costs nothing.
                if (m_invertColors != value)
                {
                    m_invertColors = value;
                    // The uniform has to be set on the thread that owns the GL context, so this
                    // blocks until that thread has applied it.
                    GLRC.RunBlocking(SetInvertColorsUniform);
                }
            }
        }

        // public member functions --------------------------------------------

        /*! \brief Set the current color scale object. The color scale is a texture object
		 * in OpenGL, so we need to activate it.
		 */
        public void SetCurrentColorScale(uint texture, int numColors)
        {
            // Passing the scale's colour count lets the shader map a value to one of the discrete
            // entries in the 1D texture.
            m_shader.SetUniformSampler1D(GLShaderDefs.ColorScaleUniform, texture, COLOR_SCALE_TEXTURE_UNIT);
            m_shader.SetUniformInt(GLShaderDefs.NumColorsUniform, numColors);
        }

        public void SetColorScaleMinMax(float minValue, float maxValue)
        {
            // Values are mapped into the scale between these bounds; they stay in effect for every
            // valued draw until they are set again.
            m_shader.SetUniformFloat(GLShaderDefs.MinValueUniform, minValue);
            m_shader.SetUniformFloat(GLShaderDefs.MaxValueUniform, maxValue);
        }

        /// <summary>
        /// These values stay the same for the whole frame, so they are set once rather than for
        /// each item.
        /// </summary>
        public void SetInvariantRenderingParams(bool isOrtho, PointF3D origin, int windowHeight)
        {
            m_shader.SetUniformBool(GLShaderDefs.IsOrthoUniform, isOrtho);
            m_shader.SetUniformVector3f(GLShaderDefs.OriginUniform, origin.X, origin.Y, origin.Z);
            m_shader.SetUniformInt(GLShaderDefs.WindowHeightUniform, windowHeight);
        }

        /*! \brief Given a 3D point (in viewport space), compute its normalized
		 * device coordinates under current camera settings.
		 */
        public PointF3D TransformPointToNDC(PointF3D point)
        {
            // The matrix must already be assigned when this is called; a null matrix is reported
            // as a logic error instead of failing inside Transform.
            if (m_mvp == null) OpenGLCanvasException.Throw("Logic error - MVP not yet assigned.");
            return m_mvp.Transform(point);
        }

        /*! \brief Compute the position of the camera in world coordinates.
		 */
        public PointF3D GetCameraPositionInWorldCoords()
        {
            if (m_mv == null) OpenGLCanvasException.Throw("Logic error - MV not yet assigned.");
            var origin = new PointF3D(0.0f, 0.0f, 0.0f);
            // The camera sits at the eye-space origin, so mapping (0,0,0) back through the inverse
            // model-view gives its world position.
            return m_mv.InverseTransform(origin);
        }

        /*! \brief Return whether or not a particular 3D point (in viewport
		 * space) will be visible when it is drawn with the current camera
		 * settings (i.e. is it within the viewing volume).
		 */
        public bool PointIsValid(PointF3D point)
        {
            // The bounds are strict, so a point lying exactly on a clip plane (NDC coordinate of
            // exactly ±1) counts as not visible.
            return
                TransformPointToNDC(point) is var p && 
                p.X > -1.0f && p.X < +1.0f && 
                p.Y > -1.0f && p.Y < +1.0f && 
                p.Z > -1.0f && p.Z < +1.0f;
        }

        /*! \brief Enable the depth test. Normally this is not something that client code
         * needs to call, but if a client draws multiple graphics items in a custom fashion
         * (e.g. in a loop), it may need to call this function to achieve the desired results.
		 */
        public void EnableDepthTest()
        {
            NativeMethods.glEnable(GL_DEPTH_TEST);
        }

        /*! \brief Disable the depth test. Normally this is not something that client code
         * needs to call, but if a client draws multiple graphics items in a custom fashion
         * (e.g. in a loop), it may need to call this function to achieve the desired results.
		 */
        public void DisableDepthTest()
        {
            NativeMethods.glDisable(GL_DEPTH_TEST);
        }

        // text and geometry rendering functions

        /*! \brief Render 2D text in 3D. This is useful for labeling.
		 *
		 * \param position The location of the anchor of the text, in 3D world space.
		 *
		 * \param color The color that the text will be rendered as.
		 *
		 * \param font GDI+ System.Drawing.Font object.
		 *
		 * \param text The text to be rendered.
		 *
		 * \param offset The amount to translate the text by, in viewport coordinates.
		 *
		 * \param drawBackround Whether or not a background is drawn behind the text.
		 */
        public void RenderText(PointF3D position, Color color, Font font, string text)
        {
            // Shorter overloads default to a BottomLeft anchor, zero offset and a drawn
            // background.
            RenderText(position, color, font, text, TextAnchorType.BottomLeft, new SizeF(0, 0), true);
        }

        public void RenderText(PointF3D position, Color color, Font font, string text, SizeF offset)
        {
            RenderText(position, color, font, text, TextAnchorType.BottomLeft, offset, true);
        }

        public void RenderText(PointF3D position, Color color, Font font, string text, TextAnchorType anchor)
        {
            RenderText(position, color, font, text, anchor, new SizeF(0, 0), true);
        }

        public void RenderText(PointF3D position, Color color, Font font, string text, TextAnchorType anchor, bool drawBackround)
        {
            RenderText(position, color, font, text, anchor, new SizeF(0, 0), drawBackround);
        }

        public void RenderLine(PointF3D startPosition, PointF3D endPosition, Color color, float width, bool stipple)
        {
            // Two endpoints of three floats each.
            float[] vertices = new float[2 * 3];

            vertices[0] = startPosition.X;
            vertices[1] = startPosition.Y;
            vertices[2] = startPosition.Z;

            vertices[3] = endPosition.X;
            vertices[4] = endPosition.Y;
            vertices[5] = endPosition.Z;

            // Stipple is switched on only for this call and switched off afterwards, so that the
            // dashed state never reaches later draws; the grids request it and the axis lines do
            // not.
            if (stipple)
            {
                NativeMethods.glEnable(GL_LINE_STIPPLE);
            }

            NativeMethods.glLineWidth(width);
            // System.Drawing channels are bytes from 0 to 255, while glColor4f takes values from 0
            // to 1; for example, 128 becomes about 0.502.
            NativeMethods.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);

            // The shared VBO is resized to the float count of this draw before loading, because
            // every render call reuses the same buffer.
            VBO.Reallocate(vertices.Length);
            VBO.LoadVertices(vertices, 3, 0);

            VBO.Render(GLPrimitiveType.LINES);

            if (stipple)
            {
                NativeMethods.glDisable(GL_LINE_STIPPLE);
            }
        }

        /*! \brief Render an arbitrary vector (as a line, one-way or bidirectional, 
         * with an arrow tip).
		 *
		 * \param startPosition The position of the start (tail) of the vector within 
         * the 3D frame of the graphics item.
		 *
		 * \param vector The vector itself.
		 *
		 * \param color The color that the vector will be rendered as.
		 *
		 * \param width The line width to render the vector with.
		 *
		 * \param bidirectional If true, the vector is centered on startPosition and 
         * extends both along the vector and backwards (a line through startPosition, 
         * basically), and no arrow tip is drawn. If false, it extends directly from
         * startPosition (with magnitude `vector`).
		 *
		 * \param arrowTipSize Scale of the arrow tip.
		 */
        public void RenderVector(PointF3D startPosition, PointF3D vector, Color color, float width,
            bool bidirectional, float arrowTipSize)
        {
            // A zero vector has no direction to normalise and nothing to draw, so it returns
            // before the normalise step would divide by zero.
            if (vector.X == 0.0f && vector.Y == 0.0f && vector.Z == 0.0f)
            {
                return;
            }

            PointF3D endPosition = startPosition + vector;
            PointF3D lineStart;

            // Bidirectional lines run from start − vector to start + vector, so they are twice as
            // long and centred on startPosition.
            if (bidirectional) { lineStart = startPosition - vector; }
            else { lineStart = startPosition; }

            RenderLine(lineStart, endPosition, color, width, false);

            if (!bidirectional)
            {
                // The tip is modelled around the origin and moved to the line's end by the
                // position offset. With invariant scale, arrowTipSize controls its size
                // independently of zoom.
                m_shader.SetUniformVector3f(GLShaderDefs.PositionOffsetUniform, endPosition.X, endPosition.Y, endPosition.Z);
                m_shader.SetUniformFloat(GLShaderDefs.ModelScaleUniform, arrowTipSize);
                m_shader.SetUniformBool(GLShaderDefs.InvariantScaleUniform, true);

                // Indices for the arrow tip (a pyramid with its tip at vertex 0)
                uint[] indices = {
                    1, 3, 4, 
                    4, 3, 2, 
                    1, 4, 0, 
                    3, 1, 0, 
                    2, 3, 0, 
                    4, 2, 0
                };

                // Create coordinates
                var direction = vector.Normalize();
                // The apex lies 3 units along the direction, and the base corners lie 1 unit from
                // the axis. Before scaling, the tip is therefore three times as long as its
                // half-width.
                var t = direction * 3;
                PointF3D d1;
                // The helper vector is chosen so that it is never nearly parallel to the
                // direction. Both candidates dot to zero with it: (-z,0,x)·(x,y,z) = 0 and
                // (0,-z,y)·(x,y,z) = 0. When |x| ≤ 0.2, y and z together have length at least
                // about 0.98, so the second candidate does not collapse.
                if (Math.Abs(direction.X) > 0.2f)
                {
                    d1 = new PointF3D(-direction.Z, 0f, direction.X).Normalize();
                }
                else
                {
                    d1 = new PointF3D(0f, -direction.Z, direction.Y).Normalize();
                }
                var d2 = direction * d1;

                // Vertex 0 is the apex, and vertices 1 to 4 are the base corners at ±d1 and ±d2.
                // The first two index triples close the base, and the other four form the sides
                // meeting at the apex.
                var vertices = new float[]
                {
                    t.X, t.Y, t.Z, 
                    d1.X, d1.Y, d1.Z, 
                    -d1.X, -d1.Y, -d1.Z, 
                    d2.X, d2.Y, d2.Z, 
                    -d2.X, -d2.Y, -d2.Z
                };

                // Render via VBOs with indexed triangles
                VBO.Reallocate(vertices.Length);
                VBO.LoadVertices(vertices, 3, 0);
                EBO.LoadIndices(indices);
                VBO.Activate();
                EBO.Render(GLPrimitiveType.TRIANGLES);
                VBO.Deactivate();

                // The offset, scale and invariant flag are shader state that persists, so they are
                // reset to neutral values. Otherwise every later draw would be shifted and scaled
                // to the tip.
                m_shader.SetUniformVector3f(GLShaderDefs.PositionOffsetUniform, 0.0f, 0.0f, 0.0f);
                m_shader.SetUniformFloat(GLShaderDefs.ModelScaleUniform, 1.0f);
                m_shader.SetUniformBool(GLShaderDefs.InvariantScaleUniform, false);
            }
        }

        public void RenderInvariantCross(PointF3D position, float size, float width, Color color)
        {
            // Three unit segments along X, Y and Z, each centred on the origin, which the uniforms
            // below move to the position and scale by size.
            float[] vertices =
            {
                -1.0f, 0.0f, 0.0f,
                1.0f, 0.0f, 0.0f,
                0.0f, -1.0f, 0.0f,
                0.0f, 1.0f, 0.0f,
                0.0f, 0.0f, -1.0f,
                0.0f, 0.0f, 1.0f,
            };

            m_shader.SetUniformVector3f(GLShaderDefs.PositionOffsetUniform, position.X, position.Y, position.Z);
            m_shader.SetUniformFloat(GLShaderDefs.ModelScaleUniform, size);
            // Invariant scale keeps the cross the same size on screen regardless of zoom.
            m_shader.SetUniformBool(GLShaderDefs.InvariantScaleUniform, true);

            NativeMethods.glLineWidth(width);
            NativeMethods.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);

            VBO.Reallocate(vertices.Length);
            VBO.LoadVertices(vertices, 3, 0);

            VBO.Render(GLPrimitiveType.LINES);

            // The neutral offset and scale are restored for the same reason as after the arrow
            // tip.
            m_shader.SetUniformVector3f(GLShaderDefs.PositionOffsetUniform, 0.0f, 0.0f, 0.0f);
            m_shader.SetUniformFloat(GLShaderDefs.ModelScaleUniform, 1.0f);
            m_shader.SetUniformBool(GLShaderDefs.InvariantScaleUniform, false);
        }

        /*! \brief Render an axis-aligned 3D quad in OpenGL (specifically, the 
         * plane is the y-z plane).
		 *
		 * \param position The position of the corner of the quad (specifically, the
         * corner closest to the negative Y axis and negative Z axis).
         *
		 * \param height Y extent of the quad.
		 *
		 * \param depth Z extent of the quad.
		 *
		 * \param color The color to draw the quad with.
		 *
		 * \param reverseOrder If true, draw the vertices (and their triangles) in
         * backwards order (i.e. the normal of the quad will be reversed).
		 */
        public void RenderXAlignedOrthoQuad(PointF3D position, float height, float depth,
            Color color, bool reverseOrder)
        {
            float[] vertices;

            // reverseOrder swaps the second and third strip vertices, which flips the winding of
            // both triangles. Back-face culling is enabled in Init, so this decides which side of
            // the quad is visible.
            if (reverseOrder)
            {
                vertices = new float[]
                {
                    position.X, position.Y, position.Z,
                    position.X, position.Y, position.Z + depth,
                    position.X, position.Y + height, position.Z,
                    position.X, position.Y + height, position.Z + depth
                };
            }
            else
            {
                vertices = new float[]
                {
                    position.X, position.Y, position.Z,
                    position.X, position.Y + height, position.Z,
                    position.X, position.Y, position.Z + depth,
                    position.X, position.Y + height, position.Z + depth
                };
            }

            NativeMethods.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
            VBO.Reallocate(vertices.Length);
            VBO.LoadVertices(vertices, 3, 0);
            VBO.Render(GLPrimitiveType.TRIANGLE_STRIP);
        }

        /*! \brief Render an axis-aligned 3D quad in OpenGL (specifically, the 
         * plane is the x-z plane).
         *
		 * \param position The position of the corner of the quad (specifically, the
         * corner closest to the negative X axis and negative Z axis).
		 *
		 * \param width X extent of the quad.
		 *
		 * \param depth Z extent of the quad.
		 *
		 * \param color The color to draw the quad with.
		 *
		 * \param reverseOrder If true, draw the vertices (and their triangles) in
         * backwards order (i.e. the normal of the quad will be reversed).
		 */
        public void RenderYAlignedOrthoQuad(PointF3D position, float width, float depth,
            Color color, bool reverseOrder)
        {
            float[] vertices;

            // The swap of the second and third vertices has the same winding effect as in the
            // X-aligned quad; note that here the reversed branch lists X before Z.
            if (reverseOrder)
            {
                vertices = new float[]
                {
                    position.X, position.Y, position.Z,
                    position.X + width, position.Y, position.Z,
                    position.X, position.Y, position.Z + depth,
                    position.X + width, position.Y, position.Z + depth
                };
            }
            else
            {
                vertices = new float[]
                {
                    position.X, position.Y, position.Z,
                    position.X, position.Y, position.Z + depth,
                    position.X + width, position.Y, position.Z,
                    position.X + width, position.Y, position.Z + depth
                };
            }

            NativeMethods.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
            VBO.Reallocate(vertices.Length);
            VBO.LoadVertices(vertices, 3, 0);
            VBO.Render(GLPrimitiveType.TRIANGLE_STRIP);
        }

        /*! \brief Render an axis-aligned 3D quad in OpenGL (specifically, the 
         * plane is the x-y plane).
         *
		 * \param position The position of the corner of the quad (specifically, the
         * corner closest to the negative X axis and negative Y axis).
		 *
		 * \param width X extent of the quad.
		 *
		 * \param height Y extent of the quad.
		 *
		 * \param color The color to draw the quad with.
		 *
		 * \param reverseOrder If true, draw the vertices (and their triangles) in
         * backwards order (i.e. the normal of the quad will be reversed).
		 */
        public void RenderZAlignedOrthoQuad(PointF3D position, float width, float height,
            Color color, bool reverseOrder)
        {
            float[] vertices;

            // The swap of the second and third vertices has the same winding effect as in the
            // other aligned quads.
            if (reverseOrder)
            {
                vertices = new float[]
                {
                    position.X, position.Y, position.Z,
                    position.X, position.Y + height, position.Z,
                    position.X + width, position.Y, position.Z,
                    position.X + width, position.Y + height, position.Z
                };
            }
            else
            {
                vertices = new float[]
                {
                    position.X, position.Y, position.Z,
                    position.X + width, position.Y, position.Z,
                    position.X, position.Y + height, position.Z,
                    position.X + width, position.Y + height, position.Z
                };
            }

            NativeMethods.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
            VBO.Reallocate(vertices.Length);
            VBO.LoadVertices(vertices, 3, 0);
            VBO.Render(GLPrimitiveType.TRIANGLE_STRIP);
        }

        /*! \brief Render a grid in the y-z plane.
		 *
		 * \param position Position of the grid's origin. The cut lines start at this
		 * position and extend along yLength and zLength.
		 *
		 * \param box The grid as an RectangleF3D object. Its origin and sizes determine
		 * where the cuts in Y and Z are placed.
		 *
		 * \param yLength Length of Y.
		 *
		 * \param yCuts Number of cuts in Y.
		 *
		 * \param zLength Length of Z.
		 *
		 * \param zCuts Number of cuts in Z.
		 *
		 * \param color Color to render the grid's lines with.
		 *
		 * \param width Line width to use.
		 *
		 * \param omitCutsNearZero Omit cuts that lie in the "interesting region" near zero,
		 * i.e. [-0.1 * yLength, 0.1 * yLength] in Y and [-0.1 * zLength, 0.1 * zLength] in Z.
		 */
        public void RenderXAlignedGrid(PointF3D position, RectangleF3D box, float yLength,
            int yCuts, float zLength, int zCuts, Color color, float width,
            bool omitCutsNearZero)
        {
            if (yCuts > 0)
            {
                // The loop runs i from 0 to yCuts inclusive, so yCuts + 1 lines are drawn,
                // including both edges of the box. For example, box.Y = 0, SizeY = 10 and yCuts =
                // 5 give lines at 0, 2, 4, 6, 8 and 10.
                float dy = box.SizeY / yCuts;

                for (int i = 0; i <= yCuts; ++i)
                {
                    float y = box.Y + i * dy;
                    // The omission region is measured from zero, not from box.Y. With yLength =
                    // 10, any line with |y| ≤ 1 is skipped, so in the example above only y = 0 is
                    // dropped.
                    if
                    (!omitCutsNearZero ||
                     !(y >= -0.1f * yLength && y <= +0.1f * yLength))
                    {
                        var end = new PointF3D(position.X, y, position.Z + zLength);
                        var start = new PointF3D(position.X, y, position.Z);
                        RenderLine(start, end, color, width, true);
                    }
                }
            }

            if (zCuts > 0)
            {
                // This works the same way as the Y cuts: zCuts + 1 lines, spread over box.SizeZ
                // and starting at box.Z.
                float dz = box.SizeZ / zCuts;

                for (int i = 0; i <= zCuts; ++i)
                {
                    float z = box.Z + i * dz;
                    if
                    (!omitCutsNearZero ||
                     !(z >= -0.1f * zLength && z <= +0.1f * zLength))
                    {
                        var end = new PointF3D(position.X, position.Y + yLength, z);
                        var start = new PointF3D(position.X, position.Y, z);
                        RenderLine(start, end, color, width, true);
                    }
                }
            }
        }

        /*! \brief Render a grid in the x-z plane.
		 *
		 * See RenderXAlignedGrid for the usage of this function, with X taking the
		 * place of Y.
		 */
        public void RenderYAlignedGrid(PointF3D position, RectangleF3D box, float xLength, int xCuts,
            float zLength, int zCuts, Color color, float width,
            bool omitCutsNearZero)
        {
            if (xCuts > 0)
            {
                // This works like the X-aligned grid, with X in place of Y: xCuts + 1 lines from
                // box.X, each spanning zLength.
                float dx = box.SizeX / xCuts;

                for (int i = 0; i <= xCuts; ++i)
                {
                    float x = box.X + i * dx;
                    if
                    (!omitCutsNearZero ||
                     !(x >= -0.1f * xLength && x <= +0.1f * xLength))
                    {
                        PointF3D end = new PointF3D(x, position.Y, position.Z + zLength);
                        PointF3D start = new PointF3D(x, position.Y, position.Z);
                        RenderLine(start, end, color, width, true);
                    }
                }
            }

            if (zCuts > 0)
            {
                float dz = box.SizeZ / zCuts;

                for (int i = 0; i <= zCuts; ++i)
                {
                    float z = box.Z + i * dz;
                    if
                    (!omitCutsNearZero ||
                     !(z >= -0.1f * zLength && z <= +0.1f * zLength))
                    {
                        PointF3D end = new PointF3D(position.X + xLength, position.Y, z);
                        PointF3D start = new PointF3D(position.X, position.Y, z);
                        RenderLine(start, end, color, width, true);
                    }
                }
            }
        }

        /*! \brief Render a grid in the x-y plane.
		 *
		 * \param position Position of the grid's origin. The cut lines start at this
		 * position and extend along xLength and yLength.
		 *
		 * \param box The grid as an RectangleF3D object. Its origin and sizes determine
		 * where the cuts in X and Y are placed.
		 *
		 * \param xLength Length of X.
		 *
		 * \param xCuts Number of cuts in X.
		 *
		 * \param yLength Length of Y.
		 *
		 * \param yCuts Number of cuts in Y.
		 *
		 * \param color Color to render the grid's lines with.
		 *
		 * \param width Line width to use.
		 *
		 * \param omitCutsNearZero Omit cuts that lie in the "interesting region" near zero,
		 * i.e. [-0.1 * xLength, 0.1 * xLength] in X and [-0.1 * yLength, 0.1 * yLength] in Y.
		 */
        public void RenderZAlignedGrid(PointF3D position, RectangleF3D box, float xLength, int xCuts,
            float yLength, int yCuts, Color color, float width,
            bool omitCutsNearZero)
        {
            if (xCuts > 0)
            {
                // This works like the X-aligned grid, in the x-y plane: xCuts + 1 lines from
                // box.X, each spanning yLength.
                float dx = box.SizeX / xCuts;

                for (int i = 0; i <= xCuts; ++i)
                {
                    float x = box.X + i * dx;
                    if
                    (!omitCutsNearZero ||
                     !(x >= -0.1f * xLength && x <= +0.1f * xLength))
                    {
                        PointF3D end = new PointF3D(x, position.Y + yLength, position.Z);
                        PointF3D start = new PointF3D(x, position.Y, position.Z);
                        RenderLine(start, end, color, width, true);
                    }
                }
            }

            if (yCuts > 0)
            {
                float dy = box.SizeY / yCuts;

                for (int i = 0; i <= yCuts; ++i)
                {
                    float y = box.Y + i * dy;
                    if
                    (!omitCutsNearZero ||
                     !(y >= -0.1f * yLength && y <= +0.1f * yLength))
                    {
                        PointF3D end = new PointF3D(position.X + xLength, y, position.Z);
                        PointF3D start = new PointF3D(position.X, y, position.Z);
                        RenderLine(start, end, color, width, true);
                    }
                }
            }
        }

        /*! \brief Render a labeled axis line
		 *
		 * \param lineStartPosition The position, in world coordinates, of the start of the 
         * main axis line.
		 *
		 * \param lineLength The length of the main axis line.
		 *
		 * \param textAreaStartPosition The position, in world coordinates, of the start of 
         * the text labels along the main axis line.
		 *
		 * \param textAreaLength The length of the text along the main axis line.
		 * 
		 * \param direction The direction vector of the main axis line.
		 *
		 * \param cuts Number of cut lines from the main axis to render. Includes the cut at 
         * 0.0f (start of the axis).
		 *
		 * \param lineColor Color for the main axis line.
		 *
		 * \param lineWidth Width for the main axis line.
		 *
		 * \param textColor Color for the axis cut labels.
		 *
		 * \param textFont Font for the axis cut labels.
		 *
		 * \param axisName String containing the name of the axis.
		 *
		 * \param axisNameColor Color for the axis name.
		 *
		 * \param nameIsAtStart Should the axis name be rendered at the start (true) or the end
		 * (false) of the axis?
		 *
		 * \param omitCutsNearZero Omit labels whose projections onto the direction lie
		 * within [-0.1 * lineLength, 0.1 * lineLength] in every axis.
		 *
		 * \param labelValueMultiplier Multiplier to apply to axis values when displaying them;
		 * e.g. use 1000.0f if the numbers you have are in meters and you want to see millimeters.
		 *
		 * \param labelFormat .NET formatting string for axis cut labels, e.g. "F0" for no decimal
		 * points, etc.
		 */
        public void RenderLabeledAxisLine(PointF3D lineStartPosition, float lineLength,
            PointF3D textAreaStartPosition, float textAreaLength, PointF3D direction,
            int cuts, Color lineColor, float lineWidth, Color textColor, Font textFont,
            string axisName, Color axisNameColor, bool nameIsAtStart,
            bool omitCutsNearZero, float labelValueMultiplier, string labelFormat)
        {
            // The main line is always drawn. Labels and the axis name are drawn only when there is
            // at least one cut and labels are not hidden.
            PointF3D lineStep = direction * lineLength;
            PointF3D lineEndPosition = lineStartPosition + lineStep;
            RenderLine(lineStartPosition, lineEndPosition, lineColor, lineWidth, false);

            if (cuts > 0 && !m_hideLabels)
            {
                // Labels are spread over the text area rather than along the line, giving cuts + 1
                // labels that include both ends.
                float labelStep = textAreaLength / cuts;
                // The omission limit comes from lineLength, not textAreaLength. For example,
                // lineLength = 5 gives a limit of 0.5.
                float limit = lineLength * 0.1f;

                for (int i = 0; i <= cuts; ++i)
                {
                    PointF3D tickStep = direction * labelStep * i;
                    PointF3D textPosition = textAreaStartPosition + tickStep;

                    // Each component of the label position is weighted by the direction, so their
                    // sum is the dot product, i.e. the position along the axis.
                    double projectedX = (double)textPosition.X * direction.X;
                    double projectedY = (double)textPosition.Y * direction.Y;
                    double projectedZ = (double)textPosition.Z * direction.Z;

                    if (omitCutsNearZero)
                    {
                        // A label is skipped only when all three weighted components fall within
                        // the limit, not when just one does.
                        var xInside = projectedX >= -limit && projectedX <= limit;
                        var yInside = projectedY >= -limit && projectedY <= limit;
                        var zInside = projectedZ >= -limit && projectedZ <= limit;

                        // Look for ticks (labels) that fall within an "interesting region" of the axis
                        var thisCutIsInTheInterestingRegion = xInside && yInside && zInside;
                        if(thisCutIsInTheInterestingRegion)
                        {
                            continue;
                        }
                    }

                    // Worked example: direction (1,0,0), textPosition.X = 0.25, multiplier 1000
                    // and format "F0" give the label "250".
                    float value = (float)((projectedY + projectedX + projectedZ) * labelValueMultiplier);
                    RenderText(textPosition, textColor, textFont, value.ToString(labelFormat));
                }

                // The name uses the label font and a TopRight anchor at the chosen end of the main
                // line.
                if (nameIsAtStart)
                {
                    RenderText(lineStartPosition, axisNameColor, textFont, axisName, TextAnchorType.TopRight);
                }
                else
                {
                    RenderText(lineEndPosition, axisNameColor, textFont, axisName, TextAnchorType.TopRight);
                }
            }
        }

        /*! \brief Render a 3D sphere.
		 *
		 * \param center Center of the sphere.
		 *
         * \param color Color for the sphere.
         *
		 * \param radius Radius of the sphere.
		 *
		 * \param longitudeResolution Degree of longitudinal faceting, i.e. how many divisions.
		 *
		 * \param latitudeResolution Degree of Latitudinal faceting, i.e. how many divisions.
		 */
        public void RenderSphere(PointF3D center, Color color, float radius,
            int longitudeResolution, int latitudeResolution)
        {
            // Each patch becomes two triangles of three vertices with three floats, i.e. 18
            // floats. For example, 16 × 8 patches need 2304 floats.
            float[] vertices = new float[longitudeResolution * latitudeResolution * 18];
            int offset = 0;

            double longitudeRadIncrement = 2.0 * Math.PI / longitudeResolution;
            // Latitude spans 0 to π, from pole to pole, while longitude spans the full 2π.
            double latitudeRadIncrement = Math.PI / latitudeResolution;
            const double longitudeRadOffset = 0.0;
            const double latitudeRadOffset = 0.0;

            for (int i = 0; i < longitudeResolution; ++i)
            {
                double longitude1 = i * longitudeRadIncrement + longitudeRadOffset;
                // The last column uses exactly 2π instead of an accumulated product, so the seam
                // meets the first column without a rounding gap.
                double longitude2 = (i + 1 == longitudeResolution) ? 2.0 * Math.PI : (i + 1) * longitudeRadIncrement + longitudeRadOffset;

                for (int j = 0; j < latitudeResolution; ++j)
                {
                    double latitude1 = j * latitudeRadIncrement + latitudeRadOffset;
                    // Likewise, the last row ends exactly at π so that the bottom pole closes.
                    double latitude2 = (j + 1 == latitudeResolution) ? Math.PI : (j + 1) * latitudeRadIncrement + latitudeRadOffset;
                    
                    var p0 = GetSpherePoint(center, radius, (float)longitude1, (float)latitude1);
                    var p1 = GetSpherePoint(center, radius, (float)longitude1, (float)latitude2);
                    var p2 = GetSpherePoint(center, radius, (float)longitude2, (float)latitude1);
                    var p3 = GetSpherePoint(center, radius, (float)longitude2, (float)latitude2);
                    
                    // The order p0, p2, p1 and then p3, p1, p2 gives both triangles the same
                    // winding, which matters because back-face culling stays on for spheres.
                    vertices[offset + 0] = p0.X;
                    vertices[offset + 1] = p0.Y;
                    vertices[offset + 2] = p0.Z;

                    vertices[offset + 3] = p2.X;
                    vertices[offset + 4] = p2.Y;
                    vertices[offset + 5] = p2.Z;

                    vertices[offset + 6] = p1.X;
                    vertices[offset + 7] = p1.Y;
                    vertices[offset + 8] = p1.Z;

                    vertices[offset + 9] = p3.X;
                    vertices[offset + 10] = p3.Y;
                    vertices[offset + 11] = p3.Z;

                    vertices[offset + 12] = p1.X;
                    vertices[offset + 13] = p1.Y;
                    vertices[offset + 14] = p1.Z;

                    vertices[offset + 15] = p2.X;
                    vertices[offset + 16] = p2.Y;
                    vertices[offset + 17] = p2.Z;

                    offset += 18;
                }
            }

            NativeMethods.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);

            VBO.Reallocate(vertices.Length);
            VBO.LoadVertices(vertices, 3, 0);
            VBO.Render(GLPrimitiveType.TRIANGLES);
        }

        /*! \brief Render a 3D cylinder/tube.
		 *
		 * \param center Center of the cylinder.
		 *
		 * \param orientation A vector giving the orientation of the cylinder's
		 * major axis.
		 *
		 * \param color What color to render the cylinder with.
		 *
		 * \param radius Radius of the cylinder.
		 *
		 * \param height Height of the cylinder.
		 *
		 * \param resolution Resolution of the cylinder (how many sides it should have,
		 * or how hi-res an approximation to a cylinder it will be).
		 */
        public void RenderCylinder(PointF3D center, PointF3D orientation, Color color,
            float radius, float height, int resolution)
        {
            // Degenerate sizes or no sides draw nothing.
            if (radius <= 0.0f || height <= 0.0f || resolution <= 0)
            {
                return;
            }

            // Each step around the tube stores one bottom and one top vertex, so resolution × 2 ×
            // 3 floats.
            float[] vertices = new float[resolution * 2 * 3];
            float rads = 0.0f;
            float halfHeight = height * 0.5f;
            // The step divides by resolution − 1 so that the final pair lands on 2π and closes the
            // strip. For example, resolution 5 gives steps of π/2 at 0, π/2, π, 3π/2 and 2π.
            float incrementAngle = (float)((2.0 * Math.PI) / (resolution - 1));

            // Cap points are generated around the Y axis, so Y is the orientation from which the
            // tube is rotated.
            PointF3D defaultOrientation = new PointF3D(0.0f, 1.0f, 0.0f);
            float angleBetweenDefaultAndOrientation = PointF3D.ComputeAngleBetweenVectors(defaultOrientation, orientation);
            PointF3D axisOfRotation = defaultOrientation * orientation;
            ManagedMatrix rotation = new ManagedMatrix(4);
            ManagedMatrix translation = new ManagedMatrix(4);
         
            // A zero-length axis means the two vectors are parallel, leaving no defined rotation
            // axis, so no rotation is loaded.
            if (axisOfRotation.Length > 0.0f)
            {
                // The angle is in radians; multiplying by 180/π, about 57.2958, turns it into
                // degrees, so that π/2 becomes 90.
                rotation.LoadRotation(axisOfRotation, (float)(angleBetweenDefaultAndOrientation * 57.29577951308232));
            }

            translation.LoadTranslation(center.X, center.Y, center.Z);

            /* 
             * See GetCylinderCapPoint for the creation of the cap
             * points. We need to rotate them so that they follow
             * the orientation we were given.
             */

            for (int i = 0, offset = 2 * 3; i < resolution; ++i, offset += 6)
            {
                // Bottom and top points at the same angle alternate, so TRIANGLE_STRIP builds the
                // side wall.
                var P1 = GetCylinderCapPoint(radius, rads, -halfHeight);
                var P2 = GetCylinderCapPoint(radius, rads, halfHeight);

                // Rotate
                var P1R = rotation.Transform(P1);
                var P2R = rotation.Transform(P2);

                // Translate
                var P1T = translation.Transform(P1R);
                var P2T = translation.Transform(P2R);

                vertices[offset - 2 * 3 + 0] = P1T.X;
                vertices[offset - 2 * 3 + 1] = P1T.Y;
                vertices[offset - 2 * 3 + 2] = P1T.Z;

                vertices[offset - 2 * 3 + 3] = P2T.X;
                vertices[offset - 2 * 3 + 4] = P2T.Y;
                vertices[offset - 2 * 3 + 5] = P2T.Z;

                rads = incrementAngle + rads;
            }

            NativeMethods.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
            // Culling is turned off so that the inside of the open tube stays visible, then turned
            // back on because Init leaves it enabled for everything else.
            NativeMethods.glDisable(GL_CULL_FACE);
            VBO.Reallocate(vertices.Length);
            VBO.LoadVertices(vertices, 3, 0);
            VBO.Render(GLPrimitiveType.TRIANGLE_STRIP);
            NativeMethods.glEnable(GL_CULL_FACE);
        }

        /*! \brief Render a point cloud.
		 *
		 * \param positions C-# array of positions for the point cloud.
		 *
		 * \param color Color for the point cloud.
		 *
		 * \param pointSize Size, in OpenGL pixels, of the point cloud.
		 */
        public void RenderPointCloud(float[] positions, Color color, float pointSize)
        {
            // A null array draws nothing, and an empty one returns before any validation.
            if (positions != null)
            {
                if (positions.Length == 0)
                {
                    return;
                }

                // Positions are packed as x, y, z triples.
                if (positions.Length % 3 != 0)
                {
                    throw new ArgumentException("positions->Length % 3 != 0");
                }

                // A point size of zero or less is rejected as invalid input.
                if (pointSize <= 0.0f)
                {
                    throw new ArgumentException("pointSize <= 0.0f");
                }

                NativeMethods.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
                NativeMethods.glPointSize(pointSize);

                VBO.Reallocate(positions.Length);
                VBO.LoadVertices(positions, 3, 0);

                VBO.Render(GLPrimitiveType.POINTS);
            }
        }

        /*! \brief Render a valued point cloud.
		 *
		 * \param positions C-# array of positions for the point cloud.
		 *
		 * \param values C-# array of values for the point cloud. Length should be positions.Length / 3.
		 *
		 * \param pointSize Size, in OpenGL pixels, of the point cloud.
         *
         * \note Color comes from the currently active color scale.
		 */
        public void RenderValuedPointCloud(float[] positions, float[] values, float pointSize)
        {
            if (positions != null)
            {
                if (positions.Length == 0)
                {
                    return;
                }

                if (positions.Length % 3 != 0)
                {
                    throw new ArgumentException("positions->Length % 3 != 0");
                }

                if (positions.Length / 3 != values.Length)
                {
                    throw new ArgumentException("positions->Length / 3 != values->Length");
                }

                if (pointSize <= 0.0f)
                {
                    throw new ArgumentException("pointSize <= 0.0f");
                }

                NativeMethods.glPointSize(pointSize);
                // Colours come from the scale through the value attribute, and opacity is forced
                // for points. Both flags are cleared after the draw so that later items use plain
                // colour again.
                m_shader.SetUniformBool(GLShaderDefs.MapColorUniform, true);
                m_shader.SetUniformBool(GLShaderDefs.ForceOpacityUniform, true);

                uint valueIndex = m_shader.GetAttributeLocation(GLShaderDefs.ValueAttribute);

                // The buffer holds the positions first and then the values, which start at offset
                // positions.Length. For example, 4 points give 12 position floats, with values at
                // 12 to 15.
                VBO.Reallocate(positions.Length + values.Length);
                VBO.LoadVertices(positions, 3, 0);
                VBO.LoadVertexAttribs(values, 1, positions.Length, valueIndex);

                VBO.Render(GLPrimitiveType.POINTS);

                m_shader.SetUniformBool(GLShaderDefs.MapColorUniform, false);
                m_shader.SetUniformBool(GLShaderDefs.ForceOpacityUniform, false);
            }
        }

        /*! \brief Render a list of positions as triangles.
		 *
		 * \param positions Array of positions, should be multiple of 3.
		 *
		 * \param indices Array of indices.
		 *
		 * \param color Color to render geometry with.
		 *
		 * \param renderAsMesh If true, render each triangle as a mesh rather than a solid.
		 */
        public void RenderTriangles(float[] positions, uint[] indices, Color color,
            bool renderAsMesh)
        {
            // Empty positions or indices draw nothing and leave the GL state untouched.
            if (positions.Length == 0 || indices.Length == 0)
            {
                return;
            }

            NativeMethods.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
            // Culling is disabled so that both faces of open meshes show; it is re-enabled after
            // the draw.
            NativeMethods.glDisable(GL_CULL_FACE);

            if (renderAsMesh)
            {
                // Wireframe mode draws the triangle edges as thin lines; polygon mode is restored
                // to fill afterwards so that later solids are not drawn as wireframes.
                NativeMethods.glLineWidth(0.5f);
                NativeMethods.glPolygonMode(GL_FRONT_AND_BACK, GL_LINE);
            }

            VBO.Reallocate(positions.Length);
            VBO.LoadVertices(positions, 3, 0);

            EBO.LoadIndices(indices);
            VBO.Activate();
            EBO.Render(GLPrimitiveType.TRIANGLES);
            VBO.Deactivate();

            NativeMethods.glEnable(GL_CULL_FACE);

            if (renderAsMesh)
            {
                NativeMethods.glPolygonMode(GL_FRONT_AND_BACK, GL_FILL);
            }
        }

        /*! \brief Render a list of positions as textured triangles.
		 *
		 * \param positions Array of positions.
		 *
		 * \param texCoords Array of texture coordinates.
		 *
		 * \param indexGroups Array of index groups -- e.g. a C-# array containing
		 * two arrays of indices. Index groups are used to group textures with indices.
		 *
		 * \param textures Array of OpenGL texture objects to apply to each indexGroup (these
		 * should be stored outside of the index loop, as loading a texture can be costly)
		 * of indexGroups. So if indexGroups->Length == 2, textures->Length should also be 2,
		 * and positions will be indexed with 'the first group of indices' using textures[0],
		 * and the second group of indices with textures[1].
		 */
        public void RenderTexturedTriangles(float[] positions, float[] texCoords,
            uint[][] indexGroups, uint[] textures)
        {
            if (positions.Length == 0)
            {
                return;
            }

            if (indexGroups.Length == 0)
            {
                return;
            }

            // Each vertex needs two texture coordinates (u, v). The check uses integer division,
            // so odd extra floats are not detected.
            if (positions.Length / 3 != texCoords.Length / 2)
            {
                throw new ArgumentException("positions->Length / 3 != texCoords->Length / 2");
            }

            if (indexGroups.Length != textures.Length)
            {
                throw new ArgumentException("indexGroups->Length != textures->Length");
            }

            // Texture mapping stays on for all groups and is cleared at the end so later draws are
            // untextured.
            m_shader.SetUniformBool(GLShaderDefs.MapTextureUniform, true);

            NativeMethods.glDisable(GL_CULL_FACE);

            VBO.Reallocate(positions.Length + texCoords.Length);
            VBO.LoadVertices(positions, 3, 0);
            // Texture coordinates are stored directly after the positions, at offset
            // positions.Length.
            VBO.LoadTextureCoords(texCoords, positions.Length);
            // The vertex buffer is activated once and shared by every index group; only the
            // indices and texture change per group.
            VBO.Activate();

            for (int i = 0; i < indexGroups.Length; ++i)
            {
                var indices = indexGroups[i];
                // Empty groups are skipped, while their textures are still matched by position in
                // the array.
                if (indices.Length == 0)
                {
                    continue;
                }
                var texture = textures[i];
                // Each group's texture goes to unit 0, leaving unit 1 for the colour scale.
                m_shader.SetUniformSampler2D(GLShaderDefs.ImageUniform, texture, 0);
                EBO.LoadIndices(indices);
                EBO.Render(GLPrimitiveType.TRIANGLES);
            }

            VBO.Deactivate();

            NativeMethods.glEnable(GL_CULL_FACE);

            m_shader.SetUniformBool(GLShaderDefs.MapTextureUniform, false);
        }

        /*! \brief Render a list of textured positions as an index group.
		 *
		 * \param positions Array of positions, should be multiple of 3.
		 *
		 * \param texCoords Array of texture coordinates.
		 *
		 * \param indices Array of indices to relate positions with each other
		 * to form triangles.
		 *
		 * \param texture OpenGL texture object to apply to whole index group.
		 */
        public void RenderTexturedTriangles(float[] positions, float[] texCoords,
            uint[] indices, uint texture)
        {
            // This wrapper also returns on empty indices, whereas the array version skips empty
            // groups.
            if (positions.Length == 0 || indices.Length == 0)
            {
                return;
            }

            // A single group with a single texture reuses the multi-group path.
            var indexGroups = new uint[][]{indices};
            var textures = new uint[]{texture};
            RenderTexturedTriangles(positions, texCoords, indexGroups, textures);
        }

        /*! \brief Render a list of valued points as triangles.
		 *
		 * \param positions Array of positions for the triangles to-be-rendered.
		 *
		 * \param values Values corresponding to the positions, for color rendering via
         * the current color scale. Length should be positions.Length / 3.
		 *
		 * \param indices Array of indices to relate values and positions with each
		 * other.
         *
         * \param forceOpacity Should the color-mapper be prevented from changing opacity?
		 *
		 * \param renderAsMesh Render the triangles as a mesh rather than separate
		 * surfaces.
		 */
        public void RenderValuedTriangles(float[] positions, float[] values, uint[] indices,
            bool forceOpacity, bool renderAsMesh)
        {
            if (positions.Length == 0 || indices.Length == 0)
            {
                return;
            }

            if (positions.Length / 3 != values.Length)
            {
                throw new ArgumentException("positions->Length / 3 != values->Length");
            }

            // ForceOpacity is set only when requested but always cleared at the end, so it never
            // leaks into later draws.
            if (forceOpacity)
            {
                m_shader.SetUniformBool(GLShaderDefs.ForceOpacityUniform, true);
            }

            m_shader.SetUniformBool(GLShaderDefs.MapColorUniform, true);
            NativeMethods.glDisable(GL_CULL_FACE);

            if (renderAsMesh)
            {
                NativeMethods.glLineWidth(0.5f);
                NativeMethods.glPolygonMode(GL_FRONT_AND_BACK, GL_LINE);
            }

            uint valueIndex = m_shader.GetAttributeLocation(GLShaderDefs.ValueAttribute);
            
            // The layout is positions, then one value per vertex starting at positions.Length.
            VBO.Reallocate(positions.Length + values.Length);
            VBO.LoadVertices(positions, 3, 0);
            VBO.LoadVertexAttribs(values, 1, positions.Length, valueIndex);
            
            EBO.LoadIndices(indices);
            VBO.Activate();
            EBO.Render(GLPrimitiveType.TRIANGLES);
            VBO.Deactivate();

            NativeMethods.glEnable(GL_CULL_FACE);

            if (renderAsMesh)
            {
                NativeMethods.glPolygonMode(GL_FRONT_AND_BACK, GL_FILL);
            }

            m_shader.SetUniformBool(GLShaderDefs.MapColorUniform, false);
            m_shader.SetUniformBool(GLShaderDefs.ForceOpacityUniform, false);
        }

        /*! \brief Render a list of valued point positions as textured index groups.
		 *
		 * \param positions Array of positions.
		 *
		 * \param texCoords Array of texture coordinates. Length should be positions.Length / 3 * 2.
		 *
		 * \param values Array of values. Length should be positions.Length / 3.
		 *
		 * \param indexGroups Array of index groups -- e.g. a C-# array containing
		 * two arrays of indices. Index groups are used to group textures with indices.
		 *
		 * \param textures Array of OpenGL texture objects to apply to each indexGroup (these
		 * should be stored outside of the index loop, as loading a texture can be costly)
		 * of indexGroups. So if indexGroups->Length == 2, textures->Length should also be 2,
		 * and positions will be indexed with 'the first group of indices' using textures[0],
		 * and the second group of indices with textures[1].
		 */
        public void RenderTexturedAndValuedTriangles(float[] positions,
            float[] texCoords, float[] values, uint[][] indexGroups, uint[] textures)
        {
            if (positions.Length == 0)
            {
                return;
            }

            if (indexGroups.Length == 0)
            {
                return;
            }
            
            // One vertex is three position floats, two texture-coordinate floats and one value.
            int numVertices = positions.Length / 3;
            if (numVertices != texCoords.Length / 2)
            {
                throw new ArgumentException("positions->Length / 3 != texCoords->Length / 2");
            }
            
            if (numVertices != values.Length)
            {
                throw new ArgumentException("positions->Length / 3 != values->Length");
            }
            
            if (indexGroups.Length != textures.Length)
            {
                throw new ArgumentException("indexGroups->Length != textures->Length");
            }

            m_shader.SetUniformBool(GLShaderDefs.MapTextureUniform, true);
            m_shader.SetUniformBool(GLShaderDefs.MapColorUniform, true);
            NativeMethods.glDisable(GL_CULL_FACE);

            uint valueIndex = m_shader.GetAttributeLocation(GLShaderDefs.ValueAttribute);
            
            // The layout is positions, then texture coordinates, then values. For example, 3
            // vertices give 9 + 6 + 3 = 18 floats, with texture coordinates at 9 and values at 15.
            VBO.Reallocate(positions.Length + texCoords.Length + values.Length);
            VBO.LoadVertices(positions, 3, 0);
            VBO.LoadTextureCoords(texCoords, positions.Length);
            VBO.LoadVertexAttribs(values, 1, positions.Length + texCoords.Length, valueIndex);
            VBO.Activate();

            for (int i = 0; i < indexGroups.Length; ++i)
            {
                var indices = indexGroups[i];
                if (indices.Length == 0)
                {
                    continue;
                }

                uint texture = textures[i];
                m_shader.SetUniformSampler2D(GLShaderDefs.ImageUniform, texture, 0);
                EBO.LoadIndices(indices);
                EBO.Render(GLPrimitiveType.TRIANGLES);
            }
            
            VBO.Deactivate();

            NativeMethods.glEnable(GL_CULL_FACE);

            m_shader.SetUniformBool(GLShaderDefs.MapTextureUniform, false);
            m_shader.SetUniformBool(GLShaderDefs.MapColorUniform, false);
        }

        /*! \brief Render a list of valued point positions as a textured index group.
		 *
		 * \param positions Array of positions.
		 *
		 * \param texCoords Array of texture coordinates. Length should be positions.Length / 3 * 2.
		 *
		 * \param values Array of values. Length should be positions.Length / 3.
		 *
		 * \param indices Array of indices, all using the same texture.
		 *
		 * \param texture OpenGL texture object to apply to whole index group.
		 */
        public void RenderTexturedAndValuedTriangles(float[] positions, float[] texCoords,
            float[] values, uint[] indices, uint texture)
        {
            // Empty indices draw nothing; otherwise the call is wrapped as a single group.
            if (positions.Length == 0 || indices.Length == 0)
            {
                return;
            }

            var indexGroups = new uint[][]{indices};
            var textures = new uint[]{texture};
            RenderTexturedAndValuedTriangles(positions, texCoords, values, indexGroups, textures);
        }

        // protected member functions -----------------------------------------

        protected sealed override void Init()
        {
            // Back faces are culled by default, and individual renderers switch this off only for
            // the length of their own draw.
            NativeMethods.glEnable(GL_CULL_FACE);
            NativeMethods.glCullFace(GL_BACK);

            // Polygon offset pushes filled polygons slightly back in depth (factor 1, units 2).
            // This lets lines drawn on top of surfaces, such as grids and axes, win the depth test
            // instead of flickering.
            NativeMethods.glEnable(GL_POLYGON_OFFSET_FILL);
            NativeMethods.glPolygonOffset(1.0f, 2.0f);

            m_shader = new ManagedShader();
            // The shader is compiled and activated before any uniform is set, because uniforms go
            // to the active program.
            m_shader.RecompileShader(GLShaderDefs.VertexShader, GLShaderDefs.FragmentShader);
            m_shader.ActivateShader();

            // A model scale of 1 is the neutral default that the tip and cross renderers restore
            // after use.
            m_shader.SetUniformFloat(GLShaderDefs.ModelScaleUniform, 1.0f);

            // The base initialisation runs last, after the GL state and the shader are ready.
            base.Init();
        }

        protected sealed override void Destroy()
        {
            base.Destroy();
            // The null-conditional call covers the case where Init never ran and no shader was
            // created.
            m_shader?.Dispose();
        }

        // private static functions -------------------------------------------

        private static PointF3D GetSpherePoint(PointF3D center, float radius, float longitude, float latitude)
        {
            return new PointF3D(
                (float)(Math.Sin(latitude) * Math.Cos(longitude) * radius + center.X),
                (float)(Math.Cos(latitude) * radius + center.Y),
                (float)(Math.Sin(latitude) * Math.Sin(longitude) * radius + center.Z)
                );
        }

        private static PointF3D GetCylinderCapPoint(float radius, float angle, float yPosition)
        {
            return new PointF3D(
                (float)Math.Cos(angle) * radius,
                yPosition,
                (float)Math.Sin(angle) * radius
                );
        }

        private void SetInvertColorsUniform()
        {
            // This is called through RunBlocking from InvertColors, so it runs on the GL thread.
            m_shader.SetUniformBool(GLShaderDefs.InvertColorUniform, m_invertColors);
        }

        private void ReleaseManagedResources()
        {
            ReleaseUnmanagedResources();
        }

        private void ReleaseUnmanagedResources()
        {
        }

        // Overrides of GLRenderingServiceBase --------------------------------

        [HandleProcessCorruptedStateExceptions]
        protected sealed override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The finally block makes sure the base class disposes even if releasing this
                // class's resources throws.
                try
                {
                    ReleaseManagedResources();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    ReleaseUnmanagedResources();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
