// A stand-in for the Unity engine's math types: vectors, rotations, matrices, boxes and random numbers.
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)System.Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Cross(Vector3 a, Vector3 b) => From(N.Vector3.Cross(a.Num, b.Num));
        public static Vector3 Min(Vector3 a, Vector3 b) => From(N.Vector3.Min(a.Num, b.Num));
        public static Vector3 Max(Vector3 a, Vector3 b) => From(N.Vector3.Max(a.Num, b.Num));
        internal N.Vector3 Num => new N.Vector3(x, y, z);
        internal static Vector3 From(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        internal N.Quaternion q;
        public static Quaternion identity => new Quaternion { q = N.Quaternion.Identity };
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { q = a.q * b.q };
        public static Vector3 operator *(Quaternion a, Vector3 v) => Vector3.From(N.Vector3.Transform(v.Num, a.q));
        public static Quaternion Inverse(Quaternion a) => new Quaternion { q = N.Quaternion.Inverse(a.q) };

        /// <summary>The shortest rotation that turns the direction from onto the direction to.</summary>
        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            N.Vector3 f = N.Vector3.Normalize(from.Num), t = N.Vector3.Normalize(to.Num);
            var dot = N.Vector3.Dot(f, t);
            var axis = N.Vector3.Cross(f, t);
            if (axis.LengthSquared() < 1e-12f)
            {
                if (dot > 0) return identity;
                axis = N.Vector3.Cross(f, System.Math.Abs(f.X) < 0.9f ? N.Vector3.UnitX : N.Vector3.UnitY);
            }
            var angle = (float)System.Math.Acos(System.Math.Clamp(dot, -1f, 1f));
            return new Quaternion { q = N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis), angle) };
        }

        public override string ToString() => $"({q.X:F2}, {q.Y:F2}, {q.Z:F2}, {q.W:F2})";
    }

    public struct Matrix4x4
    {
        internal N.Matrix4x4 m;
        /// <summary>
        /// Unlike Unity's MultiplyPoint, there is no division by w; the two agree for the affine
        /// matrices that transforms build.
        /// </summary>
        public Vector3 MultiplyPoint(Vector3 p) => Vector3.From(N.Vector3.Transform(p.Num, m));
        public Vector3 MultiplyVector(Vector3 v) => Vector3.From(N.Vector3.TransformNormal(v.Num, m));
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size => extents * 2;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;

        public void Encapsulate(Bounds b)
        {
            Vector3 lo = Vector3.Min(min, b.min), hi = Vector3.Max(max, b.max);
            center = (lo + hi) * 0.5f;
            extents = (hi - lo) * 0.5f;
        }

        public override string ToString() => $"Center: {center}, Extents: {extents}";
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1, 0, 0);
        public static Color blue => new Color(0, 0, 1);
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) => (int)System.Math.Floor(f);
        public static int CeilToInt(float f) => (int)System.Math.Ceiling(f);
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        /// <summary>
        /// A seed gives System.Random's sequence, not the one Unity gives for that seed.
        /// </summary>
        public static void InitState(int seed) => random = new System.Random(seed);
        /// <summary>The upper bound is left out, as in the engine.</summary>
        public static int Range(int min, int max) => max > min ? random.Next(min, max) : min;
        /// <summary>
        /// max itself is never returned here, while Unity's float Range includes it.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }
}
