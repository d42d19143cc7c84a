// Stand-in for UnityEngine (physics module): Rigidbody with mass, velocities, damping, gravity, constraints and forces in each ForceMode, integrated by Physics every fixed step.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64
    }

    public class Rigidbody : Component
    {
        static Rigidbody() => Physics.Hook();

        float m_Mass = 1f;
        // Forces and torques gathered since the last step: per second (Force, Acceleration) and at once (Impulse, VelocityChange).
        [NonSerialized] Vector3 accel, deltaV, angAccel, deltaW;

        public float mass { get => m_Mass; set => m_Mass = MathF.Max(value, 1e-7f); }
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => Add(ref accel, ref deltaV, force, mode);
        // The inertia is taken as the mass about every axis.
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => Add(ref angAccel, ref deltaW, torque, mode);

        void Add(ref Vector3 perSecond, ref Vector3 atOnce, Vector3 v, ForceMode mode)
        {
            if (isKinematic) return;
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) v /= m_Mass;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) perSecond += v; else atOnce += v;
        }

        internal void Integrate(float dt)
        {
            if (!isKinematic)
            {
                Vector3 v = linearVelocity + accel * dt + deltaV;
                if (useGravity) v += Physics.gravity * dt;
                v /= 1f + linearDamping * dt;
                Vector3 w = Freeze((angularVelocity + angAccel * dt + deltaW) / (1f + angularDamping * dt));
                linearVelocity = v;
                angularVelocity = w;
                transform.position += v * dt;
                if (w.sqrMagnitude > 0f)
                    transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * transform.rotation;
            }
            accel = deltaV = angAccel = deltaW = Vector3.zero;
        }

        // Zeroes the rotation axes the constraints freeze.
        Vector3 Freeze(Vector3 v)
        {
            int c = (int)constraints >> 4;
            return new Vector3((c & 1) != 0 ? 0f : v.x, (c & 2) != 0 ? 0f : v.y, (c & 4) != 0 ? 0f : v.z);
        }
    }
}
