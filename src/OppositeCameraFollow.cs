/*
 * Keeps this object behind the car, opposite its direction of travel and raised by height, turned
 * to look at it; car and rigidbody are copied from the parent CMSwapCameraBaseV3 once both are
 * set.
 */
using UnityEngine;

public class OppositeCameraFollow : MonoBehaviour
{
    [SerializeField]
    public Transform target;
    [SerializeField]
    public Rigidbody targetRb;

    public float distance = 8;
    public float height = 4;

    [Range(0f,1f)]
    public float smoothSpeed = 0.5f;

    private Vector3 velocity = Vector3.zero;

    private void Awake()
    {
        
    }

    private void LateUpdate()
    {
        if (target == null || targetRb == null)
        {
            if (GetComponentInParent<CMSwapCameraBaseV3>().carTransform != null && GetComponentInParent<CMSwapCameraBaseV3>().carRb != null)
            {
                target = GetComponentInParent<CMSwapCameraBaseV3>().carTransform;
                targetRb = GetComponentInParent<CMSwapCameraBaseV3>().carRb;
            }
            return;
        }

        // Velocity is normalized, so with distance 8 and height 4 the goal is 8 units against the
        // motion and 4 up at any speed; a stopped car normalizes to zero, putting the goal just
        // above it.
        Vector3 backward = targetRb.linearVelocity;
        backward.Normalize();
        Vector3 targetPosition = target.position - backward * distance + Vector3.up * height;

        transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref velocity, smoothSpeed);

        transform.LookAt(target);
    }
}
