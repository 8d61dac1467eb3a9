// Plain stand-in for the Unity engine, which can't be had here: the math types that the game's
// scripts call, as Unity defines them (left-handed, y up, z forward, angles in degrees).
using System;
using System.Globalization;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) { }
        internal N.Vector3 n { get { return new N.Vector3(x, y, z); } }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

        public float magnitude { get { return n.Length(); } }
        public Vector3 normalized { get { return Normalize(this); } }

        public static Vector3 Normalize(Vector3 v) { var m = v.magnitude; return m > 1e-5f ? v / m : zero; }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(N.Vector3.Cross(a.n, b.n)); }
        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * Mathf.Clamp01(t); }

        public static Vector3 Project(Vector3 vector, Vector3 onNormal)
        {
            var sqr = N.Vector3.Dot(onNormal.n, onNormal.n);
            return sqr < 1e-15f ? zero : onNormal * (N.Vector3.Dot(vector.n, onNormal.n) / sqr);
        }

        public static float Angle(Vector3 from, Vector3 to)
        {
            var d = from.magnitude * to.magnitude;
            return d < 1e-15f ? 0 : MathF.Acos(Mathf.Clamp(N.Vector3.Dot(from.n, to.n) / d, -1, 1)) * Mathf.Rad2Deg;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.n + b.n); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.n - b.n); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.n * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.n / d); }
    }

    public struct Quaternion
    {
        internal N.Quaternion q;

        internal Quaternion(N.Quaternion q) { this.q = q; }

        public static Quaternion identity { get { return new Quaternion(N.Quaternion.Identity); } }

        // Turns about z, then x, then y: System.Numerics' roll, pitch and yaw.
        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            return new Quaternion(N.Quaternion.CreateFromAxisAngle(axis.normalized.n, angle * Mathf.Deg2Rad));
        }

        // z along forward, y as near to upwards as it can be.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            var z = forward.normalized;
            var x = Vector3.Cross(upwards, z).normalized;
            var y = Vector3.Cross(z, x);
            return new Quaternion(N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(
                x.x, x.y, x.z, 0, y.x, y.y, y.z, 0, z.x, z.y, z.z, 0, 0, 0, 0, 1)));
        }

        public static float Angle(Quaternion a, Quaternion b)
        {
            return MathF.Acos(Mathf.Min(Mathf.Abs(N.Quaternion.Dot(a.q, b.q)), 1)) * 2 * Mathf.Rad2Deg;
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            return new Quaternion(N.Quaternion.Slerp(a.q, b.q, Mathf.Clamp01(t)));
        }

        internal Quaternion inverse { get { return new Quaternion(N.Quaternion.Inverse(q)); } }

        public static Quaternion operator *(Quaternion a, Quaternion b) { return new Quaternion(a.q * b.q); }
        public static Vector3 operator *(Quaternion a, Vector3 v) { return new Vector3(N.Vector3.Transform(v.n, a.q)); }
    }

    public struct Matrix4x4
    {
        // Kept in System.Numerics' row-vector layout, the transpose of Unity's: Unity's a * b is b * a here.
        internal N.Matrix4x4 m;

        internal Matrix4x4(N.Matrix4x4 m) { this.m = m; }

        public static Matrix4x4 identity { get { return new Matrix4x4(N.Matrix4x4.Identity); } }
        public static Matrix4x4 Translate(Vector3 v) { return new Matrix4x4(N.Matrix4x4.CreateTranslation(v.n)); }
        public static Matrix4x4 Rotate(Quaternion q) { return new Matrix4x4(N.Matrix4x4.CreateFromQuaternion(q.q)); }

        internal static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            return new Matrix4x4(N.Matrix4x4.CreateScale(scale.n) * N.Matrix4x4.CreateFromQuaternion(rotation.q) * N.Matrix4x4.CreateTranslation(position.n));
        }

        internal Matrix4x4 inverse { get { N.Matrix4x4.Invert(m, out var i); return new Matrix4x4(i); } }

        public Vector3 MultiplyPoint3x4(Vector3 point) { return new Vector3(N.Vector3.Transform(point.n, m)); }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) { return new Matrix4x4(b.m * a.m); }
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Deg2Rad = PI / 180;
        public const float Rad2Deg = 180 / PI;

        public static float Cos(float f) { return MathF.Cos(f); }
        public static float Sin(float f) { return MathF.Sin(f); }
        public static float Floor(float f) { return MathF.Floor(f); }
        public static float Abs(float f) { return MathF.Abs(f); }
        public static float Pow(float f, float p) { return MathF.Pow(f, p); }
        public static float Min(float a, float b) { return MathF.Min(a, b); }
        // 1 for zero too.
        public static float Sign(float f) { return f >= 0 ? 1 : -1; }
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static float Clamp01(float value) { return Clamp(value, 0, 1); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

        // Takes the shorter way round the circle.
        public static float LerpAngle(float a, float b, float t)
        {
            var delta = ((b - a) % 360 + 360) % 360;
            if (delta > 180)
                delta -= 360;
            return a + delta * Clamp01(t);
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        // Leaves out max.
        public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }

        // Keeps max.
        public static float Range(float min, float max) { return min + (max - min) * random.Next(0x1000001) / 0x1000000; }

        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 p;
                do p = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (p.x * p.x + p.y * p.y > 1);
                return p;
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 p;
                do p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (p.magnitude > 1);
                return p;
            }
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color black { get { return new Color(0, 0, 0); } }
        public static Color white { get { return new Color(1, 1, 1); } }
        public static Color red { get { return new Color(1, 0, 0); } }
        public static Color yellow { get { return new Color(1, 0.92156863f, 0.015686275f); } }

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }
}
