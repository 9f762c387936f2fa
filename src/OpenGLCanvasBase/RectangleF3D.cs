/*
 * Immutable box value: Combine unions two boxes, equality compares all six floats exactly, and the
 * hash follows the same fields.
 */
using System;
namespace OpenGLCanvasBase
{
	/// <summary>
	/// An axis-aligned box: the corner with the smallest coordinates and the sizes along each axis.
	/// </summary>
	public struct RectangleF3D
	{
		private float m_x;
		private float m_y;
		private float m_z;
		private float m_sizeX;
		private float m_sizeY;
		private float m_sizeZ;
		public float X
		{
			get
			{
				return this.m_x;
			}
		}
		public float Y
		{
			get
			{
				return this.m_y;
			}
		}
		public float Z
		{
			get
			{
				return this.m_z;
			}
		}
		public float SizeX
		{
			get
			{
				return this.m_sizeX;
			}
		}
		public float SizeY
		{
			get
			{
				return this.m_sizeY;
			}
		}
		public float SizeZ
		{
			get
			{
				return this.m_sizeZ;
			}
		}
		public RectangleF3D(float x, float y, float z, float sizeX, float sizeY, float sizeZ)
		{
			this.m_x = x;
			this.m_y = y;
			this.m_z = z;
			this.m_sizeX = sizeX;
			this.m_sizeY = sizeY;
			this.m_sizeZ = sizeZ;
		}
		/// <summary>
		/// The smallest box that holds both boxes.
		/// </summary>
		public RectangleF3D Combine(RectangleF3D other)
		{
			float x = Math.Min(this.m_x, other.m_x);
			float y = Math.Min(this.m_y, other.m_y);
			float z = Math.Min(this.m_z, other.m_z);
			// Each size is the larger far edge minus the new near corner, so (0,0,0,1,2,1) with
			// (1,0,0,1,1,1) gives (0,0,0,2,2,1).
			return new RectangleF3D(x, y, z, Math.Max(this.m_x + this.m_sizeX, other.m_x + other.m_sizeX) - x, Math.Max(this.m_y + this.m_sizeY, other.m_y + other.m_sizeY) - y, Math.Max(this.m_z + this.m_sizeZ, other.m_z + other.m_sizeZ) - z);
		}
		public static bool operator ==(RectangleF3D a, RectangleF3D b)
		{
			// Exact float comparison: any rounding difference makes boxes unequal, and a NaN field
			// makes a box unequal to itself.
			return a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z && a.m_sizeX == b.m_sizeX && a.m_sizeY == b.m_sizeY && a.m_sizeZ == b.m_sizeZ;
		}
		public static bool operator !=(RectangleF3D a, RectangleF3D b)
		{
			return !(a == b);
		}
		public override bool Equals(object obj)
		{
			return obj is RectangleF3D && this == (RectangleF3D)obj;
		}
		public override int GetHashCode()
		{
			// XOR of the six field hashes gives equal boxes equal hashes, as Equals requires.
			return this.m_x.GetHashCode() ^ this.m_y.GetHashCode() ^ this.m_z.GetHashCode() ^ this.m_sizeX.GetHashCode() ^ this.m_sizeY.GetHashCode() ^ this.m_sizeZ.GetHashCode();
		}
	}
}
