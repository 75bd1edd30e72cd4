// Stand-in for the Managed DirectX math types (Vector3, Matrix, ColorValue), on System.Numerics.
using System;
using N = System.Numerics;

namespace Microsoft.DirectX
{
	/// <summary>
	/// A 3D vector; a row vector when transformed (v * M).
	/// </summary>
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z)
		{
		}

		internal N.Vector3 ToNumerics()
		{
			return new N.Vector3(X, Y, Z);
		}

		public float Length()
		{
			return ToNumerics().Length();
		}

		/// <summary>
		/// Makes this vector unit length; a zero vector stays zero.
		/// </summary>
		public void Normalize()
		{
			float length = Length();
			if (length != 0)
				Multiply(1 / length);
		}

		public void Scale(float s)
		{
			Multiply(s);
		}

		public void Multiply(float s)
		{
			X *= s;
			Y *= s;
			Z *= s;
		}

		public void Add(Vector3 v)
		{
			X += v.X;
			Y += v.Y;
			Z += v.Z;
		}

		public static Vector3 Multiply(Vector3 v, float s)
		{
			v.Multiply(s);
			return v;
		}

		public static Vector3 Scale(Vector3 v, float s)
		{
			return Multiply(v, s);
		}

		public static Vector3 Subtract(Vector3 a, Vector3 b)
		{
			return a - b;
		}

		/// <summary>
		/// v * m with w = 1, divided by the resulting w.
		/// </summary>
		public static Vector3 TransformCoordinate(Vector3 v, Matrix m)
		{
			N.Vector4 r = N.Vector4.Transform(v.ToNumerics(), m.ToNumerics());
			return new Vector3(r.X / r.W, r.Y / r.W, r.Z / r.W);
		}

		/// <summary>
		/// v * m with w = 0: rotated and scaled, not translated.
		/// </summary>
		public static Vector3 TransformNormal(Vector3 v, Matrix m)
		{
			return new Vector3(N.Vector3.TransformNormal(v.ToNumerics(), m.ToNumerics()));
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static bool operator ==(Vector3 a, Vector3 b)
		{
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Vector3 && this == (Vector3)obj;
		}

		public override int GetHashCode()
		{
			return ToNumerics().GetHashCode();
		}
	}

	/// <summary>
	/// A 4x4 matrix for row vectors in a left-handed system; the translation is in M41..M43.
	/// </summary>
	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		internal Matrix(N.Matrix4x4 m)
		{
			M11 = m.M11; M12 = m.M12; M13 = m.M13; M14 = m.M14;
			M21 = m.M21; M22 = m.M22; M23 = m.M23; M24 = m.M24;
			M31 = m.M31; M32 = m.M32; M33 = m.M33; M34 = m.M34;
			M41 = m.M41; M42 = m.M42; M43 = m.M43; M44 = m.M44;
		}

		internal N.Matrix4x4 ToNumerics()
		{
			return new N.Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
		}

		public static Matrix Identity
		{
			get { return new Matrix(N.Matrix4x4.Identity); }
		}

		/// <summary>
		/// The inverse; a matrix that has none gives NaNs.
		/// </summary>
		public static Matrix Invert(Matrix m)
		{
			N.Matrix4x4 r;
			N.Matrix4x4.Invert(m.ToNumerics(), out r);
			return new Matrix(r);
		}

		/// <summary>
		/// a * b: a vector transformed by the result goes through a first, then b.
		/// </summary>
		public static Matrix Multiply(Matrix a, Matrix b)
		{
			return new Matrix(N.Matrix4x4.Multiply(a.ToNumerics(), b.ToNumerics()));
		}

		public static Matrix Translation(Vector3 v)
		{
			return new Matrix(N.Matrix4x4.CreateTranslation(v.ToNumerics()));
		}

		/// <summary>
		/// Roll about Z, then pitch about X, then yaw about Y (angles in radians).
		/// </summary>
		public static Matrix RotationYawPitchRoll(float yaw, float pitch, float roll)
		{
			return new Matrix(N.Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll));
		}

		/// <summary>
		/// Left-handed view matrix of a camera at eye looking at target.
		/// </summary>
		public static Matrix LookAtLH(Vector3 eye, Vector3 target, Vector3 up)
		{
			N.Vector3 e = eye.ToNumerics();
			N.Vector3 z = N.Vector3.Normalize(target.ToNumerics() - e);
			N.Vector3 x = N.Vector3.Normalize(N.Vector3.Cross(up.ToNumerics(), z));
			N.Vector3 y = N.Vector3.Cross(z, x);
			return new Matrix(new N.Matrix4x4(
				x.X, y.X, z.X, 0,
				x.Y, y.Y, z.Y, 0,
				x.Z, y.Z, z.Z, 0,
				-N.Vector3.Dot(x, e), -N.Vector3.Dot(y, e), -N.Vector3.Dot(z, e), 1));
		}

		/// <summary>
		/// Left-handed perspective projection: depth 0 at the near plane, 1 at the far plane.
		/// </summary>
		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znear, float zfar)
		{
			float yScale = 1 / (float)Math.Tan(fieldOfViewY / 2);
			float q = zfar / (zfar - znear);
			return new Matrix(new N.Matrix4x4(
				yScale / aspectRatio, 0, 0, 0,
				0, yScale, 0, 0,
				0, 0, q, 1,
				0, 0, -q * znear, 0));
		}
	}

	/// <summary>
	/// A colour as four floats from 0 to 1.
	/// </summary>
	public struct ColorValue
	{
		public float Red;
		public float Green;
		public float Blue;
		public float Alpha;

		public ColorValue(float red, float green, float blue, float alpha)
		{
			Red = red;
			Green = green;
			Blue = blue;
			Alpha = alpha;
		}
	}
}
