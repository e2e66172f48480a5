// Stand-in for the Unity engine: vectors, quaternions, matrices, colours, rects, bounds, Mathf and Random, computed for real.
using System;

#pragma warning disable 660, 661
namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero { get { return new Vector2(0f, 0f); } }
		public static Vector2 up { get { return new Vector2(0f, 1f); } }
		public static Vector2 right { get { return new Vector2(1f, 0f); } }
		public float magnitude { get { return (float)Math.Sqrt(this.x * this.x + this.y * this.y); } }
		public float sqrMagnitude { get { return this.x * this.x + this.y * this.y; } }

		public Vector2 normalized
		{
			get
			{
				float m = this.magnitude;
				return m > 1E-05f ? new Vector2(this.x / m, this.y / m) : Vector2.zero;
			}
		}

		public void Set(float newX, float newY)
		{
			this.x = newX;
			this.y = newY;
		}

		public static float Angle(Vector2 from, Vector2 to)
		{
			return (float)Math.Acos(Mathf.Clamp(Vector2.Dot(from.normalized, to.normalized), -1f, 1f)) * 57.29578f;
		}

		public static float Dot(Vector2 lhs, Vector2 rhs)
		{
			return lhs.x * rhs.x + lhs.y * rhs.y;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x + b.x, a.y + b.y);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x - b.x, a.y - b.y);
		}

		public static Vector2 operator -(Vector2 a)
		{
			return new Vector2(-a.x, -a.y);
		}

		public static Vector2 operator *(Vector2 a, float d)
		{
			return new Vector2(a.x * d, a.y * d);
		}

		public static Vector2 operator *(float d, Vector2 a)
		{
			return new Vector2(a.x * d, a.y * d);
		}

		public static bool operator ==(Vector2 lhs, Vector2 rhs)
		{
			return (lhs - rhs).sqrMagnitude < 9.99999944E-11f;
		}

		public static bool operator !=(Vector2 lhs, Vector2 rhs)
		{
			return !(lhs == rhs);
		}

		public static implicit operator Vector2(Vector3 v)
		{
			return new Vector2(v.x, v.y);
		}

		public static implicit operator Vector3(Vector2 v)
		{
			return new Vector3(v.x, v.y, 0f);
		}

		public override string ToString()
		{
			return string.Format("({0:F1}, {1:F1})", this.x, this.y);
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3(float x, float y)
		{
			this.x = x;
			this.y = y;
			this.z = 0f;
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }
		public float magnitude { get { return (float)Math.Sqrt(this.sqrMagnitude); } }
		public float sqrMagnitude { get { return this.x * this.x + this.y * this.y + this.z * this.z; } }

		public Vector3 normalized
		{
			get
			{
				float m = this.magnitude;
				return m > 1E-05f ? this * (1f / m) : Vector3.zero;
			}
		}

		public static float Distance(Vector3 a, Vector3 b)
		{
			return (a - b).magnitude;
		}

		public static float Dot(Vector3 lhs, Vector3 rhs)
		{
			return lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;
		}

		public static Vector3 Cross(Vector3 lhs, Vector3 rhs)
		{
			return new Vector3(lhs.y * rhs.z - lhs.z * rhs.y, lhs.z * rhs.x - lhs.x * rhs.z, lhs.x * rhs.y - lhs.y * rhs.x);
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp(t, 0f, 1f);
			return a + (b - a) * t;
		}

		public static Vector3 Max(Vector3 lhs, Vector3 rhs)
		{
			return new Vector3(Math.Max(lhs.x, rhs.x), Math.Max(lhs.y, rhs.y), Math.Max(lhs.z, rhs.z));
		}

		public static Vector3 Min(Vector3 lhs, Vector3 rhs)
		{
			return new Vector3(Math.Min(lhs.x, rhs.x), Math.Min(lhs.y, rhs.y), Math.Min(lhs.z, rhs.z));
		}

		public static Vector3 Scale(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		public static float SqrMagnitude(Vector3 a)
		{
			return a.sqrMagnitude;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator -(Vector3 a)
		{
			return new Vector3(-a.x, -a.y, -a.z);
		}

		public static Vector3 operator *(Vector3 a, float d)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		public static Vector3 operator *(float d, Vector3 a)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		public static bool operator ==(Vector3 lhs, Vector3 rhs)
		{
			return (lhs - rhs).sqrMagnitude < 9.99999944E-11f;
		}

		public static bool operator !=(Vector3 lhs, Vector3 rhs)
		{
			return !(lhs == rhs);
		}

		public override string ToString()
		{
			return string.Format("({0:F1}, {1:F1}, {2:F1})", this.x, this.y, this.z);
		}
	}

	public struct Vector4
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public Vector4(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = 0f;
		}

		public static Vector4 zero { get { return new Vector4(0f, 0f, 0f, 0f); } }
		public static Vector4 operator +(Vector4 a, Vector4 b)
		{
			return new Vector4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
		}

		public static Vector4 operator -(Vector4 a, Vector4 b)
		{
			return new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
		}

		public static Vector4 operator *(Vector4 a, float d)
		{
			return new Vector4(a.x * d, a.y * d, a.z * d, a.w * d);
		}

		public static bool operator ==(Vector4 lhs, Vector4 rhs)
		{
			Vector4 d = lhs - rhs;
			return d.x * d.x + d.y * d.y + d.z * d.z + d.w * d.w < 9.99999944E-11f;
		}

		public static bool operator !=(Vector4 lhs, Vector4 rhs)
		{
			return !(lhs == rhs);
		}

		public static implicit operator Vector3(Vector4 v)
		{
			return new Vector3(v.x, v.y, v.z);
		}
	}

	public struct Quaternion
	{
		internal float x;
		internal float y;
		internal float z;
		internal float w;

		internal Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public Vector3 eulerAngles
		{
			get
			{
				float m00 = 1f - 2f * (this.y * this.y + this.z * this.z);
				float m02 = 2f * (this.x * this.z + this.w * this.y);
				float m10 = 2f * (this.x * this.y + this.w * this.z);
				float m11 = 1f - 2f * (this.x * this.x + this.z * this.z);
				float m12 = 2f * (this.y * this.z - this.w * this.x);
				float m20 = 2f * (this.x * this.z - this.w * this.y);
				float m22 = 1f - 2f * (this.x * this.x + this.y * this.y);
				double pitch = Math.Asin(Math.Clamp(-m12, -1f, 1f));
				double yaw;
				double roll;
				if (Math.Abs(m12) < 0.9999f)
				{
					yaw = Math.Atan2(m02, m22);
					roll = Math.Atan2(m10, m11);
				}
				else
				{
					yaw = Math.Atan2(-m20, m00);
					roll = 0.0;
				}
				return new Vector3(Quaternion.Wrap(pitch), Quaternion.Wrap(yaw), Quaternion.Wrap(roll));
			}
			set
			{
				this = Quaternion.Euler(value);
			}
		}

		public static Quaternion Euler(float x, float y, float z)
		{
			return Quaternion.Mul(Quaternion.Mul(Quaternion.AngleAxis(y, Vector3.up), Quaternion.AngleAxis(x, Vector3.right)), Quaternion.AngleAxis(z, Vector3.forward));
		}

		public static Quaternion Euler(Vector3 euler)
		{
			return Quaternion.Euler(euler.x, euler.y, euler.z);
		}

		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			Vector3 from = fromDirection.normalized;
			Vector3 to = toDirection.normalized;
			float d = Vector3.Dot(from, to);
			if (d >= 0.999999f)
			{
				return Quaternion.identity;
			}
			if (d <= -0.999999f)
			{
				Vector3 axis = Vector3.Cross(Vector3.right, from);
				if (axis.sqrMagnitude < 1E-06f)
				{
					axis = Vector3.Cross(Vector3.up, from);
				}
				return Quaternion.AngleAxis(180f, axis);
			}
			Vector3 c = Vector3.Cross(from, to);
			return Quaternion.Normalize(new Quaternion(c.x, c.y, c.z, 1f + d));
		}

		public static Quaternion LookRotation(Vector3 forward)
		{
			Vector3 f = forward.normalized;
			if (f == Vector3.zero)
			{
				return Quaternion.identity;
			}
			Vector3 r = Vector3.Cross(Vector3.up, f).normalized;
			if (r == Vector3.zero)
			{
				return Quaternion.FromToRotation(Vector3.forward, f);
			}
			Vector3 u = Vector3.Cross(f, r);
			float m00 = r.x, m10 = r.y, m20 = r.z, m01 = u.x, m11 = u.y, m21 = u.z, m02 = f.x, m12 = f.y, m22 = f.z;
			float trace = m00 + m11 + m22;
			float s;
			if (trace > 0f)
			{
				s = (float)Math.Sqrt(trace + 1f) * 2f;
				return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, s / 4f);
			}
			if (m00 > m11 && m00 > m22)
			{
				s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				return new Quaternion(s / 4f, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			if (m11 > m22)
			{
				s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				return new Quaternion((m01 + m10) / s, s / 4f, (m12 + m21) / s, (m02 - m20) / s);
			}
			s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
			return new Quaternion((m02 + m20) / s, (m12 + m21) / s, s / 4f, (m10 - m01) / s);
		}

		public static Vector3 operator *(Quaternion rotation, Vector3 point)
		{
			Vector3 q = new Vector3(rotation.x, rotation.y, rotation.z);
			Vector3 t = Vector3.Cross(q, point) * 2f;
			return point + t * rotation.w + Vector3.Cross(q, t);
		}

		internal static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 n = axis.normalized;
			double half = angle * Mathf.Deg2Rad * 0.5;
			float s = (float)Math.Sin(half);
			return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
		}

		internal static Quaternion Mul(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		internal static Quaternion Inverse(Quaternion q)
		{
			return new Quaternion(-q.x, -q.y, -q.z, q.w);
		}

		private static Quaternion Normalize(Quaternion q)
		{
			float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}

		private static float Wrap(double radians)
		{
			float degrees = (float)(radians * 57.295779513082323) % 360f;
			return (degrees < 0f ? degrees + 360f : degrees) + 0f;
		}
	}

	public struct Matrix4x4
	{
		internal System.Numerics.Matrix4x4 n;

		internal Matrix4x4(System.Numerics.Matrix4x4 transposed)
		{
			this.n = transposed;
		}

		public Vector3 MultiplyPoint(Vector3 v)
		{
			System.Numerics.Vector4 r = System.Numerics.Vector4.Transform(new System.Numerics.Vector4(v.x, v.y, v.z, 1f), this.n);
			return new Vector3(r.X / r.W, r.Y / r.W, r.Z / r.W);
		}

		public Vector3 MultiplyVector(Vector3 v)
		{
			System.Numerics.Vector3 r = System.Numerics.Vector3.TransformNormal(new System.Numerics.Vector3(v.x, v.y, v.z), this.n);
			return new Vector3(r.X, r.Y, r.Z);
		}

		public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar)
		{
			System.Numerics.Matrix4x4 m = System.Numerics.Matrix4x4.Identity;
			m.M11 = 2f / (right - left);
			m.M22 = 2f / (top - bottom);
			m.M33 = -2f / (zFar - zNear);
			m.M41 = -(right + left) / (right - left);
			m.M42 = -(top + bottom) / (top - bottom);
			m.M43 = -(zFar + zNear) / (zFar - zNear);
			return new Matrix4x4(m);
		}

		public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			return new Matrix4x4(rhs.n * lhs.n);
		}

		internal static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			return new Matrix4x4(System.Numerics.Matrix4x4.CreateScale(s.x, s.y, s.z)
				* System.Numerics.Matrix4x4.CreateFromQuaternion(new System.Numerics.Quaternion(q.x, q.y, q.z, q.w))
				* System.Numerics.Matrix4x4.CreateTranslation(pos.x, pos.y, pos.z));
		}

		internal Matrix4x4 Inverse()
		{
			System.Numerics.Matrix4x4 inv;
			System.Numerics.Matrix4x4.Invert(this.n, out inv);
			return new Matrix4x4(inv);
		}
	}

	public struct Mathf
	{
		public const float Deg2Rad = 0.0174532924f;
		public static readonly float Epsilon = float.Epsilon;
		public const float Infinity = float.PositiveInfinity;
		public const float NegativeInfinity = float.NegativeInfinity;

		public static float Abs(float f)
		{
			return Math.Abs(f);
		}

		public static int Abs(int value)
		{
			return Math.Abs(value);
		}

		public static float Ceil(float f)
		{
			return (float)Math.Ceiling(f);
		}

		public static int CeilToInt(float f)
		{
			return (int)Math.Ceiling(f);
		}

		public static float Floor(float f)
		{
			return (float)Math.Floor(f);
		}

		public static int FloorToInt(float f)
		{
			return (int)Math.Floor(f);
		}

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static float Min(float a, float b)
		{
			return a < b ? a : b;
		}

		public static int Min(int a, int b)
		{
			return a < b ? a : b;
		}

		public static float Max(float a, float b)
		{
			return a > b ? a : b;
		}

		public static int Max(int a, int b)
		{
			return a > b ? a : b;
		}

		public static float Max(params float[] values)
		{
			float max = 0f;
			for (int i = 0; i < values.Length; i++)
			{
				if (i == 0 || values[i] > max)
				{
					max = values[i];
				}
			}
			return max;
		}

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Mathf.Clamp(t, 0f, 1f);
		}

		public static float Pow(float f, float p)
		{
			return (float)Math.Pow(f, p);
		}

		public static float Sqrt(float f)
		{
			return (float)Math.Sqrt(f);
		}

		public static float Sign(float f)
		{
			return f >= 0f ? 1f : -1f;
		}

		public static float Sin(float f)
		{
			return (float)Math.Sin(f);
		}

		public static float Cos(float f)
		{
			return (float)Math.Cos(f);
		}

		public static float DeltaAngle(float current, float target)
		{
			float delta = (target - current) - (float)Math.Floor((target - current) / 360f) * 360f;
			return delta > 180f ? delta - 360f : delta;
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color(float r, float g, float b)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = 1f;
		}

		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
		public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }

		public static Color Lerp(Color a, Color b, float t)
		{
			t = Mathf.Clamp(t, 0f, 1f);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		public static Color operator +(Color a, Color b)
		{
			return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
		}

		public static bool operator ==(Color lhs, Color rhs)
		{
			return new Vector4(lhs.r, lhs.g, lhs.b, lhs.a) == new Vector4(rhs.r, rhs.g, rhs.b, rhs.a);
		}

		public static bool operator !=(Color lhs, Color rhs)
		{
			return !(lhs == rhs);
		}
	}

	public struct Color32
	{
		internal byte r;
		internal byte g;
		internal byte b;
		public byte a;

		public Color32(byte r, byte g, byte b, byte a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static implicit operator Color32(Color c)
		{
			return new Color32(Color32.ToByte(c.r), Color32.ToByte(c.g), Color32.ToByte(c.b), Color32.ToByte(c.a));
		}

		private static byte ToByte(float f)
		{
			return (byte)Math.Round(Mathf.Clamp(f, 0f, 1f) * 255f);
		}
	}

	public struct Rect
	{
		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public float x { get; set; }
		public float y { get; set; }
		public float width { get; set; }
		public float height { get; set; }

		public float xMin
		{
			get { return this.x; }
			set { this.width = this.x + this.width - value; this.x = value; }
		}

		public float xMax
		{
			get { return this.x + this.width; }
			set { this.width = value - this.x; }
		}

		public float yMin
		{
			get { return this.y; }
			set { this.height = this.y + this.height - value; this.y = value; }
		}

		public float yMax
		{
			get { return this.y + this.height; }
			set { this.height = value - this.y; }
		}

		public Vector2 center
		{
			get { return new Vector2(this.x + this.width / 2f, this.y + this.height / 2f); }
			set { this.x = value.x - this.width / 2f; this.y = value.y - this.height / 2f; }
		}
	}

	public struct Bounds
	{
		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.extents = size * 0.5f;
		}

		public Vector3 center { get; set; }
		public Vector3 extents { get; set; }

		public Vector3 size
		{
			get { return this.extents * 2f; }
			set { this.extents = value * 0.5f; }
		}

		public void Encapsulate(Bounds bounds)
		{
			Vector3 min = Vector3.Min(this.center - this.extents, bounds.center - bounds.extents);
			Vector3 max = Vector3.Max(this.center + this.extents, bounds.center + bounds.extents);
			this.center = (min + max) * 0.5f;
			this.extents = (max - min) * 0.5f;
		}
	}

	public struct Ray
	{
		private Vector3 dir;

		internal Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.dir = direction.normalized;
		}

		public Vector3 origin { get; set; }

		public Vector3 direction
		{
			get { return this.dir; }
			set { this.dir = value.normalized; }
		}
	}

	public class Random
	{
		private static System.Random generator = new System.Random(0);

		public static float Range(float min, float max)
		{
			return min + (max - min) * (float)Random.generator.NextDouble();
		}

		public static int Range(int min, int max)
		{
			return max > min ? Random.generator.Next(min, max) : min;
		}
	}
}
