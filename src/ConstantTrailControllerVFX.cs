/*
 * Decides each LateUpdate whether the car's ground trail should show and how strong it is, and
 * hands both values to ConstantTrailVFX through ApplyState. Awake resolves the car and the trail
 * from parents when they are unassigned, and links them. The trail is active only above
 * minCarSpeedKmh, on the ground and while not drifting. Its 0-1 strength is eased toward the
 * target, so it fades rather than jumps.
 */
using Kart;
using Unity.Netcode;
using UnityEngine;

public class ConstantTrailControllerVFX : MonoBehaviour
{
    [SerializeField] private CarController carController;
    [SerializeField] private ConstantTrailVFX trailVFX;

    [Header("TrailTrigger")]
    [SerializeField] private float minCarSpeedKmh = 30f;
    [SerializeField] private float fullTrailSpeedKmh = 240f;
    [SerializeField] private float speedSmoothing = 12f;

    [Header("Raycast")]
    [SerializeField] private LayerMask groundMask;
    [SerializeField] private Transform[] pitch;
    [SerializeField] private float rayDistance = 1f;
    [SerializeField] private bool requireAllPointsGrounded = false;
    [SerializeField] private bool drawGroundRays = true;

    [Header("Debug")]
    [SerializeField] private bool enableLogs = false;

    private Rigidbody carRb;
    private Vector3 previousPosition;
    private bool hasPreviousPosition;
    private float smoothedSpeed01;

    private void Awake()
    {
        if (carController == null)
        {
            carController = GetComponentInParent<CarController>();
        }

        if (trailVFX == null)
        {
            trailVFX = GetComponentInParent<ConstantTrailVFX>();
        }

        if (carController != null)
        {
            carRb = carController.GetComponent<Rigidbody>();
        }

        if (trailVFX != null)
        {
            trailVFX.SendCarControllerToTrailVFX(carController);
        }
    }

    private void LateUpdate()
    {
        if (carController == null || trailVFX == null)
        {
            return;
        }

        float speedKmh = GetCarSpeedKmh();
        bool isTouchingGround = IsTouchingGround();

        bool shouldActivate =
            speedKmh > minCarSpeedKmh &&
            isTouchingGround &&
            !carController.IsDrifting();

        // Strength maps minCarSpeedKmh..fullTrailSpeedKmh onto 0..1; with the defaults, 135 km/h
        // gives (135-30)/210 = 0.5.
        float targetSpeed01 = shouldActivate
            ? Mathf.InverseLerp(minCarSpeedKmh, fullTrailSpeedKmh, speedKmh)
            : 0f;

        targetSpeed01 = Mathf.Clamp01(targetSpeed01);

        // This easing is frame-rate independent: at 60 fps with speedSmoothing 12 the factor is 1
        // - e^-0.2, about 0.18, so each frame covers about 18% of the remaining gap.
        smoothedSpeed01 = Mathf.Lerp(
            smoothedSpeed01,
            targetSpeed01,
            1f - Mathf.Exp(-speedSmoothing * Time.deltaTime)
        );

        trailVFX.ApplyState(shouldActivate, smoothedSpeed01);

        if (enableLogs)
        {
            Debug.Log(
                $"[ConstantTrailControllerVFX][{name}] " +
                $"speedKmh={speedKmh:F1} | " +
                $"active={shouldActivate} | " +
                $"speed01={smoothedSpeed01:F2}"
            );
        }
    }

    /// <summary>
    /// Each pitch point casts down from 0.3 above itself, so the ray reaches rayDistance - 0.3
    /// below the point. Null points are skipped. In any-point mode the first hit returns true; in
    /// all-points mode every non-null point must hit. No valid points gives false.
    /// </summary>
    private bool IsTouchingGround()
    {
        if (pitch == null || pitch.Length == 0)
        {
            return false;
        }

        int valid = 0;
        int hit = 0;

        for (int i = 0; i < pitch.Length; i++)
        {
            Transform p = pitch[i];

            if (p == null)
            {
                continue;
            }

            valid++;

            Vector3 origin = p.position + Vector3.up * 0.3f;
            bool grounded = Physics.Raycast(origin, Vector3.down, out RaycastHit _, rayDistance, groundMask, QueryTriggerInteraction.Ignore);

            if (drawGroundRays)
            {
                Debug.DrawRay(origin, Vector3.down * rayDistance, grounded ? Color.green : Color.red);
            }

            if (!grounded)
            {
                continue;
            }

            hit++;

            if (!requireAllPointsGrounded)
            {
                return true;
            }
        }

        if (valid == 0)
        {
            return false;
        }

        return requireAllPointsGrounded && hit == valid;
    }

    private float GetCarSpeedKmh()
    {
        if (carController == null)
        {
            return 0f;
        }

        if (carRb == null)
        {
            carRb = carController.GetComponent<Rigidbody>();
        }

        Vector3 currentPosition = carController.transform.position;
        Vector3 fallbackVelocity = Vector3.zero;

        if (hasPreviousPosition)
        {
            // Velocity is taken from the position change since the last call. deltaTime is floored
            // at 0.0001 to avoid dividing by zero, and the first call yields zero.
            fallbackVelocity = (currentPosition - previousPosition) / Mathf.Max(Time.deltaTime, 0.0001f);
        }

        previousPosition = currentPosition;
        hasPreviousPosition = true;

        bool offlineOrSinglePlayer = NetworkManager.Singleton == null || !NetworkManager.Singleton.IsListening;
        // Rigidbody velocity is used offline or for the owned car; cars owned by other clients use
        // the position difference instead.
        Vector3 worldVelocity = carRb != null && (offlineOrSinglePlayer || carController.IsOwner)
            ? carRb.linearVelocity
            : fallbackVelocity;

        // Converts metres per second to km/h: 10 m/s gives 36 km/h.
        return worldVelocity.magnitude * 3.6f;
    }
}
