// Stand-in for Managed DirectX's Microsoft.DirectX namespace: only the members that the two viewers
// call. The math is real, in Direct3D's conventions: row vectors, left-handed, a * b applies a first.
using System;

namespace Microsoft.DirectX
{
	public class DirectXException : Exception
	{
	}

	public struct Vector3
	{
		public float X, Y, Z;

		public Vector3(float x, float y, float z)
		{
			X = x; Y = y; Z = z;
		}

		// Add, Subtract and Scale change the vector itself.
		public void Add(Vector3 v)
		{
			X += v.X; Y += v.Y; Z += v.Z;
		}

		public void Subtract(Vector3 v)
		{
			X -= v.X; Y -= v.Y; Z -= v.Z;
		}

		public void Scale(float s)
		{
			X *= s; Y *= s; Z *= s;
		}
	}

	public struct Matrix
	{
		public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

		public static Matrix Identity
		{
			get { return From(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1); }
		}

		public static Matrix RotationX(float angle)
		{
			float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
			return From(1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, 0, 0, 0, 1);
		}

		public static Matrix RotationZ(float angle)
		{
			float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
			return From(c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
		}

		public static Matrix RotationAxis(Vector3 axis, float angle)
		{
			Vector3 a = Normalize(axis);
			float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle), t = 1 - c;
			return From(
				t * a.X * a.X + c, t * a.X * a.Y + s * a.Z, t * a.X * a.Z - s * a.Y, 0,
				t * a.X * a.Y - s * a.Z, t * a.Y * a.Y + c, t * a.Y * a.Z + s * a.X, 0,
				t * a.X * a.Z + s * a.Y, t * a.Y * a.Z - s * a.X, t * a.Z * a.Z + c, 0,
				0, 0, 0, 1);
		}

		public static Matrix Translation(float x, float y, float z)
		{
			return From(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1);
		}

		public static Matrix LookAtLH(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
		{
			Vector3 z = cameraTarget;
			z.Subtract(cameraPosition);
			z = Normalize(z);
			Vector3 x = Normalize(Cross(cameraUpVector, z));
			Vector3 y = Cross(z, x);
			return From(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
				-Dot(x, cameraPosition), -Dot(y, cameraPosition), -Dot(z, cameraPosition), 1);
		}

		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
		{
			float h = 1 / (float)Math.Tan(fieldOfViewY / 2), q = zfarPlane / (zfarPlane - znearPlane);
			return From(h / aspectRatio, 0, 0, 0, 0, h, 0, 0, 0, 0, q, 1, 0, 0, -q * znearPlane, 0);
		}

		public static Matrix operator *(Matrix left, Matrix right)
		{
			float[] a = left.ToArray(), b = right.ToArray(), r = new float[16];
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					for (int k = 0; k < 4; k++)
						r[4 * i + j] += a[4 * i + k] * b[4 * k + j];
			return From(r);
		}

		private float[] ToArray()
		{
			return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
		}

		private static Matrix From(params float[] m)
		{
			Matrix r;
			r.M11 = m[0]; r.M12 = m[1]; r.M13 = m[2]; r.M14 = m[3];
			r.M21 = m[4]; r.M22 = m[5]; r.M23 = m[6]; r.M24 = m[7];
			r.M31 = m[8]; r.M32 = m[9]; r.M33 = m[10]; r.M34 = m[11];
			r.M41 = m[12]; r.M42 = m[13]; r.M43 = m[14]; r.M44 = m[15];
			return r;
		}

		private static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		private static float Dot(Vector3 a, Vector3 b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		private static Vector3 Normalize(Vector3 v)
		{
			v.Scale(1 / (float)Math.Sqrt(Dot(v, v)));
			return v;
		}
	}
}
