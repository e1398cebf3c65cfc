// Stand-in for UnityEngine's math types (Vector3, Quaternion, Bounds, Color, Mathf, Random):
// Unity is not served by any registry here. Only the members that src/ and the example call.
namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public float magnitude => (float)System.Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public override string ToString() =>
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        /// <summary>A turn of angle degrees about axis; a zero axis gives no turn.</summary>
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float length = axis.magnitude;
            if (length < 1e-6f)
                return identity;
            axis = axis / length;
            double half = angle * System.Math.PI / 360.0;
            float s = (float)System.Math.Sin(half);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)System.Math.Cos(half));
        }

        /// <summary>As Unity: z first, then x, then y.</summary>
        public static Quaternion Euler(float x, float y, float z) =>
            AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

        /// <summary>Facing forward, with Vector3.up as the up direction.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            // A zero forward returns identity here without any message. Unity also returns
            // identity but logs that the viewing vector is zero.
            if (forward.magnitude < 1e-6f)
                return identity;
            forward = forward / forward.magnitude;
            return Euler(Degrees(System.Math.Asin(-forward.y)), Degrees(System.Math.Atan2(forward.x, forward.z)), 0);
        }

        public Vector3 eulerAngles
        {
            get
            {
                Vector3 f = this * Vector3.forward, r = this * Vector3.right, u = this * Vector3.up;
                double pitch = System.Math.Asin(Mathf.Clamp(-f.y, -1, 1));
                if (System.Math.Abs(f.y) > 0.9999f)
                    return new Vector3(Wrap(Degrees(pitch)), Wrap(Degrees(System.Math.Atan2(-r.z, r.x))), 0);
                return new Vector3(Wrap(Degrees(pitch)), Wrap(Degrees(System.Math.Atan2(f.x, f.z))), Wrap(Degrees(System.Math.Atan2(r.y, u.y))));
            }
        }

        static float Degrees(double radians) => (float)(radians * 180.0 / System.Math.PI);
        static float Wrap(float degrees) => Mathf.Repeat(degrees, 360f);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v + 2w(q×v) + 2q×(q×v)
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Cross(u, v) * 2f;
            return v + t * q.w + Cross(u, t);
        }

        static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    /// <summary>An axis-aligned box.</summary>
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public bool Intersects(Bounds other) =>
            min.x <= other.max.x && max.x >= other.min.x &&
            min.y <= other.max.y && max.y >= other.min.y &&
            min.z <= other.max.z && max.z >= other.min.z;
    }

    /// <summary>Channels are kept unclamped, as Unity's Color does.</summary>
    public struct Color
    {
        /// <summary>
        /// Unity's Color also has an alpha channel a, which its three-argument constructor sets to
        /// 1. This stub keeps only r, g and b.
        /// </summary>
        public float r, g, b;

        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);

        /// <summary>Lerp along the shorter way round the circle.</summary>
        public static float LerpAngle(float a, float b, float t)
        {
            float delta = Repeat(b - a, 360f);
            if (delta > 180f)
                delta -= 360f;
            return a + delta * Clamp(t, 0, 1);
        }

        public static float Repeat(float t, float length) => Clamp(t - (float)System.Math.Floor(t / length) * length, 0, length);
    }

    public static class Random
    {
        static readonly System.Random source = new System.Random();

        /// <summary>A float in [min, max].</summary>
        public static float Range(float min, float max) => min + (float)source.NextDouble() * (max - min);
    }
}
