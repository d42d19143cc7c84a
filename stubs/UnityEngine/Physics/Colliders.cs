// Stand-in for UnityEngine (physics module): Collider and BoxCollider with world bounds, ray casts and closest points on the real box.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        static Collider() => Physics.Hook();

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public abstract Bounds bounds { get; }
        public abstract Vector3 ClosestPoint(Vector3 position);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Vector3 d = ray.direction;
            if (!enabled || !Cast(ray.origin, d, maxDistance, out float t, out Vector3 n)) return false;
            hitInfo = new RaycastHit { point = ray.origin + d * t, normal = n, distance = t, collider = this };
            return true;
        }

        // Distance t (<= max) along the unit direction d to the first surface hit; a ray starting inside hits nothing, as in Unity.
        internal abstract bool Cast(Vector3 o, Vector3 d, float max, out float t, out Vector3 n);

        internal static Vector3 Abs(Vector3 v) => new Vector3(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z));

        internal static Vector3 Axis(int i) { var v = Vector3.zero; v[i] = 1f; return v; }

        // Clips the ray o + t d to the box lo..hi, narrowing t0..t1; axis and sign name the face entered after t0 (axis -1: none).
        internal static bool Slab(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, ref float t0, ref float t1, out int axis, out float sign)
        {
            axis = -1; sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float ta = (lo[i] - o[i]) / d[i], tb = (hi[i] - o[i]) / d[i], s = -1f;
                if (ta > tb) { (ta, tb) = (tb, ta); s = 1f; }
                if (ta > t0) { t0 = ta; axis = i; sign = s; }
                t1 = MathF.Min(t1, tb);
                if (t0 > t1) return false;
            }
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Transform tr = transform;
                Vector3 e = Abs(tr.TransformVector(new Vector3(size.x / 2f, 0f, 0f))) + Abs(tr.TransformVector(new Vector3(0f, size.y / 2f, 0f)))
                    + Abs(tr.TransformVector(new Vector3(0f, 0f, size.z / 2f)));
                return new Bounds(tr.TransformPoint(center), e * 2f);
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 e = size / 2f, p = transform.InverseTransformPoint(position) - center;
            return transform.TransformPoint(center + Vector3.Max(-e, Vector3.Min(e, p)));
        }

        // In the box's own space the ray keeps its parameter, so t is still the world distance.
        internal override bool Cast(Vector3 o, Vector3 d, float max, out float t, out Vector3 n)
        {
            Vector3 e = size / 2f;
            t = 0f; n = Vector3.up;
            float t1 = max;
            if (!Slab(transform.InverseTransformPoint(o) - center, transform.InverseTransformVector(d), -e, e, ref t, ref t1, out int axis, out float sign) || axis < 0)
                return false;
            n = transform.TransformDirection(Axis(axis) * sign).normalized;
            return true;
        }
    }
}
