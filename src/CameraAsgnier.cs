/*
 * On the owning client only, hands this object's transform and Rigidbody to the scene's
 * OppositeCameraFollow as its target.
 */
using UnityEngine;
using Unity.Netcode;

public class CameraAsgnier : NetworkBehaviour
{
    public bool hasAssignedCamera = false;

    private void Update()
    {
        if (IsOwner && !hasAssignedCamera)
        {
            var camFollow = FindAnyObjectByType<OppositeCameraFollow>();

            if (camFollow == null)
            {
                Debug.LogWarning("CinemachineCamera not found in scene. Camera assignment skipped.");
                return;
            }

            camFollow.target = transform;
            camFollow.targetRb = GetComponent<Rigidbody>();
            // Set only after a successful hand-off, so a missing follower is retried next frame.
            hasAssignedCamera = true;

        }
    }
}
