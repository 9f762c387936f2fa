using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using OpenGLCanvasBase;

namespace OpenGLCanvas3DLib
{
    public sealed partial class GLRenderingService3D
    {
        private const uint GL_TEXTURE_2D = 0x0DE1;
        private const uint GL_TEXTURE_MIN_FILTER = 0x2801;
        private const uint GL_TEXTURE_MAG_FILTER = 0x2800;
        private const int GL_NEAREST = 0x2600;
        private const int GL_RGBA = 0x1908;
        private const uint GL_BGRA = 0x80E1;
        private const uint GL_UNSIGNED_BYTE = 0x1401;
        private const uint GL_VIEWPORT = 0x0BA2;

        /*! \brief Render 2D text in 3D: the text is drawn screen-aligned, with the anchor's
         * corner of the text on the projected position, moved by offset pixels (X to the right,
         * Y up), over a box at alpha m_textBackgroundAlpha when drawBackround is set. The box is
         * black behind light text and white behind dark text.
         */
        public void RenderText(PointF3D position, Color color, Font font, string text,
            TextAnchorType anchor, SizeF offset, bool drawBackround)
        {
            PointF3D ndc = TransformPointToNDC(position);
            int[] viewport = new int[4];
            NativeMethods.glGetIntegerv(GL_VIEWPORT, viewport);

            Size size;
            using (var measureBitmap = new Bitmap(1, 1))
            using (var measure = Graphics.FromImage(measureBitmap))
            {
                size = Size.Ceiling(measure.MeasureString(text, font));
            }
            if (size.Width <= 0 || size.Height <= 0)
            {
                return;
            }

            // Window pixels with Y up, rounded so that the texels land on whole pixels.
            float x = (float)Math.Round(viewport[0] + (ndc.X + 1.0f) * 0.5f * viewport[2] + offset.Width);
            float y = (float)Math.Round(viewport[1] + (ndc.Y + 1.0f) * 0.5f * viewport[3] + offset.Height);
            if (anchor == TextAnchorType.TopRight)
            {
                x -= size.Width;
                y -= size.Height;
            }

            uint texture;
            NativeMethods.glGenTextures(1, out texture);
            NativeMethods.glBindTexture(GL_TEXTURE_2D, texture);
            NativeMethods.glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MIN_FILTER, GL_NEAREST);
            NativeMethods.glTexParameteri(GL_TEXTURE_2D, GL_TEXTURE_MAG_FILTER, GL_NEAREST);
            using (var bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                using (var brush = new SolidBrush(color))
                {
                    Color box = color.GetBrightness() > 0.5f ? Color.Black : Color.White;
                    graphics.Clear(drawBackround ? Color.FromArgb((int)(m_textBackgroundAlpha * 255.0f), box) : Color.Transparent);
                    graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                    graphics.DrawString(text, font, brush, 0.0f, 0.0f);
                }
                BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                NativeMethods.glTexImage2D(GL_TEXTURE_2D, 0, GL_RGBA, size.Width, size.Height, 0, GL_BGRA, GL_UNSIGNED_BYTE, data.Scan0);
                bitmap.UnlockBits(data);
            }

            // The bitmap's first row is its top, so the top of the quad takes texture row 0.
            float[] vertices =
            {
                x, y, 0.0f,
                x + size.Width, y, 0.0f,
                x, y + size.Height, 0.0f,
                x + size.Width, y + size.Height, 0.0f
            };
            float[] texCoords = { 0.0f, 1.0f, 1.0f, 1.0f, 0.0f, 0.0f, 1.0f, 0.0f };

            // The quad is drawn in window pixels on top of everything, then the projection and
            // the depth test are put back as they were.
            bool depthTest = NativeMethods.glIsEnabled(GL_DEPTH_TEST) != 0;
            DisableDepthTest();
            NativeMethods.glPushMatrix();
            var pixels = new ManagedMatrix(4);
            pixels.LoadOrthographic(viewport[0], viewport[0] + viewport[2], viewport[1], viewport[1] + viewport[3], -1.0f, 1.0f);
            pixels.ApplyToGL();

            m_shader.SetUniformBool(GLShaderDefs.MapTextureUniform, true);
            m_shader.SetUniformSampler2D(GLShaderDefs.ImageUniform, texture, 0);
            VBO.Reallocate(vertices.Length + texCoords.Length);
            VBO.LoadVertices(vertices, 3, 0);
            VBO.LoadTextureCoords(texCoords, vertices.Length);
            VBO.Render(GLPrimitiveType.TRIANGLE_STRIP);
            m_shader.SetUniformBool(GLShaderDefs.MapTextureUniform, false);

            NativeMethods.glPopMatrix();
            if (depthTest)
            {
                EnableDepthTest();
            }
            NativeMethods.glDeleteTextures(1, ref texture);
        }

        /*! \brief Set the matrices that TransformPointToNDC and GetCameraPositionInWorldCoords
         * use: the chain ending in the scene projection, and the one ending in the translation.
         */
        internal void SetViewMatrices(ManagedMatrix mvp, ManagedMatrix mv)
        {
            m_mvp = mvp;
            m_mv = mv;
        }
    }
}
