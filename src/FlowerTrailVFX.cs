/*
 * Emits a looping flower-trail effect at each emit point while the car is inside a flower zone and
 * fast enough. Each LateUpdate measures the car's speed, smooths it, and applies a start/stop
 * threshold pair. It then maps the speed to a 0–1 factor that drives particle intensity and
 * projection velocity. UpdateInstances creates missing instances through FX_Manager and pushes
 * parameters to them every frame. fxInstances is indexed in parallel with emitPoints, and a null
 * slot means that point is not playing. Stopping hands every loop back to FX_Manager and clears
 * its slot.
 */
using UnityEngine;
using UnityEngine.VFX;
using Unity.Netcode;

public class FlowerTrailVFX : MonoBehaviour
{
    /// <summary>
    /// Key passed to FX_Manager.PlayFX for every emit point, so all points play the same effect.
    /// </summary>
    [SerializeField] private FX_Key key;
    [SerializeField] private CarController carController;
    /// <summary>
    /// One effect instance per entry; fxInstances uses the same indexes, and null entries here are
    /// skipped.
    /// </summary>
    [SerializeField] private Transform[] emitPoints;

    [SerializeField] private float minPlaySpeedKmH = 100f;
    /// <summary>
    /// Kept below minPlaySpeedKmH so a running trail survives small dips: with the defaults it
    /// starts at 100 km/h but only stops under 95 km/h.
    /// </summary>
    [SerializeField] private float stopSpeedKmh = 95f;
    /// <summary>
    /// Smoothed speed at which speed01 reaches 1, so intensity, backward push and upward push hit
    /// their maxima.
    /// </summary>
    [SerializeField] private float maxProjectionSpeedKmH = 180f;

    /// <summary>
    /// Rate of the exponential smoothing in LateUpdate; higher values follow the raw speed faster.
    /// </summary>
    [SerializeField] private float smoothing = 12f;

    [Header("Particules Spawn")]
    [SerializeField] private float minIntensity = 250f;
    [SerializeField] private float maxIntensity = 1000f;

    [Header("VFX Projection")]
    [SerializeField] private float minBackwardProjection = 0.5f;
    [SerializeField] private float maxBackwardProjection = 6f;

    [SerializeField] private float minUpVelocity = 0.2f;
    [SerializeField] private float maxUpVelocity = 3f;

    [Header("Wheel Shape")]
    [SerializeField] private Vector3 wheelShape = new Vector3(1f, 1f, 1f);

    [Header("Wind")]
    [SerializeField] private Vector3 flowerDirection = new Vector3(0.2f, 0f, 0.1f);

    [Header("Visual Console Debug")]
    [SerializeField] private bool enableLogs = false;

    /// <summary>
    /// Car position from the previous GetCarVelocity call, used for the position-difference
    /// velocity.
    /// </summary>
    private Vector3 previousPosition;

    private float smoothedSpeedKmH;

    private Rigidbody carRb;
    private FX_Instance[] fxInstances;

    /// <summary>
    /// Set only through SetLeafTrailActive; while false, LateUpdate stops the trail every frame
    /// regardless of speed.
    /// </summary>
    private bool isActiveInZone = false;

    /// <summary>
    /// Property names written with SetFloat and SetVector3; they must match the names exposed on
    /// the effect graph.
    /// </summary>
    private readonly string Intensity = "Intensity";
    private readonly string Speed = "Speed";
    private readonly string Speed01 = "Speed01";
    private readonly string Velocity = "Velocity";
    private readonly string WheelSize = "WheelSize";
    private readonly string WheelPosition = "WheelPosition";
    private readonly string FlowerDirection = "FlowerDirection";

    private void Awake()
    {
        if (carController == null)
        {
            carController = GetComponentInParent<CarController>();
        }

        if (carController != null)
        {
            carRb = carController.GetComponent<Rigidbody>();
            // Seeding the position keeps the first measured velocity from being taken against the
            // world origin.
            previousPosition = carController.transform.position;
        }

        if (emitPoints != null)
        {
            fxInstances = new FX_Instance[emitPoints.Length];
        }
    }

    private void Update()
    {
        if (carController == null) return;

        // Retries the lookup each frame in case the Rigidbody was not available in Awake; without
        // it Update stops here.
        if (carRb == null)
        {
            carRb = carController.GetComponent<Rigidbody>();
            if (carRb == null) return;
        }

        // Reallocates the slot array when emitPoints was resized, keeping indexes aligned with the
        // emit points.
        if (fxInstances == null || fxInstances.Length != emitPoints.Length)
        {
            if (emitPoints != null)
            {
                fxInstances = new FX_Instance[emitPoints.Length];
            }
        }
    }

    private void LateUpdate()
    {
        if (carController == null || emitPoints == null || emitPoints.Length == 0)
            return;

        Vector3 velocity = GetCarVelocity();
        // m/s times 3.6 gives km/h, e.g. 25 m/s is 90 km/h. The smoothing factor below, 1 -
        // exp(-smoothing·dt), does not depend on frame rate: at 60 fps with smoothing 12 it is
        // about 0.18, so each frame closes 18% of the gap to the raw speed.
        float speedKmH = velocity.magnitude * 3.6f;

        // 🔥 SMOOTH pour éviter clignotement
        smoothedSpeedKmH = Mathf.Lerp(
            smoothedSpeedKmH,
            speedKmH,
            1f - Mathf.Exp(-smoothing * Time.deltaTime)
        );

        // While any instance is alive the lower stopSpeedKmh applies; otherwise the trail must
        // reach minPlaySpeedKmH to start.
        float requiredSpeed = HasAnyActiveInstance()
            ? stopSpeedKmh
            : minPlaySpeedKmH;

        if (!isActiveInZone || smoothedSpeedKmH < requiredSpeed)
        {
            StopFlowerTrailVFX();
            return;
        }

        // Maps speed from minPlaySpeedKmH to maxProjectionSpeedKmH onto 0–1: 140 km/h gives 0.5
        // and an intensity of 625 with the defaults. Between stopSpeedKmh and minPlaySpeedKmH it
        // stays 0.
        float speed01 = Mathf.InverseLerp(
            minPlaySpeedKmH,
            maxProjectionSpeedKmH,
            smoothedSpeedKmH
        );

        speed01 = Mathf.Clamp01(speed01);

        float intensity = Mathf.Lerp(minIntensity, maxIntensity, speed01);

        Vector3 projectionVelocity = CalculateProjectionVelocity(speed01);

        UpdateInstances(
            intensity,
            smoothedSpeedKmH,
            speed01,
            projectionVelocity
        );
    }

    /// <summary>
    /// Clears each slot after stopping it, so HasAnyActiveInstance then reports false and a restart
    /// needs minPlaySpeedKmH again.
    /// </summary>
    private void StopFlowerTrailVFX()
    {
        if (fxInstances == null || fxInstances.Length == 0)
            return;

        Log("StopFlowerTrailVFX()");

        for (int i = 0; i < fxInstances.Length; i++)
        {
            if (fxInstances[i] == null) continue;
            FX_Manager.instance.StopLoop(fxInstances[i]);

            fxInstances[i] = null;
        }
    }

    /// <summary>
    /// previousPosition is refreshed on every call, even when the Rigidbody velocity is returned,
    /// so the position estimate is always one frame old at most. The 0.0001 s floor avoids dividing
    /// by a zero deltaTime.
    /// </summary>
    private Vector3 GetCarVelocity()
    {
        Vector3 currentPosition = carController.transform.position;

        Vector3 calculatedVelocity =
            (currentPosition - previousPosition) / Mathf.Max(Time.deltaTime, 0.0001f);

        previousPosition = currentPosition;

        bool isOffline =
            NetworkManager.Singleton == null ||
            !NetworkManager.Singleton.IsListening;

        // The Rigidbody velocity is used offline (no NetworkManager, or one not listening) or on
        // the owning peer; other peers use the position difference.
        if (carRb != null && (isOffline || carController.IsOwner))
        {
            return carRb.linearVelocity;
        }

        return calculatedVelocity;
    }

    /// <summary>
    /// Backward along the car's forward axis plus straight up, both scaled by speed01; at 0.5 with
    /// defaults this is 3.25 back and 1.6 up.
    /// </summary>
    private Vector3 CalculateProjectionVelocity(float _speed01)
    {
        Vector3 backwardProjection =
            -carController.transform.forward *
            Mathf.Lerp(
                minBackwardProjection,
                maxBackwardProjection,
                _speed01
            );

        Vector3 upVelocity =
            Vector3.up *
            Mathf.Lerp(
                minUpVelocity,
                maxUpVelocity,
                _speed01
            );

        return backwardProjection + upVelocity;
    }

    private void UpdateInstances(
        float _intensity,
        float _speedKmH,
        float _speed01,
        Vector3 _projectionVelocity
    )
    {
        // Missing instances are created lazily here, so playback starts on the first frame that
        // passes the zone and speed checks.
        for (int i = 0; i < emitPoints.Length; i++)
        {
            Transform emitPoint = emitPoints[i];

            if (emitPoint == null)
                continue;

            if (fxInstances[i] == null)
            {
                fxInstances[i] = FX_Manager.instance.PlayFX(
                    key,
                    emitPoint.position,
                    carController.transform.rotation
                );

                // A failed PlayFX ends the loop for this frame, skipping later emit points;
                // creation is retried on the next frame.
                if (fxInstances[i] == null)
                {
                    LogError($"PlayFX returned NULL for emit point {i}");
                    return;
                }

                Log($"PlayFX OK for emit point {i}");
            }

            Component currentFx = fxInstances[i];

            // Instances are moved and rotated every frame to track the emit point and the car.
            currentFx.transform.position = emitPoint.position;

            currentFx.transform.rotation =
                carController.transform.rotation;

            // Only a VisualEffectInstance receives parameters; other FX_Instance types are just
            // positioned.
            VisualEffectInstance vfxInstance =
                currentFx as VisualEffectInstance;

            if (vfxInstance != null)
            {
                vfxInstance.SetFloat(
                    Intensity,
                    _intensity
                );

                vfxInstance.SetFloat(
                    Speed,
                    _speedKmH
                );

                vfxInstance.SetFloat(
                    Speed01,
                    _speed01
                );

                vfxInstance.SetVector3(
                    Velocity,
                    _projectionVelocity
                );

                vfxInstance.SetVector3(
                    WheelSize,
                    wheelShape
                );

                vfxInstance.SetVector3(
                    WheelPosition,
                    emitPoint.position
                );

                vfxInstance.SetVector3(
                    FlowerDirection,
                    flowerDirection
                );
            }
        }
    }

    /// <summary>
    /// A single non-null slot counts as playing, which selects the lower stop threshold.
    /// </summary>
    private bool HasAnyActiveInstance()
    {
        if (fxInstances == null)
            return false;

        for (int i = 0; i < fxInstances.Length; i++)
        {
            if (fxInstances[i] != null)
                return true;
        }

        return false;
    }

    /// <summary>
    /// All three log helpers print nothing unless enableLogs is set, errors included.
    /// </summary>
    private void Log(string message)
    {
        if (!enableLogs)
            return;

        Debug.Log(
            $"[FlowerTrailVFX][{name}] {message}"
        );
    }

    private void LogWarning(string message)
    {
        if (!enableLogs)
            return;

        Debug.LogWarning(
            $"[FlowerTrailVFX][{name}] {message}"
        );
    }

    private void LogError(string message)
    {
        if (!enableLogs)
            return;

        Debug.LogError(
            $"[FlowerTrailVFX][{name}] {message}"
        );
    }

    /// <summary>
    /// Called by FlowerZones on zone enter and exit; deactivating stops the instances at once
    /// instead of on the next LateUpdate.
    /// </summary>
    public void SetLeafTrailActive(bool _active)
    {
        isActiveInZone = _active;

        if (!_active)
        {
            StopFlowerTrailVFX();
        }
    }
}
