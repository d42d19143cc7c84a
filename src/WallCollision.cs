/*
 * Each physics step casts four rays from the body's position against the wall layer: straight left
 * and right, plus forward-left and forward-right at 1.25 times the distance. Each hit yaws the
 * body away from that side. Turning is an instant change in angular velocity, so staying against a
 * wall keeps adding spin every step.
 */
using UnityEngine;

public class WallCollision : MonoBehaviour
{
    [Tooltip("Layer représentant les murs.")]
    public LayerMask wallLayer;

    [Tooltip("Force de répulsion en cas de contact.")]
    public float repulsionForce = 50f;

    [Tooltip("Distance maximale du raycast.")]
    public float rayDistance = 1f;

    private Rigidbody body;

    void Start()
    {
        body = GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        if (body == null) return;

        // Directions locales
        Vector3 left = -transform.right;
        Vector3 right = transform.right;
        Vector3 forward = transform.forward;
        Vector3 backward = -transform.forward;

        // Directions diagonales pondérées pour détection plus proche
        Vector3 diagLeft = (left + forward).normalized;
        Vector3 diagLeftBack = (left + backward).normalized;
        Vector3 diagRight = (right + forward).normalized;
        Vector3 diagRightBack = (right + backward).normalized;

        // Raycasts
        CheckCollision(left, right, rayDistance); // gauche → forces vers la droite
        CheckCollision(diagLeft, right, rayDistance * 1.25f); // gauche diagonale plus loin

        CheckCollision(right, left, rayDistance); // droite → forces vers la gauche
        CheckCollision(diagRight, left, rayDistance * 1.25f); // droite diagonale plus loin
    }

    void CheckCollision(Vector3 rayDir, Vector3 forceDir, float distance)
    {
        if (Physics.Raycast(transform.position, rayDir, out RaycastHit hit, distance, wallLayer))
        {
            // Rays pointing to the right give -1, a negative spin about up that turns the nose
            // left, away from the wall; rays pointing left give +1.
            float torqueDirection = Vector3.Dot(rayDir, transform.right) > 0 ? -1f : 1f;
            // VelocityChange ignores mass, so the default of 50 adds 5 rad/s per hit, and a side
            // where both rays hit gets 10 in one step.
            body.AddTorque(transform.up * torqueDirection * repulsionForce*0.1f, ForceMode.VelocityChange);
        }
    }


    /// <summary>
    /// Draws the same four rays in the editor.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Vector3 left = -transform.right;
        Vector3 right = transform.right;
        Vector3 forward = transform.forward;
        Vector3 backward = -transform.forward;

        Vector3 diagLeft = (left + forward).normalized;
        Vector3 diagLeftBack = (left + backward).normalized;
        Vector3 diagRight = (right + forward).normalized;
        Vector3 diagRightBack = (right + backward).normalized;

        Gizmos.DrawRay(transform.position, left * rayDistance);
        Gizmos.DrawRay(transform.position, diagLeft * (rayDistance * 1.25f));

        Gizmos.DrawRay(transform.position, right * rayDistance);
        Gizmos.DrawRay(transform.position, diagRight * (rayDistance * 1.25f));
    }
}
