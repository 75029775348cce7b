// Stand-in for Unity's UnityEngine.Matrix4x4 (engine not rebuilt): column-vector 4x4 maths, [row, col] indexing.
using System;
using System.Globalization;

namespace UnityEngine
{
	public partial struct Matrix4x4 : IEquatable<Matrix4x4>
	{
		public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

		public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
		{
			m00 = column0.x; m10 = column0.y; m20 = column0.z; m30 = column0.w;
			m01 = column1.x; m11 = column1.y; m21 = column1.z; m31 = column1.w;
			m02 = column2.x; m12 = column2.y; m22 = column2.z; m32 = column2.w;
			m03 = column3.x; m13 = column3.y; m23 = column3.z; m33 = column3.w;
		}

		public float this[int row, int column]
		{
			get => this[row + column * 4];
			set => this[row + column * 4] = value;
		}

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
					case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
					case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
					case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
					case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
					case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
					case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		public Vector4 GetColumn(int i) => new Vector4(this[0, i], this[1, i], this[2, i], this[3, i]);

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 c0 = q * new Vector3(s.x, 0, 0), c1 = q * new Vector3(0, s.y, 0), c2 = q * new Vector3(0, 0, s.z);
			return new Matrix4x4(new Vector4(c0.x, c0.y, c0.z, 0), new Vector4(c1.x, c1.y, c1.z, 0), new Vector4(c2.x, c2.y, c2.z, 0), new Vector4(pos.x, pos.y, pos.z, 1));
		}

		public Matrix4x4 transpose
		{
			get { var t = new Matrix4x4(); for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) t[r, c] = this[c, r]; return t; }
		}

		public float determinant => (float)Det(this, out _);

		// Cofactor expansion in double; adj receives the adjugate (row-major, 16 entries).
		static double Det(Matrix4x4 m, out double[] adj)
		{
			double[] a = new double[16];
			for (int i = 0; i < 16; i++) a[i] = m[i / 4, i % 4];
			adj = new double[16];
			double s0 = a[0] * a[5] - a[4] * a[1], s1 = a[0] * a[6] - a[4] * a[2], s2 = a[0] * a[7] - a[4] * a[3];
			double s3 = a[1] * a[6] - a[5] * a[2], s4 = a[1] * a[7] - a[5] * a[3], s5 = a[2] * a[7] - a[6] * a[3];
			double c5 = a[10] * a[15] - a[14] * a[11], c4 = a[9] * a[15] - a[13] * a[11], c3 = a[9] * a[14] - a[13] * a[10];
			double c2 = a[8] * a[15] - a[12] * a[11], c1 = a[8] * a[14] - a[12] * a[10], c0 = a[8] * a[13] - a[12] * a[9];
			adj[0] = a[5] * c5 - a[6] * c4 + a[7] * c3; adj[1] = -a[1] * c5 + a[2] * c4 - a[3] * c3;
			adj[2] = a[13] * s5 - a[14] * s4 + a[15] * s3; adj[3] = -a[9] * s5 + a[10] * s4 - a[11] * s3;
			adj[4] = -a[4] * c5 + a[6] * c2 - a[7] * c1; adj[5] = a[0] * c5 - a[2] * c2 + a[3] * c1;
			adj[6] = -a[12] * s5 + a[14] * s2 - a[15] * s1; adj[7] = a[8] * s5 - a[10] * s2 + a[11] * s1;
			adj[8] = a[4] * c4 - a[5] * c2 + a[7] * c0; adj[9] = -a[0] * c4 + a[1] * c2 - a[3] * c0;
			adj[10] = a[12] * s4 - a[13] * s2 + a[15] * s0; adj[11] = -a[8] * s4 + a[9] * s2 - a[11] * s0;
			adj[12] = -a[4] * c3 + a[5] * c1 - a[6] * c0; adj[13] = a[0] * c3 - a[1] * c1 + a[2] * c0;
			adj[14] = -a[12] * s3 + a[13] * s1 - a[14] * s0; adj[15] = a[8] * s3 - a[9] * s1 + a[10] * s0;
			return s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
		}

		public Matrix4x4 inverse
		{
			get
			{
				double det = Det(this, out double[] adj);
				var r = new Matrix4x4();
				if (det == 0) return r;
				for (int i = 0; i < 16; i++) r[i / 4, i % 4] = (float)(adj[i] / det);
				return r;
			}
		}

		public Vector3 MultiplyPoint(Vector3 p)
		{
			Vector3 v = MultiplyPoint3x4(p);
			float w = m30 * p.x + m31 * p.y + m32 * p.z + m33;
			w = 1f / w;
			return new Vector3(v.x * w, v.y * w, v.z * w);
		}
		public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
			m00 * p.x + m01 * p.y + m02 * p.z + m03,
			m10 * p.x + m11 * p.y + m12 * p.z + m13,
			m20 * p.x + m21 * p.y + m22 * p.z + m23);
		public Vector3 MultiplyVector(Vector3 v) => new Vector3(
			m00 * v.x + m01 * v.y + m02 * v.z,
			m10 * v.x + m11 * v.y + m12 * v.z,
			m20 * v.x + m21 * v.y + m22 * v.z);

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			var r = new Matrix4x4();
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
			return r;
		}

		public bool Equals(Matrix4x4 o) { for (int i = 0; i < 16; i++) if (!this[i].Equals(o[i])) return false; return true; }
		public override bool Equals(object o) => o is Matrix4x4 m && Equals(m);
		public override int GetHashCode() => GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2) ^ (GetColumn(2).GetHashCode() >> 2) ^ (GetColumn(3).GetHashCode() >> 1);
		public override string ToString() => ToString("F5");
		public string ToString(string f)
		{
			var sb = new System.Text.StringBuilder();
			for (int r = 0; r < 4; r++)
				sb.Append(string.Join("\t", this[r, 0].ToString(f, CultureInfo.InvariantCulture), this[r, 1].ToString(f, CultureInfo.InvariantCulture), this[r, 2].ToString(f, CultureInfo.InvariantCulture), this[r, 3].ToString(f, CultureInfo.InvariantCulture))).Append('\n');
			return sb.ToString();
		}
	}
}
