/*
 * Vector arithmetic on three floats: the operators build new values, Length and the angle sum in
 * double before casting back, and Normalize scales through the float operator.
 */
using System;
namespace OpenGLCanvasBase
{
	/// <summary>
	/// A point or vector in 3D; * of two points is the cross product.
	/// </summary>
	public struct PointF3D
	{
		private float m_x;
		private float m_y;
		private float m_z;
		public float X
		{
			get
			{
				return this.m_x;
			}
			set
			{
				this.m_x = value;
			}
		}
		public float Y
		{
			get
			{
				return this.m_y;
			}
			set
			{
				this.m_y = value;
			}
		}
		public float Z
		{
			get
			{
				return this.m_z;
			}
			set
			{
				this.m_z = value;
			}
		}
		public float Length
		{
			get
			{
				return (float)Math.Sqrt((double)this.m_x * this.m_x + (double)this.m_y * this.m_y + (double)this.m_z * this.m_z);
			}
		}
		public PointF3D(float x, float y, float z)
		{
			this.m_x = x;
			this.m_y = y;
			this.m_z = z;
		}
		/// <summary>
		/// Returns the vector scaled to length 1.
		/// </summary>
		public PointF3D Normalize()
		{
			// A zero vector gives 1 / 0 = infinity and then 0 * infinity, so every component
			// becomes NaN.
			return this * (1f / this.Length);
		}
		/// <summary>
		/// The angle between two vectors, in radians.
		/// </summary>
		public static float ComputeAngleBetweenVectors(PointF3D a, PointF3D b)
		{
			double cos = ((double)a.m_x * b.m_x + (double)a.m_y * b.m_y + (double)a.m_z * b.m_z) / ((double)a.Length * b.Length);
			// The clamp keeps rounding just outside [-1, 1] from making Acos return NaN; (1,0,0)
			// and (0,1,0) give cos 0 and so π/2.
			return (float)Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
		}
		public static PointF3D operator +(PointF3D a, PointF3D b)
		{
			return new PointF3D(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z);
		}
		public static PointF3D operator -(PointF3D a, PointF3D b)
		{
			return new PointF3D(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
		}
		public static PointF3D operator *(PointF3D a, float factor)
		{
			return new PointF3D(a.m_x * factor, a.m_y * factor, a.m_z * factor);
		}
		public static PointF3D operator *(PointF3D a, PointF3D b)
		{
			// For example (1,0,0) * (0,1,0) = (0,0,1); swapping the operands flips the sign.
			return new PointF3D(a.m_y * b.m_z - a.m_z * b.m_y, a.m_z * b.m_x - a.m_x * b.m_z, a.m_x * b.m_y - a.m_y * b.m_x);
		}
	}
}
