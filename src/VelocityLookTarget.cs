/*
 * Moves lookTarget smoothly to a point distance ahead along the rigidbody's velocity, or ahead
 * along forward when the car is nearly still.
 */
using UnityEngine;

public class VelocityLookTarget : MonoBehaviour
{
    [SerializeField] public Transform lookTarget;  
    [SerializeField] public Rigidbody rb;          
    [SerializeField] public float distance = 5f;  
    [SerializeField] public float smoothSpeed = 5f; 

    void Update()
    {
        Vector3 velocity = rb.linearVelocity;
        Vector3 targetPos;

        // Below 0.1 the velocity direction is unreliable, so the transform's forward is used
        // instead.
        if (velocity.magnitude > 0.1f)
        {
            targetPos = transform.position + velocity.normalized * distance;
        }
        else
        {
            targetPos = transform.position + transform.forward * distance;
        }

        // Closes deltaTime*smoothSpeed of the gap each frame, so the target trails smoothly rather
        // than jumping.
        lookTarget.position = Vector3.Lerp(lookTarget.position, targetPos, Time.deltaTime * smoothSpeed);
    }
    
}
