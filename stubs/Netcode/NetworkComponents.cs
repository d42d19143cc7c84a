// Stand-in for Unity Netcode for GameObjects (Unity.Netcode.Components): NetworkAnimator forwards triggers to its Animator.
using UnityEngine;

namespace Unity.Netcode.Components
{
    public class NetworkAnimator : NetworkBehaviour
    {
        [SerializeField] Animator m_Animator;

        public Animator Animator { get => m_Animator; set => m_Animator = value; }

        public void SetTrigger(string triggerName) => m_Animator.SetTrigger(triggerName);
        public void ResetTrigger(string triggerName) => m_Animator.ResetTrigger(triggerName);
    }
}
