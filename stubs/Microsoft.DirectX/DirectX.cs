// Stand-in for Managed DirectX: the math types that the two programs call, computing real values.
using System;
using System.Numerics;

namespace Microsoft.DirectX
{
	public struct Vector3
	{
		public float X, Y, Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.X, -a.Y, -a.Z); }
		public static Vector3 operator *(float s, Vector3 a) { return new Vector3(s * a.X, s * a.Y, s * a.Z); }

		public static Vector3 Multiply(Vector3 a, float s) { return s * a; }

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}
	}

	/// <summary>
	/// Row-vector matrices as in Direct3D: a * b applies a first, then b.
	/// </summary>
	public struct Matrix
	{
		/// <summary>
		/// The elements are private here, while the Managed DirectX Matrix exposes them as public
		/// fields M11 to M44.
		/// </summary>
		private Matrix4x4 m;

		private Matrix(Matrix4x4 m) { this.m = m; }

		public static Matrix Identity { get { return new Matrix(Matrix4x4.Identity); } }

		public static Matrix Translation(float x, float y, float z) { return new Matrix(Matrix4x4.CreateTranslation(x, y, z)); }
		public static Matrix Translation(Vector3 v) { return Translation(v.X, v.Y, v.Z); }
		public static Matrix Scaling(float x, float y, float z) { return new Matrix(Matrix4x4.CreateScale(x, y, z)); }
		public static Matrix Scaling(Vector3 v) { return Scaling(v.X, v.Y, v.Z); }
		public static Matrix RotationX(float angle) { return new Matrix(Matrix4x4.CreateRotationX(angle)); }
		public static Matrix RotationY(float angle) { return new Matrix(Matrix4x4.CreateRotationY(angle)); }
		public static Matrix RotationZ(float angle) { return new Matrix(Matrix4x4.CreateRotationZ(angle)); }

		public static Matrix operator *(Matrix a, Matrix b) { return new Matrix(a.m * b.m); }

		/// <summary>
		/// Left-handed view: the camera at eye looks along +z towards at.
		/// </summary>
		public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
		{
			System.Numerics.Vector3 e = new System.Numerics.Vector3(eye.X, eye.Y, eye.Z);
			System.Numerics.Vector3 z = System.Numerics.Vector3.Normalize(new System.Numerics.Vector3(at.X, at.Y, at.Z) - e);
			System.Numerics.Vector3 x = System.Numerics.Vector3.Normalize(System.Numerics.Vector3.Cross(new System.Numerics.Vector3(up.X, up.Y, up.Z), z));
			System.Numerics.Vector3 y = System.Numerics.Vector3.Cross(z, x);
			return new Matrix(new Matrix4x4(
				x.X, y.X, z.X, 0,
				x.Y, y.Y, z.Y, 0,
				x.Z, y.Z, z.Z, 0,
				-System.Numerics.Vector3.Dot(x, e), -System.Numerics.Vector3.Dot(y, e), -System.Numerics.Vector3.Dot(z, e), 1));
		}

		/// <summary>
		/// Left-handed projection that maps depth from near to far onto 0..1.
		/// </summary>
		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float near, float far)
		{
			float yScale = 1.0f / (float)Math.Tan(fieldOfViewY / 2);
			float depth = far / (far - near);
			return new Matrix(new Matrix4x4(
				yScale / aspectRatio, 0, 0, 0,
				0, yScale, 0, 0,
				0, 0, depth, 1,
				0, 0, -near * depth, 0));
		}
	}

	public class DirectXException : Exception
	{
		public DirectXException(string message, Exception inner) : base(message, inner) { }
	}
}
