/*
 * Declares the native entry points the canvas uses: fixed-function GL state and drawing, buffer
 * objects and vertex arrays, shader programs and uniforms, textures, GLX context handling, and the
 * few Xlib calls needed to open a display and find a window's visual. Each declaration maps
 * straight to the C function of the same name through platform invoke, so parameter types must
 * match the C ones in size. GLenum and GLuint are uint, and pointer-sized and C long values are
 * IntPtr. The two nested structs mirror Xlib's layouts field by field, so Xlib can fill them
 * directly. GL calls act on whatever context is current on the calling thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
namespace OpenGLCanvasBase
{
	/// <summary>
	/// The OpenGL, GLX and Xlib entry points, from Mesa's libGL.so.1 and libX11.so.6.
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// Versioned sonames, which resolve without the unversioned development symlinks being
		/// installed.
		/// </summary>
		private const string GL = "libGL.so.1";
		private const string X11 = "libX11.so.6";
		// Fixed-function state and drawing
		[DllImport(GL)] public static extern void glEnable(uint cap);
		[DllImport(GL)] public static extern void glDisable(uint cap);
		/// <summary>
		/// GLboolean is one byte; nonzero means enabled.
		/// </summary>
		[DllImport(GL)] public static extern byte glIsEnabled(uint cap);
		[DllImport(GL)] public static extern void glLineWidth(float width);
		[DllImport(GL)] public static extern void glLineStipple(int factor, ushort pattern);
		[DllImport(GL)] public static extern void glColor4f(float red, float green, float blue, float alpha);
		[DllImport(GL)] public static extern void glCullFace(uint mode);
		[DllImport(GL)] public static extern void glPolygonOffset(float factor, float units);
		[DllImport(GL)] public static extern void glPolygonMode(uint face, uint mode);
		[DllImport(GL)] public static extern void glPointSize(float size);
		[DllImport(GL)] public static extern void glBlendFunc(uint sfactor, uint dfactor);
		[DllImport(GL)] public static extern void glViewport(int x, int y, int width, int height);
		/// <summary>
		/// The array must have room for every value pname returns, since GL writes through the
		/// pointer without knowing its length.
		/// </summary>
		[DllImport(GL)] public static extern void glGetIntegerv(uint pname, int[] data);
		[DllImport(GL)] public static extern void glClearColor(float red, float green, float blue, float alpha);
		[DllImport(GL)] public static extern void glClear(uint mask);
		[DllImport(GL)] public static extern void glMatrixMode(uint mode);
		/// <summary>
		/// GL reads 16 floats in column-major order.
		/// </summary>
		[DllImport(GL)] public static extern void glLoadMatrixf(float[] m);
		[DllImport(GL)] public static extern void glPushMatrix();
		[DllImport(GL)] public static extern void glPopMatrix();
		// Buffers and vertex arrays
		[DllImport(GL)] public static extern void glGenBuffers(int n, out uint buffer);
		/// <summary>
		/// The single ref uint here, like the out uint of glGenBuffers and the texture pair below,
		/// means n must be 1.
		/// </summary>
		[DllImport(GL)] public static extern void glDeleteBuffers(int n, ref uint buffer);
		[DllImport(GL)] public static extern void glBindBuffer(uint target, uint buffer);
		[DllImport(GL)] public static extern void glBufferData(uint target, IntPtr size, IntPtr data, uint usage);
		/// <summary>
		/// With the IntPtr overload, IntPtr.Zero reserves storage without copying, as
		/// ManagedVertexBuffer.Reallocate does; this uint[] form uploads the array's contents.
		/// </summary>
		[DllImport(GL)] public static extern void glBufferData(uint target, IntPtr size, uint[] data, uint usage);
		[DllImport(GL)] public static extern void glBufferSubData(uint target, IntPtr offset, IntPtr size, float[] data);
		[DllImport(GL)] public static extern void glEnableClientState(uint array);
		[DllImport(GL)] public static extern void glDisableClientState(uint array);
		[DllImport(GL)] public static extern void glVertexPointer(int size, uint type, int stride, IntPtr pointer);
		[DllImport(GL)] public static extern void glTexCoordPointer(int size, uint type, int stride, IntPtr pointer);
		[DllImport(GL)] public static extern void glEnableVertexAttribArray(uint index);
		[DllImport(GL)] public static extern void glDisableVertexAttribArray(uint index);
		/// <summary>
		/// normalized is a GLboolean byte; 0 passes float values through unscaled.
		/// </summary>
		[DllImport(GL)] public static extern void glVertexAttribPointer(uint index, int size, uint type, byte normalized, int stride, IntPtr pointer);
		[DllImport(GL)] public static extern void glDrawArrays(uint mode, int first, int count);
		[DllImport(GL)] public static extern void glDrawElements(uint mode, int count, uint type, IntPtr indices);
		// Shaders
		[DllImport(GL)] public static extern uint glCreateShader(uint type);
		/// <summary>
		/// The string array is marshalled as an array of null-terminated char pointers, which a
		/// null length array requires.
		/// </summary>
		[DllImport(GL)] public static extern void glShaderSource(uint shader, int count, string[] source, int[] length);
		[DllImport(GL)] public static extern void glCompileShader(uint shader);
		[DllImport(GL)] public static extern void glGetShaderiv(uint shader, uint pname, out int param);
		/// <summary>
		/// The StringBuilder is marshalled as a writable buffer; callers pass its Capacity as
		/// bufSize.
		/// </summary>
		[DllImport(GL)] public static extern void glGetShaderInfoLog(uint shader, int bufSize, out int length, StringBuilder infoLog);
		[DllImport(GL)] public static extern void glDeleteShader(uint shader);
		[DllImport(GL)] public static extern uint glCreateProgram();
		[DllImport(GL)] public static extern void glAttachShader(uint program, uint shader);
		[DllImport(GL)] public static extern void glLinkProgram(uint program);
		[DllImport(GL)] public static extern void glGetProgramiv(uint program, uint pname, out int param);
		[DllImport(GL)] public static extern void glGetProgramInfoLog(uint program, int bufSize, out int length, StringBuilder infoLog);
		[DllImport(GL)] public static extern void glDeleteProgram(uint program);
		[DllImport(GL)] public static extern void glUseProgram(uint program);
		[DllImport(GL)] public static extern int glGetUniformLocation(uint program, string name);
		[DllImport(GL)] public static extern int glGetAttribLocation(uint program, string name);
		[DllImport(GL)] public static extern void glUniform1i(int location, int v0);
		[DllImport(GL)] public static extern void glUniform1f(int location, float v0);
		[DllImport(GL)] public static extern void glUniform3f(int location, float v0, float v1, float v2);
		// Textures
		[DllImport(GL)] public static extern void glActiveTexture(uint texture);
		[DllImport(GL)] public static extern void glBindTexture(uint target, uint texture);
		[DllImport(GL)] public static extern void glGenTextures(int n, out uint texture);
		[DllImport(GL)] public static extern void glDeleteTextures(int n, ref uint texture);
		[DllImport(GL)] public static extern void glTexParameteri(uint target, uint pname, int param);
		[DllImport(GL)] public static extern void glTexImage2D(uint target, int level, int internalFormat, int width, int height, int border, uint format, uint type, IntPtr pixels);
		// GLX
		[DllImport(GL)] public static extern IntPtr glXCreateContext(IntPtr display, IntPtr visualInfo, IntPtr shareList, bool direct);
		/// <summary>
		/// The bool parameters and returns here and in the Xlib calls stand for C Bool, an int,
		/// which matches the default four-byte marshalling of bool.
		/// </summary>
		[DllImport(GL)] public static extern bool glXMakeCurrent(IntPtr display, IntPtr drawable, IntPtr context);
		[DllImport(GL)] public static extern void glXSwapBuffers(IntPtr display, IntPtr drawable);
		[DllImport(GL)] public static extern void glXDestroyContext(IntPtr display, IntPtr context);
		// Xlib
		[DllImport(X11)] public static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport(X11)] public static extern int XCloseDisplay(IntPtr display);
		/// <summary>
		/// Fills the struct below and returns zero when it fails.
		/// </summary>
		[DllImport(X11)] public static extern int XGetWindowAttributes(IntPtr display, IntPtr window, out XWindowAttributes attributes);
		[DllImport(X11)] public static extern IntPtr XVisualIDFromVisual(IntPtr visual);
		/// <summary>
		/// Returns an array of count matching XVisualInfo entries, to be released with XFree; mask
		/// is a C long, hence IntPtr.
		/// </summary>
		[DllImport(X11)] public static extern IntPtr XGetVisualInfo(IntPtr display, IntPtr mask, ref XVisualInfo template, out int count);
		[DllImport(X11)] public static extern int XFree(IntPtr data);
		[DllImport(X11)] public static extern int XSync(IntPtr display, bool discard);
		/// <summary>
		/// Field order and sizes follow Xlib's XWindowAttributes. Window, Visual pointer, Colormap,
		/// Screen pointer and the unsigned long and long fields are IntPtr, so they stay 8 bytes on
		/// 64-bit Linux, and Bool fields use the four-byte bool marshalling.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct XWindowAttributes
		{
			public int x, y, width, height, border_width, depth;
			public IntPtr visual, root;
			public int c_class, bit_gravity, win_gravity, backing_store;
			public IntPtr backing_planes, backing_pixel;
			public bool save_under;
			public IntPtr colormap;
			public bool map_installed;
			public int map_state;
			public IntPtr all_event_masks, your_event_mask, do_not_propagate_mask;
			public bool override_redirect;
			public IntPtr screen;
		}
		[StructLayout(LayoutKind.Sequential)]
		public struct XVisualInfo
		{
			/// <summary>
			/// visualid is a C unsigned long, hence IntPtr like the masks.
			/// </summary>
			public IntPtr visual, visualid;
			public int screen, depth, c_class;
			public IntPtr red_mask, green_mask, blue_mask;
			public int colormap_size, bits_per_rgb;
		}
	}
}
