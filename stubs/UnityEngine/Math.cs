// Stand-in for the Unity engine: math types (they compute for real).
// Left-handed like Unity; formulas and tolerances follow Unity's own code. Only the members that
// the scripts in src/ or the other stand-in files use are here.
using System;
using System.Globalization;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => new Vector2(0f, 0f);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
		public float magnitude => (float)Math.Sqrt(x * x + y * y);
		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
		public override string ToString() => "(" + x.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + ", " + y.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + ")";
	}

	public struct Vector3 {
		const float kEpsilon = 1e-5f;
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public static Vector3 one => new Vector3(1f, 1f, 1f);
		public static Vector3 up => new Vector3(0f, 1f, 0f);
		public static Vector3 down => new Vector3(0f, -1f, 0f);
		public static Vector3 right => new Vector3(1f, 0f, 0f);
		public static Vector3 forward => new Vector3(0f, 0f, 1f);

		public void Set(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public Vector3 normalized { get { float m = magnitude; return m > kEpsilon ? this / m : zero; } }
		public void Normalize() { this = normalized; }

		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Cross(Vector3 a, Vector3 b) =>
			new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
			t = t < 0f ? 0f : t > 1f ? 1f : t;
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}
		/// Unsigned angle in degrees, 0 to 180; 0 when either vector is (almost) zero.
		public static float Angle(Vector3 from, Vector3 to) {
			float d = (float)Math.Sqrt(Dot(from, from) * Dot(to, to));
			if (d < 1e-15f) return 0f;
			float c = Dot(from, to) / d;
			return (float)Math.Acos(c < -1f ? -1f : c > 1f ? 1f : c) * Mathf.Rad2Deg;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		// Unity's == is approximate: the difference must be shorter than 1e-5.
		public static bool operator ==(Vector3 a, Vector3 b) {
			float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
			return dx * dx + dy * dy + dz * dz < kEpsilon * kEpsilon;
		}
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		// Equals is exact and matches GetHashCode, so a Vector3 works as a Hashtable key.
		public override bool Equals(object other) =>
			other is Vector3 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
		public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
		public override string ToString() => "(" + F1(x) + ", " + F1(y) + ", " + F1(z) + ")";

		/// One decimal as Unity's Mono prints it: 7 significant digits, halves away from zero, no "-0.0".
		internal static string F1(float f) {
			double r = Math.Round(double.Parse(f.ToString("G7", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), 1, MidpointRounding.AwayFromZero);
			return (r == 0 ? 0.0 : r).ToString("F1", CultureInfo.InvariantCulture);
		}
	}

	public struct Vector4 {
		public float x, y, z, w;
		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
	}

	public struct Quaternion {
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

		/// Degrees; applied about z, then x, then y (q = qy * qx * qz).
		public static Quaternion Euler(float x, float y, float z) {
			float hx = x * Mathf.Deg2Rad * 0.5f, hy = y * Mathf.Deg2Rad * 0.5f, hz = z * Mathf.Deg2Rad * 0.5f;
			Quaternion qx = new Quaternion(MathF.Sin(hx), 0f, 0f, MathF.Cos(hx));
			Quaternion qy = new Quaternion(0f, MathF.Sin(hy), 0f, MathF.Cos(hy));
			Quaternion qz = new Quaternion(0f, 0f, MathF.Sin(hz), MathF.Cos(hz));
			return qy * qx * qz;
		}
		public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

		/// Euler angles in degrees, each in [0, 360), such that Euler(eulerAngles) gives this rotation.
		public Vector3 eulerAngles {
			get {
				float[] m = ToMatrix(this);
				float m12 = m[5];
				const float cut = (1f - 2f * 1.1920929e-7f) * (1f - 2f * 1.1920929e-7f);
				Vector3 v;
				if (m12 * m12 < cut) v = new Vector3(MathF.Asin(-m12), MathF.Atan2(m[2], m[8]), MathF.Atan2(m[3], m[4]));
				// Gimbal lock (x = +-90): only y - z or y + z is defined, so z is 0.
				else if (m12 < 0f) v = new Vector3(MathF.PI * 0.5f, MathF.Atan2(m[1], m[0]), 0f);
				else v = new Vector3(-MathF.PI * 0.5f, MathF.Atan2(-m[1], m[0]), 0f);
				return MakePositive(MakePositive(v, 2f * MathF.PI, -0.0001f) * Mathf.Rad2Deg, 360f, -0.0001f * Mathf.Rad2Deg);
			}
		}
		static Vector3 MakePositive(Vector3 e, float full, float negFlip) {
			return new Vector3(Wrap(e.x, full, negFlip), Wrap(e.y, full, negFlip), Wrap(e.z, full, negFlip));
		}
		static float Wrap(float a, float full, float negFlip) {
			return a < negFlip ? a + full : a > full + negFlip ? a - full : a;
		}

		/// Rotation by angle degrees about axis (identity for a zero axis).
		public static Quaternion AngleAxis(float angle, Vector3 axis) {
			float mag = axis.magnitude;
			if (mag <= 1e-6f) return identity;
			float h = angle * Mathf.Deg2Rad * 0.5f, s = MathF.Sin(h) / mag;
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(h));
		}

		/// Unity's Inverse is the conjugate (quaternions here are unit length).
		public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

		public static Quaternion FromToRotation(Vector3 from, Vector3 to) {
			float fm = from.magnitude, tm = to.magnitude;
			if (fm < 1e-5f || tm < 1e-5f) return identity;
			return FromMatrix(FromToMatrix(from / fm, to / tm));
		}

		public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
		/// Rotation whose z axis points along forward and whose y axis leans toward upwards.
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
			float mag = forward.magnitude;
			if (mag < 1e-5f) return identity;
			Vector3 zA = forward / mag;
			Vector3 xA = Vector3.Cross(upwards, zA);
			float xm = xA.magnitude;
			if (xm < 1e-5f) return FromMatrix(FromToMatrix(Vector3.forward, zA));
			xA /= xm;
			Vector3 yA = Vector3.Cross(zA, xA);
			return FromMatrix(new float[] { xA.x, yA.x, zA.x, xA.y, yA.y, zA.y, xA.z, yA.z, zA.z });
		}

		public static Quaternion operator *(Quaternion l, Quaternion r) => new Quaternion(
			l.w * r.x + l.x * r.w + l.y * r.z - l.z * r.y,
			l.w * r.y + l.y * r.w + l.z * r.x - l.x * r.z,
			l.w * r.z + l.z * r.w + l.x * r.y - l.y * r.x,
			l.w * r.w - l.x * r.x - l.y * r.y - l.z * r.z);

		public static Vector3 operator *(Quaternion q, Vector3 p) {
			float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
			float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2, xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
			float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
			return new Vector3(
				(1f - (yy + zz)) * p.x + (xy - wz) * p.y + (xz + wy) * p.z,
				(xy + wz) * p.x + (1f - (xx + zz)) * p.y + (yz - wx) * p.z,
				(xz - wy) * p.x + (yz + wx) * p.y + (1f - (xx + yy)) * p.z);
		}

		public override string ToString() =>
			"(" + Vector3.F1(x) + ", " + Vector3.F1(y) + ", " + Vector3.F1(z) + ", " + Vector3.F1(w) + ")";

		// 3x3 rotation matrices below are float[9], row-major.
		internal static float[] ToMatrix(Quaternion q) {
			float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
			float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2, xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
			float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
			return new float[] {
				1f - (yy + zz), xy - wz, xz + wy,
				xy + wz, 1f - (xx + zz), yz - wx,
				xz - wy, yz + wx, 1f - (xx + yy) };
		}

		// Shoemake's method, as in Unity; the result is normalized.
		static Quaternion FromMatrix(float[] m) {
			float[] q = new float[4];
			float trace = m[0] + m[4] + m[8];
			if (trace > 0f) {
				float root = MathF.Sqrt(trace + 1f);
				q[3] = 0.5f * root;
				root = 0.5f / root;
				q[0] = (m[7] - m[5]) * root;
				q[1] = (m[2] - m[6]) * root;
				q[2] = (m[3] - m[1]) * root;
			} else {
				int i = 0;
				if (m[4] > m[0]) i = 1;
				if (m[8] > m[i * 4]) i = 2;
				int j = (i + 1) % 3, k = (j + 1) % 3;
				float root = MathF.Sqrt(m[i * 4] - m[j * 4] - m[k * 4] + 1f);
				q[i] = 0.5f * root;
				root = 0.5f / root;
				q[3] = (m[k * 3 + j] - m[j * 3 + k]) * root;
				q[j] = (m[j * 3 + i] + m[i * 3 + j]) * root;
				q[k] = (m[k * 3 + i] + m[i * 3 + k]) * root;
			}
			float mag = MathF.Sqrt(q[0] * q[0] + q[1] * q[1] + q[2] * q[2] + q[3] * q[3]);
			if (mag < float.Epsilon) return identity;
			return new Quaternion(q[0] / mag, q[1] / mag, q[2] / mag, q[3] / mag);
		}

		// Rotation taking unit vector f to unit vector t (Moller and Hughes, as in Unity).
		static float[] FromToMatrix(Vector3 f, Vector3 t) {
			const float eps = 0.000001f;
			Vector3 v = Vector3.Cross(f, t);
			float e = Vector3.Dot(f, t);
			if (e > 1f - eps) return new float[] { 1f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 1f };
			if (e < -1f + eps) {
				// Half turn: maps (f, up, left) to (-f, up, -left).
				Vector3 left = new Vector3(0f, f.z, -f.y);
				if (Vector3.Dot(left, left) < eps) left = new Vector3(-f.z, 0f, f.x);
				left /= MathF.Sqrt(Vector3.Dot(left, left));
				Vector3 up = Vector3.Cross(left, f);
				float[] r = new float[9];
				float[] fa = { f.x, f.y, f.z }, ua = { up.x, up.y, up.z }, la = { left.x, left.y, left.z };
				for (int a = 0; a < 3; a++)
					for (int b = 0; b < 3; b++) r[a * 3 + b] = -fa[a] * fa[b] + ua[a] * ua[b] - la[a] * la[b];
				return r;
			}
			float h = (1f - e) / Vector3.Dot(v, v);
			float hvx = h * v.x, hvz = h * v.z, hvxy = hvx * v.y, hvxz = hvx * v.z, hvyz = hvz * v.y;
			return new float[] {
				e + hvx * v.x, hvxy - v.z, hvxz + v.y,
				hvxy + v.z, e + h * v.y * v.y, hvyz - v.x,
				hvxz - v.y, hvyz + v.x, e + hvz * v.z };
		}
	}

	/// mRC is row R, column C. Points are columns: p' = M * p.
	public struct Matrix4x4 {
		public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

		public static Matrix4x4 identity {
			get { Matrix4x4 m = new Matrix4x4(); m.m00 = m.m11 = m.m22 = m.m33 = 1f; return m; }
		}

		/// <summary>
		/// Get only: assigning through m[row, column] does not compile here, unlike Unity's
		/// Matrix4x4, whose indexer also sets an element.
		/// </summary>
		public float this[int row, int column] {
			get {
				switch (row + column * 4) {
					case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
					case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
					case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
					case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		public Vector4 GetColumn(int i) => new Vector4(this[0, i], this[1, i], this[2, i], this[3, i]);

		/// Translation, then rotation, then scale: TRS(t, r, s) * p = t + r * Scale(s, p).
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) {
			float[] r = Quaternion.ToMatrix(q);
			Matrix4x4 m;
			m.m00 = r[0] * s.x; m.m01 = r[1] * s.y; m.m02 = r[2] * s.z; m.m03 = pos.x;
			m.m10 = r[3] * s.x; m.m11 = r[4] * s.y; m.m12 = r[5] * s.z; m.m13 = pos.y;
			m.m20 = r[6] * s.x; m.m21 = r[7] * s.y; m.m22 = r[8] * s.z; m.m23 = pos.z;
			m.m30 = 0f; m.m31 = 0f; m.m32 = 0f; m.m33 = 1f;
			return m;
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) {
			float[] x = a.ToArray(), y = b.ToArray(), r = new float[16];
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					r[i * 4 + j] = x[i * 4] * y[j] + x[i * 4 + 1] * y[4 + j] + x[i * 4 + 2] * y[8 + j] + x[i * 4 + 3] * y[12 + j];
			return FromArray(r);
		}

		/// Gauss-Jordan with partial pivoting; a singular matrix gives the zero matrix, as in Unity.
		public Matrix4x4 inverse {
			get {
				float[] src = ToArray();
				float[,] w = new float[4, 8];
				for (int i = 0; i < 4; i++) {
					for (int j = 0; j < 4; j++) w[i, j] = src[i * 4 + j];
					w[i, 4 + i] = 1f;
				}
				for (int c = 0; c < 4; c++) {
					int p = c;
					for (int i = c + 1; i < 4; i++) if (Math.Abs(w[i, c]) > Math.Abs(w[p, c])) p = i;
					if (w[p, c] == 0f) return new Matrix4x4();
					if (p != c) for (int j = 0; j < 8; j++) { float t = w[c, j]; w[c, j] = w[p, j]; w[p, j] = t; }
					float inv = 1f / w[c, c];
					for (int j = 0; j < 8; j++) w[c, j] *= inv;
					for (int i = 0; i < 4; i++) {
						if (i == c) continue;
						float f = w[i, c];
						if (f != 0f) for (int j = 0; j < 8; j++) w[i, j] -= f * w[c, j];
					}
				}
				float[] r = new float[16];
				for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) r[i * 4 + j] = w[i, 4 + j];
				return FromArray(r);
			}
		}

		/// Full projective transform, divided by w.
		public Vector3 MultiplyPoint(Vector3 p) {
			Vector3 v = MultiplyPoint3x4(p);
			float w = 1f / (m30 * p.x + m31 * p.y + m32 * p.z + m33);
			return new Vector3(v.x * w, v.y * w, v.z * w);
		}
		/// Affine transform: rotation, scale and translation, no projection.
		public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
			m00 * p.x + m01 * p.y + m02 * p.z + m03,
			m10 * p.x + m11 * p.y + m12 * p.z + m13,
			m20 * p.x + m21 * p.y + m22 * p.z + m23);
		/// Direction transform: the upper 3x3 only, no translation.
		public Vector3 MultiplyVector(Vector3 v) => new Vector3(
			m00 * v.x + m01 * v.y + m02 * v.z,
			m10 * v.x + m11 * v.y + m12 * v.z,
			m20 * v.x + m21 * v.y + m22 * v.z);

		float[] ToArray() => new float[] { m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33 };
		static Matrix4x4 FromArray(float[] a) {
			Matrix4x4 m;
			m.m00 = a[0]; m.m01 = a[1]; m.m02 = a[2]; m.m03 = a[3];
			m.m10 = a[4]; m.m11 = a[5]; m.m12 = a[6]; m.m13 = a[7];
			m.m20 = a[8]; m.m21 = a[9]; m.m22 = a[10]; m.m23 = a[11];
			m.m30 = a[12]; m.m31 = a[13]; m.m32 = a[14]; m.m33 = a[15];
			return m;
		}
	}

	public static class Mathf {
		public static float MoveTowards(float current, float target, float maxDelta) {
			if (Math.Abs(target - current) <= maxDelta) return target;
			return current + Math.Sign(target - current) * maxDelta;
		}
		public const float PI = 3.14159274f;
		public const float Deg2Rad = PI * 2f / 360f;
		public const float Rad2Deg = 1f / Deg2Rad;
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Atan(float f) => (float)Math.Atan(f);
		public static float Sqrt(float f) => (float)Math.Sqrt(f);
		public static float Abs(float f) => Math.Abs(f);
		public static float Max(float a, float b) => a > b ? a : b;
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Floor(float f) => (float)Math.Floor(f);
		/// 1 for zero and positive values, -1 for negative ones.
		public static float Sign(float f) => f >= 0f ? 1f : -1f;
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }
		public static Color red => new Color(1f, 0f, 0f, 1f);
		public static Color blue => new Color(0f, 0f, 1f, 1f);
		public static Color white => new Color(1f, 1f, 1f, 1f);
		public static Color yellow => new Color(1f, 0.921568632f, 0.0156862754f, 1f);
		public static Color clear => new Color(0f, 0f, 0f, 0f);
		public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
		// Approximate, like Unity: equal when the RGBA difference is shorter than 1e-5.
		public static bool operator ==(Color l, Color r) {
			float dr = l.r - r.r, dg = l.g - r.g, db = l.b - r.b, da = l.a - r.a;
			return dr * dr + dg * dg + db * db + da * da < 1e-5f * 1e-5f;
		}
		public static bool operator !=(Color l, Color r) => !(l == r);
		public override bool Equals(object other) =>
			other is Color c && r.Equals(c.r) && g.Equals(c.g) && b.Equals(c.b) && a.Equals(c.a);
		public override int GetHashCode() =>
			r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);
	}

	public struct Bounds {
		Vector3 c, e;
		public Bounds(Vector3 center, Vector3 size) { c = center; e = size * 0.5f; }
		public Vector3 center => c;
		public Vector3 extents => e;
		public Vector3 size => e * 2f;
		public Vector3 min => c - e;
		public Vector3 max => c + e;
		/// Grows the box so that it holds point.
		public void Encapsulate(Vector3 point) {
			Vector3 lo = c - e, hi = c + e;
			lo = new Vector3(Min(lo.x, point.x), Min(lo.y, point.y), Min(lo.z, point.z));
			hi = new Vector3(Max(hi.x, point.x), Max(hi.y, point.y), Max(hi.z, point.z));
			e = (hi - lo) * 0.5f;
			c = lo + e;
		}
		/// True when the two boxes overlap (touching counts).
		public bool Intersects(Bounds b) {
			return min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
		}
		static float Min(float a, float b) => a < b ? a : b;
		static float Max(float a, float b) => a > b ? a : b;
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		/// Min edges inside, max edges outside.
		public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
	}

	/// Only named by `using Random = UnityEngine.Random;` in the scripts; nothing draws from it.
	public static class Random { }
}
