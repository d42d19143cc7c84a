/*
 * Decides each frame whether a car's drift smoke should show and how strong it should be, then
 * hands that state to a SmokeVFX. Awake finds the car controller and smoke component on this
 * object or its parents and links the two. LateUpdate reads drift state and hold time from the car
 * and raycasts down from the configured points to test ground contact. It then eases the smoke
 * amount toward a target and calls ApplyState. SmokeVFX does the spawning and stopping itself;
 * this component only feeds it an on/off flag and a 0–1 amount.
 */
using UnityEngine;

public class SmokeControllerVFX : MonoBehaviour
{
    [SerializeField] private CarController carController;
    [SerializeField] private SmokeVFX stylizedSmoke;

    [Header("Smoke Trigger")]
    [SerializeField] private float minPlayDriftDuration = 0.05f;
    [SerializeField] private float fullSmokeDriftDuration = 0.45f;
    /// <summary>
    /// Rate of the exponential easing; higher values reach the target faster.
    /// </summary>
    [SerializeField] private float smokeSmoothing = 12f;

    [Header("Raycast Ground Check")]
    [SerializeField] private LayerMask groundMask;
    /// <summary>
    /// Points whose positions start the ground rays; null entries are skipped.
    /// </summary>
    [SerializeField] private Transform[] pitch;
    [SerializeField] private bool requireAllPointsGrounded;
    [SerializeField] private float rayDistance = 1f;
    [SerializeField] private float rayStartHeight = 0.3f;

    [Header("Debug")]
    [SerializeField] private bool enableLogs;
    [SerializeField] private bool drawGroundRays;

    /// <summary>
    /// Eased 0–1 smoke amount carried between frames; it decays toward zero after drifting stops,
    /// so the effect can fade instead of cutting off.
    /// </summary>
    private float smoothedSmokeAmount;

    private void Awake()
    {
        if (carController == null)
        {
            carController = GetComponentInParent<CarController>();
        }

        if (stylizedSmoke == null)
        {
            stylizedSmoke = GetComponentInParent<SmokeVFX>();
        }

        if (stylizedSmoke != null)
        {
            stylizedSmoke.SendCarControllerToSmokeVFX(carController);
        }
    }

    private void LateUpdate()
    {
        if (carController == null || stylizedSmoke == null)
        {
            return;
        }

        bool isDrifting = carController.IsDrifting();
        float driftDuration = carController.GetDriftPressTime();
        bool isGrounded = IsTouchingGround();

        bool smokeShouldEngage =
            isDrifting &&
            isGrounded &&
            driftDuration > minPlayDriftDuration;

        float targetSmokeAmount;

        if (smokeShouldEngage)
        {
            // Maps hold time linearly: with 0.05 and 0.45, a 0.25 s drift gives (0.25 − 0.05) /
            // 0.4 = 0.5.
            targetSmokeAmount = Mathf.InverseLerp(
                minPlayDriftDuration,
                fullSmokeDriftDuration,
                driftDuration
            );
        }
        else
        {
            targetSmokeAmount = 0f;
        }

        targetSmokeAmount = Mathf.Clamp01(targetSmokeAmount);

        // The 1 − e^(−k·dt) factor makes the easing frame-rate independent: with smokeSmoothing 12
        // at 60 fps it is about 0.18, so each frame closes about 18% of the gap to the target.
        smoothedSmokeAmount = Mathf.Lerp(
            smoothedSmokeAmount,
            targetSmokeAmount,
            1f - Mathf.Exp(-smokeSmoothing * Time.deltaTime)
        );

        // Keep smoke active slightly while VFX stops
        bool smokeExist =
            isGrounded &&
            (smokeShouldEngage || smoothedSmokeAmount > 0.01f);

        if (enableLogs)
        {
            Debug.Log(
                $"[SmokeControllerVFX] drifting={isDrifting} | " +
                $"driftDuration={driftDuration:F2} | " +
                $"engaged={smokeShouldEngage} | " +
                $"smokeAmount={smoothedSmokeAmount:F2}"
            );
        }

        // SmokeVFX stops all instances when the flag is false or the amount is at most 0.01, and
        // the flag is true only while grounded.
        stylizedSmoke.ApplyState(
            smokeExist,
            smoothedSmokeAmount
        );
    }

    /// <summary>
    /// With requireAllPointsGrounded off, the first ray hit returns true; with it on, every
    /// non-null point must hit. Returns false when no points are set or all of them are null.
    /// </summary>
    private bool IsTouchingGround()
    {
        if (pitch == null || pitch.Length == 0)
        {
            return false;
        }

        int validPoints = 0;
        int groundedPoints = 0;

        for (int i = 0; i < pitch.Length; i++)
        {
            Transform point = pitch[i];

            if (point == null)
            {
                continue;
            }

            validPoints++;

            // Starting the ray above the point lets it catch ground slightly higher than the
            // point; with the defaults it spans from 0.3 above to 0.7 below.
            Vector3 rayOrigin = point.position + Vector3.up * rayStartHeight;

            bool grounded = Physics.Raycast(
                rayOrigin,
                Vector3.down,
                out RaycastHit hit,
                rayDistance,
                groundMask,
                QueryTriggerInteraction.Ignore
            );

            if (drawGroundRays)
            {
                Debug.DrawRay(
                    rayOrigin,
                    Vector3.down * rayDistance,
                    grounded ? Color.green : Color.red
                );
            }

            if (grounded)
            {
                groundedPoints++;

                if (!requireAllPointsGrounded)
                {
                    return true;
                }
            }
        }

        if (validPoints == 0)
        {
            return false;
        }

        // In the any-point mode this is reached only when no ray hit, so it yields false.
        return requireAllPointsGrounded && groundedPoints == validPoints;
    }
}
