using System;
namespace OpenGLCanvasBase
{
	/// <summary>
	/// A square transform matrix, stored column by column as OpenGL takes it. A matrix made with a
	/// parent is a link of a chain: its effective transform is its own, applied after its parent's
	/// effective one.
	/// </summary>
	public class ManagedMatrix
	{
		private const uint GL_PROJECTION = 0x1701;
		private int m_size;
		private float[] m_matrix;
		private ManagedMatrix m_parent;
		public ManagedMatrix(int size) : this(size, null)
		{
		}
		public ManagedMatrix(int size, ManagedMatrix parent)
		{
			this.m_size = size;
			this.m_parent = parent;
			this.m_matrix = ManagedMatrix.Identity(size);
		}
		public void LoadTranslation(float x, float y, float z)
		{
			this.m_matrix = ManagedMatrix.Identity(this.m_size);
			this.m_matrix[12] = x;
			this.m_matrix[13] = y;
			this.m_matrix[14] = z;
		}
		/// <summary>
		/// Rotates about X, then Y, then Z, each right-handed and in degrees; the result is
		/// Rx * Ry * Rz, so the Z rotation is applied to a point first.
		/// </summary>
		public void LoadRotation(float xDegrees, float yDegrees, float zDegrees)
		{
			ManagedMatrix rotation = new ManagedMatrix(this.m_size);
			rotation.LoadRotation(new PointF3D(0f, 0f, 1f), zDegrees);
			float[] rz = rotation.m_matrix;
			rotation.LoadRotation(new PointF3D(0f, 1f, 0f), yDegrees);
			float[] ry = rotation.m_matrix;
			rotation.LoadRotation(new PointF3D(1f, 0f, 0f), xDegrees);
			this.m_matrix = this.Multiply(rotation.m_matrix, this.Multiply(ry, rz));
		}
		/// <summary>
		/// A right-handed rotation about the axis, in degrees.
		/// </summary>
		public void LoadRotation(PointF3D axis, float degrees)
		{
			PointF3D u = axis.Normalize();
			double angle = degrees * Math.PI / 180.0;
			float c = (float)Math.Cos(angle);
			float s = (float)Math.Sin(angle);
			float t = 1f - c;
			this.m_matrix = ManagedMatrix.Identity(this.m_size);
			this.Set(0, 0, t * u.X * u.X + c);
			this.Set(0, 1, t * u.X * u.Y - s * u.Z);
			this.Set(0, 2, t * u.X * u.Z + s * u.Y);
			this.Set(1, 0, t * u.X * u.Y + s * u.Z);
			this.Set(1, 1, t * u.Y * u.Y + c);
			this.Set(1, 2, t * u.Y * u.Z - s * u.X);
			this.Set(2, 0, t * u.X * u.Z - s * u.Y);
			this.Set(2, 1, t * u.Y * u.Z + s * u.X);
			this.Set(2, 2, t * u.Z * u.Z + c);
		}
		/// <summary>
		/// A perspective projection looking down -Z, with the vertical field of view in degrees.
		/// </summary>
		public void LoadPerspective(float fovYDegrees, float aspect, float near, float far)
		{
			float f = (float)(1.0 / Math.Tan(fovYDegrees * Math.PI / 360.0));
			this.m_matrix = new float[this.m_size * this.m_size];
			this.Set(0, 0, f / aspect);
			this.Set(1, 1, f);
			this.Set(2, 2, (far + near) / (near - far));
			this.Set(2, 3, 2f * far * near / (near - far));
			this.Set(3, 2, -1f);
		}
		public void LoadOrthographic(float left, float right, float bottom, float top, float near, float far)
		{
			this.m_matrix = ManagedMatrix.Identity(this.m_size);
			this.Set(0, 0, 2f / (right - left));
			this.Set(1, 1, 2f / (top - bottom));
			this.Set(2, 2, -2f / (far - near));
			this.Set(0, 3, -(right + left) / (right - left));
			this.Set(1, 3, -(top + bottom) / (top - bottom));
			this.Set(2, 3, -(far + near) / (far - near));
		}
		/// <summary>
		/// Folds this matrix into its parent and makes it the identity; the chain's effect stays
		/// the same.
		/// </summary>
		public void Merge()
		{
			this.m_parent.m_matrix = this.Multiply(this.m_matrix, this.m_parent.m_matrix);
			this.m_matrix = ManagedMatrix.Identity(this.m_size);
		}
		/// <summary>
		/// Applies the effective transform, with the perspective divide.
		/// </summary>
		public PointF3D Transform(PointF3D point)
		{
			return ManagedMatrix.Apply(this.GetEffectiveMatrix(), point);
		}
		public PointF3D InverseTransform(PointF3D point)
		{
			return ManagedMatrix.Apply(this.Invert(this.GetEffectiveMatrix()), point);
		}
		/// <summary>
		/// Hands the effective matrix to OpenGL as its projection; the model-view matrix stays the
		/// identity, so the shader's model-view-projection is this matrix.
		/// </summary>
		public void ApplyToGL()
		{
			NativeMethods.glMatrixMode(GL_PROJECTION);
			NativeMethods.glLoadMatrixf(this.GetEffectiveMatrix());
		}
		private float[] GetEffectiveMatrix()
		{
			if (this.m_parent == null)
			{
				return this.m_matrix;
			}
			return this.Multiply(this.m_matrix, this.m_parent.GetEffectiveMatrix());
		}
		private void Set(int row, int column, float value)
		{
			this.m_matrix[column * this.m_size + row] = value;
		}
		private static float[] Identity(int size)
		{
			float[] result = new float[size * size];
			for (int i = 0; i < size; i++)
			{
				result[i * size + i] = 1f;
			}
			return result;
		}
		private float[] Multiply(float[] a, float[] b)
		{
			int n = this.m_size;
			float[] result = new float[n * n];
			for (int column = 0; column < n; column++)
			{
				for (int row = 0; row < n; row++)
				{
					float sum = 0f;
					for (int k = 0; k < n; k++)
					{
						sum += a[k * n + row] * b[column * n + k];
					}
					result[column * n + row] = sum;
				}
			}
			return result;
		}
		/// <summary>
		/// Gauss-Jordan elimination with partial pivoting.
		/// </summary>
		private float[] Invert(float[] m)
		{
			int n = this.m_size;
			double[,] a = new double[n, 2 * n];
			for (int row = 0; row < n; row++)
			{
				for (int column = 0; column < n; column++)
				{
					a[row, column] = m[column * n + row];
				}
				a[row, n + row] = 1.0;
			}
			for (int pivot = 0; pivot < n; pivot++)
			{
				int best = pivot;
				for (int row = pivot + 1; row < n; row++)
				{
					if (Math.Abs(a[row, pivot]) > Math.Abs(a[best, pivot]))
					{
						best = row;
					}
				}
				for (int column = 0; column < 2 * n; column++)
				{
					double swap = a[pivot, column];
					a[pivot, column] = a[best, column];
					a[best, column] = swap;
				}
				double scale = a[pivot, pivot];
				for (int column = 0; column < 2 * n; column++)
				{
					a[pivot, column] /= scale;
				}
				for (int row = 0; row < n; row++)
				{
					double factor = a[row, pivot];
					if (row != pivot && factor != 0.0)
					{
						for (int column = 0; column < 2 * n; column++)
						{
							a[row, column] -= factor * a[pivot, column];
						}
					}
				}
			}
			float[] result = new float[n * n];
			for (int row = 0; row < n; row++)
			{
				for (int column = 0; column < n; column++)
				{
					result[column * n + row] = (float)a[row, n + column];
				}
			}
			return result;
		}
		private static PointF3D Apply(float[] m, PointF3D p)
		{
			float w = m[3] * p.X + m[7] * p.Y + m[11] * p.Z + m[15];
			return new PointF3D((m[0] * p.X + m[4] * p.Y + m[8] * p.Z + m[12]) / w, (m[1] * p.X + m[5] * p.Y + m[9] * p.Z + m[13]) / w, (m[2] * p.X + m[6] * p.Y + m[10] * p.Z + m[14]) / w);
		}
	}
}
