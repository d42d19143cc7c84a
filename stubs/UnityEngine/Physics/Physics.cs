// Stand-in for UnityEngine (physics module): gravity, layer masks, Physics.Raycast, and the fixed step that moves rigidbodies, pushes them out of colliders and sends collision and trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Simplified physics step: each fixed step moves the rigidbodies, then treats every
    /// non-terrain collider as its world axis-aligned bounds, where Unity uses the real collider
    /// shapes, and pushes overlapping pairs apart. QueryTriggerInteraction here has no Collide
    /// value, unlike Unity.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public class Collision
    {
        /// <summary>
        /// Only the other collider is carried here, without the contact points, impulse or relative
        /// velocity that Unity's Collision gives.
        /// </summary>
        internal Collision(Collider other) => collider = other;
        public Collider collider { get; }
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
    }

    public struct LayerMask
    {
        // Unity's built-in layers; any other name gets the next free number the first time it is asked for.
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = names.IndexOf(layerName);
            // A name that is not defined gets the next free layer number here, while fewer than 32
            // are named; Unity's NameToLayer gives -1 for it.
            if (i < 0 && names.Count < 32) { names.Add(layerName); i = names.Count - 1; }
            return i;
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);
        const float ContactSkin = 1e-3f;
        static readonly Vector3 defaultGravity = new Vector3(0f, -9.81f, 0f);
        static HashSet<(Collider, Collider)> contacts = new(), triggers = new();

        public static Vector3 gravity { get; set; } = defaultGravity;

        static Physics()
        {
            Stubs.Host.OnFixedStep += Simulate;
            Stubs.Host.OnReset += () => { gravity = defaultGravity; contacts.Clear(); triggers.Clear(); };
        }

        // Touched by Rigidbody and Collider so the step is hooked up as soon as either exists.
        internal static void Hook() { }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Raycast(origin, direction, out _, maxDistance, layerMask);

        // Nearest hit among the enabled colliders on the mask's layers; triggers count unless asked to be ignored.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            bool found = false;
            var ray = new Ray(origin, direction);
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)) continue;
                if (c.Raycast(ray, out var hit, found ? hitInfo.distance : maxDistance)) { hitInfo = hit; found = true; }
            }
            return found;
        }

        static void Simulate(float dt)
        {
            foreach (var body in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None)) body.Integrate(dt);

            var cols = Array.FindAll(Object.FindObjectsByType<Collider>(FindObjectsSortMode.None), c => c.enabled);
            int n = cols.Length;
            var bodies = new Rigidbody[n];
            var boxes = new Bounds[n];
            for (int i = 0; i < n; i++) { bodies[i] = cols[i].attachedRigidbody; boxes[i] = cols[i].bounds; }

            var nowContacts = new HashSet<(Collider, Collider)>();
            var nowTriggers = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                {
                    // Pairs with no rigidbody, or on the same one, never meet.
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if (ra == rb) continue;
                    Collider a = cols[i], b = cols[j];
                    var key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    float depth = Depth(a, boxes[i], b, boxes[j], out Vector3 normal);
                    if (a.isTrigger || b.isTrigger) { if (depth > 0f) nowTriggers.Add(key); continue; }

                    float ia = InverseMass(ra), ib = InverseMass(rb);
                    if (ia + ib == 0f || depth <= -ContactSkin) continue;
                    nowContacts.Add(key);
                    if (depth <= 0f) continue;

                    // Pushed apart along the shallowest axis in inverse proportion to mass; the closing velocity is removed.
                    Vector3 push = normal * (depth / (ia + ib));
                    Move(ra, push * ia, bodies, boxes);
                    Move(rb, push * -ib, bodies, boxes);
                    float closing = Vector3.Dot(Velocity(ra) - Velocity(rb), normal);
                    if (closing < 0f)
                    {
                        // Only the part of the relative velocity along the normal is cancelled, so
                        // no friction is applied here, unlike Unity's default physic material.
                        Vector3 impulse = normal * (-closing / (ia + ib));
                        if (ia > 0f) ra.linearVelocity += impulse * ia;
                        if (ib > 0f) rb.linearVelocity -= impulse * ib;
                    }
                }

            // Only OnCollisionEnter is sent here; Unity also sends OnCollisionStay and
            // OnCollisionExit, which never come from this stub.
            foreach (var (a, b) in nowContacts)
                if (!contacts.Contains((a, b))) { Send(a, "OnCollisionEnter", new Collision(b)); Send(b, "OnCollisionEnter", new Collision(a)); }
            foreach (var (a, b) in nowTriggers)
            {
                string message = triggers.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter";
                Send(a, message, b);
                Send(b, message, a);
            }
            foreach (var (a, b) in triggers)
                if (!nowTriggers.Contains((a, b)) && a && b) { Send(a, "OnTriggerExit", b); Send(b, "OnTriggerExit", a); }
            contacts = nowContacts;
            triggers = nowTriggers;
        }

        // How deep a's box sits in b's (negative: apart), and the direction that pushes a out along the shallowest axis.
        static float Depth(Collider a, Bounds ba, Collider b, Bounds bb, out Vector3 normal)
        {
            if (b is TerrainCollider tb) return tb.Depth(ba, out normal);
            if (a is TerrainCollider ta) { float d = ta.Depth(bb, out normal); normal = -normal; return d; }
            Vector3 amin = ba.min, amax = ba.max, bmin = bb.min, bmax = bb.max;
            float best = float.PositiveInfinity;
            normal = Vector3.up;
            for (int i = 0; i < 3; i++)
            {
                float down = amax[i] - bmin[i], up = bmax[i] - amin[i];
                if (MathF.Min(down, up) < best) { best = MathF.Min(down, up); normal = Collider.Axis(i) * (down < up ? -1f : 1f); }
            }
            return best;
        }

        static float InverseMass(Rigidbody r) => r != null && !r.isKinematic ? 1f / r.mass : 0f;
        static Vector3 Velocity(Rigidbody r) => r != null ? r.linearVelocity : Vector3.zero;

        static void Move(Rigidbody r, Vector3 delta, Rigidbody[] bodies, Bounds[] boxes)
        {
            if (r == null || delta.sqrMagnitude == 0f) return;
            r.transform.position += delta;
            for (int k = 0; k < bodies.Length; k++)
                if (bodies[k] == r) boxes[k].center += delta;
        }

        // To the collider's object, and to its rigidbody's object when that is another one.
        static void Send(Collider c, string message, object arg)
        {
            if (!c) return;
            GameObject go = c.gameObject;
            go.SendMessage(message, arg);
            Rigidbody r = c.attachedRigidbody;
            if (r != null && r.gameObject != go) r.gameObject.SendMessage(message, arg);
        }
    }
}
