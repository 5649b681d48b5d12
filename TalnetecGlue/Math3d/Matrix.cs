using System;

namespace Talnetec.Glue.Math3d
{
	/// <summary>
	/// 4x4 matrix, indexed [row, column], that multiplies column vectors: the translation is in
	/// column 3.
	/// </summary>
	[Serializable]
	public class Matrix
	{
		double[,] m = new double[4, 4];

		public Matrix ()
		{
			for (int i = 0; i < 4; i++) {
				m[i, i] = 1;
			}
		}

		public double this[int row, int col] {
			get {
				return m[row, col];
			}
			set {
				m[row, col] = value;
			}
		}

		public void Transpose ()
		{
			for (int row = 0; row < 4; row++) {
				for (int col = row + 1; col < 4; col++) {
					double t = m[row, col];
					m[row, col] = m[col, row];
					m[col, row] = t;
				}
			}
		}

		/// <summary>
		/// Loads the change from the exporter's z-up axes to OpenGL's y-up axes: (x, y, z) becomes
		/// (x, z, -y).
		/// </summary>
		public void Load3dsToOpenGL ()
		{
			m = new double[4, 4];
			m[0, 0] = 1;
			m[1, 2] = 1;
			m[2, 1] = -1;
			m[3, 3] = 1;
		}

		/// <summary>
		/// The matrix that applies a first and then b: (a * b) * v is b * (a * v).
		/// </summary>
		public static Matrix operator *(Matrix a, Matrix b)
		{
			Matrix r = new Matrix();
			for (int row = 0; row < 4; row++) {
				for (int col = 0; col < 4; col++) {
					double sum = 0;
					for (int k = 0; k < 4; k++) {
						sum += b[row, k] * a[k, col];
					}
					r[row, col] = sum;
				}
			}
			return r;
		}

		/// <summary>
		/// Transforms a point: the upper 3x3 times it, plus the translation in column 3.
		/// </summary>
		public static Vertex operator *(Matrix a, Vertex v)
		{
			return new Vertex(a[0, 0] * v.X + a[0, 1] * v.Y + a[0, 2] * v.Z + a[0, 3],
			                  a[1, 0] * v.X + a[1, 1] * v.Y + a[1, 2] * v.Z + a[1, 3],
			                  a[2, 0] * v.X + a[2, 1] * v.Y + a[2, 2] * v.Z + a[2, 3]);
		}

		public override string ToString ()
		{
			string r = "";
			for (int row = 0; row < 4; row++) {
				r += "[" + m[row, 0] + " " + m[row, 1] + " " + m[row, 2] + " " + m[row, 3] + "]\n";
			}
			return r;
		}
	}
}
