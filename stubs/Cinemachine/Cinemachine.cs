// Stand-in for Cinemachine 3 (Unity.Cinemachine): cameras with priorities and a brain that puts its Camera at the live one (the enabled camera of highest priority, the most recently enabled or prioritized on a tie); no blends, no procedural motion.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Unity.Cinemachine
{
    // Disabled, a camera has the default priority 0; enabled, it has Value.
    [Serializable]
    public struct PrioritySettings
    {
        public bool Enabled;
        public int Value { get; set; }

        public static implicit operator int(PrioritySettings priority) => priority.Enabled ? priority.Value : 0;
        public static implicit operator PrioritySettings(int priority) => new PrioritySettings { Enabled = true, Value = priority };
    }

    public class CinemachineCamera : MonoBehaviour
    {
        static long activations;

        public Transform Follow;
        public PrioritySettings Priority;
        [NonSerialized] internal long activation;

        void OnEnable() => activation = ++activations;

        // Puts this camera first among those of equal priority.
        public void Prioritize() => activation = ++activations;

        public void ForceCameraPosition(Vector3 pos, Quaternion rot) => transform.SetPositionAndRotation(pos, rot);
    }

    public class CinemachineBlend { }

    public class CinemachineBrain : MonoBehaviour
    {
        // Cuts are instant here, so there is never a blend in progress.
        public CinemachineBlend ActiveBlend { get; set; }

        public CinemachineCamera ActiveVirtualCamera
        {
            get
            {
                CinemachineCamera live = null;
                foreach (CinemachineCamera cam in Object.FindObjectsByType<CinemachineCamera>(FindObjectsSortMode.None))
                {
                    if (!cam.isActiveAndEnabled) continue;
                    int priority = cam.Priority, best = live == null ? 0 : live.Priority;
                    if (live == null || priority > best || (priority == best && cam.activation > live.activation)) live = cam;
                }
                return live;
            }
        }

        void LateUpdate()
        {
            CinemachineCamera live = ActiveVirtualCamera;
            if (live != null) transform.SetPositionAndRotation(live.transform.position, live.transform.rotation);
        }
    }

    public class CinemachineOrbitalFollow : MonoBehaviour { }
}
