/*
 * Each LateUpdate this reads the car controller's drift press time and raycasts down from the
 * pitch transform to the ground. While that time is above 0.2 and ground is hit, it keeps one
 * TrailRenderer instance lying on the surface and one spark effect from FX_Manager at VFXPitch,
 * yellow below 1.3 and blue from 1.3 up. When either condition fails, the trail is detached and
 * left to fade and the spark is stopped. The fields trail and fxInstance hold the live instances,
 * and null means none, which makes the next drift create fresh ones.
 */
using UnityEngine;

public class TireDrag : MonoBehaviour
{
    [SerializeField] private GameObject tireDragPrefab;
    [SerializeField] private Transform pitch;

    [SerializeField] private Transform VFXPitch;
    [SerializeField] private CarController carController;
    [SerializeField] private LayerMask groundMask;


    [SerializeField] private float surfaceOffset = 0.01f;
    [SerializeField] private float rayDistance = 3f;
    [SerializeField] private Vector3 localOffset = new Vector3(0f, 2f, 0f);

    [SerializeField] private FX_Key fxYellowSparkKey;
    [SerializeField] private FX_Key fxBlueSparkKey;
    private FX_Instance fxInstance;


    private Transform wheel;
    private TrailRenderer trail;

    /// <summary>
    /// The wheel transform is only used to draw a debug ray.
    /// </summary>
    private void Start()
    {
        wheel = transform;

    }

    private void LateUpdate()
    {
        UpdateDriftVFX();
    }


    private void UpdateDriftVFX()
    {
        if (carController == null)
            return;

        float drift = carController.GetDriftPressTime();

        // The pose is found before the threshold check, so losing the ground ends the trail even
        // while the drift continues.
        bool hasTrailPose = TryGetTrailPose(out Vector3 _trailPosition, out Quaternion _trailRotation);

        // For example, 0.15 stops everything, 0.5 with a ground hit gives the yellow spark, and
        // 1.3 or more gives the blue one.
        if (drift <= 0.2f || !hasTrailPose)
        {
            StopTrailAndLetItFade();
            StopFxTrail();
            return;
        }

        EnsureTrail();
        // EnsureTrail leaves trail null when the prefab has no TrailRenderer.
        if (!trail) return;

        trail.transform.SetPositionAndRotation(_trailPosition, _trailRotation);

        // Apply blue trail if drift above threshold
        if (!trail.emitting) trail.emitting = true;

        FX_Key key = drift >= 1.3f ? fxBlueSparkKey : fxYellowSparkKey;

        StartFxTrail(key);

        // StartFxTrail can leave fxInstance null, for example when the key is null.
        if (fxInstance != null)
        {
            fxInstance.transform.position = VFXPitch.position;
            fxInstance.transform.rotation = VFXPitch.rotation;
        }
    }

    /// <summary>
    /// Returns false, with zero position and identity rotation, when a reference is missing or the
    /// ray hits nothing.
    /// </summary>
    private bool TryGetTrailPose(out Vector3 _trailPosition, out Quaternion _trailRotation)
    {
        _trailPosition = Vector3.zero;
        _trailRotation = Quaternion.identity;

        if (pitch == null || carController == null) return false;

        // Detecting the ground bellow the tire
        Vector3 origin = pitch.position + Vector3.up * 0.3f;

        // The ray starts 0.3 above the pitch, so with the default rayDistance of 3 it finds ground
        // up to 2.7 below the pitch.
        if (!Physics.Raycast(origin, Vector3.down, out RaycastHit _hit, rayDistance, groundMask)) return false;

        // Setting the trail exactly at the ground
        _trailPosition = _hit.point + _hit.normal * surfaceOffset;

        // The car's forward is flattened onto the ground plane. If it points along the normal,
        // normalizing gives a zero vector, and the code falls back to the pitch forward and then
        // to world forward.
        Vector3 forward = Vector3.ProjectOnPlane(carController.transform != null ? carController.transform.forward : pitch.forward, _hit.normal).normalized;
        if (forward.sqrMagnitude < 0.0001f) forward = Vector3.ProjectOnPlane(pitch.forward, _hit.normal).normalized;
        if (forward.sqrMagnitude < 0.0001f) forward = Vector3.forward;
        
        // Using the hit normal as up keeps the trail flush with slopes.
        Quaternion baseRotation = Quaternion.LookRotation(forward, _hit.normal);
        
        // Local orientation to be sure looking in the correct angle
        _trailRotation = baseRotation * Quaternion.Euler(90f, 1f, 1f);
        if (wheel != null) Debug.DrawRay(origin, wheel.forward * 2f, Color.blue);
        Debug.DrawRay(origin, Vector3.forward * 2f, Color.red);

        return true;
    }


    /// <summary>
    /// Clearing the field lets EnsureTrail create a new trail next time. Destroying after
    /// trail.time seconds lets the old points finish fading.
    /// </summary>
    private void StopTrailAndLetItFade()
    {
        if (!trail) return;

        trail.emitting = false;

        // Let a time to the line to fade
        TrailRenderer _trail = trail;
        trail = null;
        Destroy(_trail.gameObject, _trail.time);
    }

    /// <summary>
    /// The instance is kept while the key is unchanged. A yellow-to-blue switch stops the old
    /// effect before playing the new one.
    /// </summary>
    private void StartFxTrail(FX_Key _key)
    {
        if (_key == null) return;

        if (fxInstance == null)
        {
            fxInstance = FX_Manager.instance.PlayFX(_key, VFXPitch.position, VFXPitch.rotation);
            return;
        }

        if (fxInstance.key == _key)
            return;

        StopFxTrail();

        fxInstance = FX_Manager.instance.PlayFX(_key, VFXPitch.position, VFXPitch.rotation);
        return;
    }

    private void StopFxTrail()
    {
        if (fxInstance == null)
            return;

        FX_Manager.instance.StopFX(fxInstance);
        fxInstance = null;
    }

    private void EnsureTrail()
    {

        if (trail) return;

        // The trail is spawned unparented, so it stays in the world and only moves when
        // UpdateDriftVFX repositions it.
        var go = Instantiate(tireDragPrefab, pitch.position, Quaternion.identity);

        go.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        go.transform.localScale = Vector3.one;

        trail = go.GetComponent<TrailRenderer>();
        if (!trail)
        {
            Debug.LogError("TrailRenderer missing on prefab !");
            return;
        }

        float width = 1f;

        Gradient grad = new Gradient();
        grad.SetKeys(
            new GradientColorKey[]
            {
                new GradientColorKey(Color.white, 0f),
                new GradientColorKey(Color.white, 1f)
            },
            new GradientAlphaKey[]
            {
                new GradientAlphaKey(1f, 0f),
                new GradientAlphaKey(0.8f, 0.1f),
                new GradientAlphaKey(0.8f, 0.7f),
                new GradientAlphaKey(0f, 1f)
            }
        );

        trail.colorGradient = grad;
        // TransformZ alignment makes the rotation from TryGetTrailPose decide which way the strip
        // faces.
        trail.alignment = LineAlignment.TransformZ;
        trail.widthMultiplier = width;

        // Emission starts off and the trail is cleared, so no segment is drawn from the spawn
        // point before UpdateDriftVFX first places it.
        trail.emitting = false;
        trail.minVertexDistance = 0.2f;
        trail.Clear();
    }
}
