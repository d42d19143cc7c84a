/*
 * Spawns and drives one looping drift-smoke effect per emit point through FX_Manager, keeping each
 * effect on the car and carrying its colors. SmokeControllerVFX links the car with
 * SendCarControllerToSmokeVFX and feeds the on/off flag and strength with ApplyState. LateUpdate
 * then samples car motion and either stops every instance or updates each one's position,
 * orientation, velocity, follow time and amount, spawning any instance that is missing. Colors are
 * chosen by scene name in Awake and can be swapped later through ApplyColorFromCollection, which
 * TunnelZone uses. The per-emitter arrays are indexed in step with emitPoints.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.VFX;

public class SmokeVFX : MonoBehaviour, ISmokeColorReceiver
{
    /// <summary>
    /// Speed in km/h at which follow time reaches maxFollowTime; minSpeedKmh gives the lower end of
    /// the range.
    /// </summary>
    [SerializeField] private float maxSpeedKmh = 180f;

    [Header("Release Local/World Pos")]
    [SerializeField] private float minFollowTime = 0.5f;
    [SerializeField] private float maxFollowTime = 1f;
    [SerializeField] private float followStrength = 1f;

    [Header("Pitch Offset")]
    [SerializeField] private Vector3 pitchPosOffset = new Vector3(
        0f,
        0.5f,
        0f
    );

    [Header("Smoke Color Collection")]
    [SerializeField] private SmokeColorCollection smokeColorCollection;
    /// <summary>
    /// Key passed to FX_Manager.PlayFX to choose which effect spawns.
    /// </summary>
    [SerializeField] private FX_Key key;

    /// <summary>
    /// One effect instance is kept per emit point; the instance array and the previous-position
    /// arrays share its indices.
    /// </summary>
    [SerializeField] private Transform[] emitPoints;

    [Header("Orientation")]
    [SerializeField] private Transform orientationRoot;
    /// <summary>
    /// When set, smoke points opposite the car's velocity instead of opposite the orientation's
    /// forward axis.
    /// </summary>
    [SerializeField] private bool smokeDirectionFromVelocity;

    [Header("Speed Mapping")]
    [SerializeField] private float minSpeedKmh;

    [Header("Color")]
    [SerializeField] private string defaultColorId = "DefaultColor";
    [SerializeField] private string flowerValleyColorId = "FlowerField";
    [SerializeField] private string flowerValleyTunnelColorId = "FlowerFieldTunnel";
    [SerializeField] private string snowValleyColorId = "SnowValley";
    [SerializeField] private string sandyMapColorId = "SandyMap";

    /// <summary>
    /// Current colors, white until a collection lookup succeeds; they are pushed to every live
    /// instance.
    /// </summary>
    private Color currentStartColor = Color.white;
    private Color currentEndColor = Color.white;
    private Color currentHighlightColor = Color.white;
    private Color currentHalftoneColor = Color.white;

    [Header("Visual Console Debug")]
    [SerializeField] private bool enableLogs;

    private CarController carController;
    /// <summary>
    /// Resolved from the car's GameObject; its velocity is used when this machine is authoritative
    /// over the car.
    /// </summary>
    private Rigidbody carRb;

    /// <summary>
    /// Last sampled car position; it is overwritten on every motion sample, so each delta covers
    /// one frame.
    /// </summary>
    private Vector3 previousPosition;
    private bool hasPreviousPosition;
    /// <summary>
    /// Longest per-frame emitter movement, in world units, sent to the effect; larger jumps are
    /// clamped to this length.
    /// </summary>
    [SerializeField] private float maxEmitterFrameDelta = 0.35f;

    /// <summary>
    /// These strings must match the exposed property names on the visual effect asset; a mismatch
    /// leaves that property unset.
    /// </summary>
    private readonly string WheelWorldPos = "WheelWorldPos";
    private readonly string WheelForward = "WheelForward";
    private readonly string WheelRight = "WheelRight";
    private readonly string WheelUp = "WheelUp";

    private readonly string CarVelocity = "CarVelocity";
    private readonly string SmokeDirection = "SmokeDirection";
    private readonly string SmokeAmount = "SmokeAmount";
    private readonly string Engaged = "Engaged";
    private readonly string Disengaged = "Disengaged";

    private readonly string carFrameDelta = "CarFrameDelta";

    private readonly string followTimeString = "FollowTime";
    private readonly string followStrengthString = "FollowStrength";

    private readonly string StartColorString = "StartColor";
    private readonly string EndColorString = "End Color";
    private readonly string HighlightColorString = "Highlight Color";
    private readonly string HalftoneColorString = "Halftone Color";

    /// <summary>
    /// Last spawn position per emit point, used for the per-frame delta; an entry is valid only
    /// where the matching flag is true.
    /// </summary>
    private Vector3[] previousSpawnPositions;
    private bool[] hasPreviousSpawnPositions;
    /// <summary>
    /// True when the previous LateUpdate updated instances; while it is false, emitter deltas stay
    /// zero so a re-engage does not jump.
    /// </summary>
    private bool wasEngagedLastFrame;

    /// <summary>
    /// Last values from ApplyState, read by LateUpdate to choose between stopping and updating.
    /// </summary>
    private bool currentEngaged;
    private float currentSmokeAmount;

    private FX_Instance[] fxInstances;

    /// <summary>
    /// Sizes the per-emitter arrays up front and applies the scene's smoke color before any
    /// instance exists.
    /// </summary>
    private void Awake()
    {
        if (emitPoints != null)
        {
            fxInstances = new FX_Instance[emitPoints.Length];
            previousSpawnPositions = new Vector3[emitPoints.Length];
            hasPreviousSpawnPositions = new bool[emitPoints.Length];
        }

        ApplySceneSmokeColor();
    }
    /// <summary>
    /// Re-creates the arrays if they were never sized. It also fills the Rigidbody and orientation
    /// root once a car is linked, if they are still unset.
    /// </summary>
    private void Update()
    {
        if (emitPoints != null)
        {
            if (fxInstances == null || fxInstances.Length == 0)
            {
                fxInstances = new FX_Instance[emitPoints.Length];
                previousSpawnPositions = new Vector3[emitPoints.Length];
                hasPreviousSpawnPositions = new bool[emitPoints.Length];
            }
        }

        if (carController != null && carRb == null)
        {
            carRb = carController.GetComponent<Rigidbody>();
        }

        if (orientationRoot == null && carController != null)
        {
            orientationRoot = carController.transform;
        }
    }

    private void LateUpdate()
    {
        if (carController == null)
        {
            return;
        }

        // Motion is sampled even while disengaged so previousPosition stays one frame old;
        // otherwise the first velocity after re-engaging would span the whole idle period.
        CarMotionData motion = GetCarMotionData();

        // Important: we still calculate motion, but we do NOT send it to VFX when disengaged.
        if (!currentEngaged || currentSmokeAmount <= 0.01f)
        {
            // Stopping clears every slot, so the next engaged frame spawns fresh instances.
            StopSmokeVFX();
            wasEngagedLastFrame = false;
            return;
        }

        if (emitPoints == null || emitPoints.Length == 0)
        {
            return;
        }

        if (!wasEngagedLastFrame)
        {
            // First frame after engaging again, reset local delta.
            motion.frameDelta = Vector3.zero;
        }

        // Converts m/s to km/h: 25 m/s gives 90 km/h; with the defaults (0 to 180) speed01 is 0.5
        // and followTime is Lerp(0.5, 1, 0.5) = 0.75.
        float speedKmh = motion.velocity.magnitude * 3.6f;

        float speed01 = Mathf.InverseLerp(minSpeedKmh, maxSpeedKmh, speedKmh);

        speed01 = Mathf.Clamp01(speed01);

        float followTime = Mathf.Lerp(minFollowTime, maxFollowTime, speed01);

        UpdateInstances(
        motion.velocity,
        motion.frameDelta,
        speedKmh,
        speed01,
        followTime
    );

        // Marks this frame as engaged, so next frame's emitter deltas are used.
        wasEngagedLastFrame = true;
    }

    private void StopSmokeVFX()
    {
        if (fxInstances == null || fxInstances.Length == 0)
        {
            return;
        }

        Log("StopSmokeVFX()");

        // Each live loop is stopped through FX_Manager and its slot cleared; empty slots are
        // skipped.
        for (int i = 0; i < fxInstances.Length; i++)
        {
            if (fxInstances[i] == null)
            {
                continue;
            }

            FX_Manager.instance.StopLoop(fxInstances[i]);
            fxInstances[i] = null;
        }
    }

    /// <summary>
    /// Finite-difference velocity from the car's transform, with a 0.0001 floor on frame time to
    /// avoid dividing by zero. It also advances previousPosition, so calling it in the same frame
    /// as GetCarMotionData would leave the second call with a zero delta.
    /// </summary>
    private Vector3 GetCarVelocity()
    {
        if (carController == null)
        {
            return Vector3.zero;
        }

        Vector3 currentPosition = carController.transform.position;
        Vector3 velocity = Vector3.zero;

        if (hasPreviousPosition)
        {
            velocity =
                (currentPosition - previousPosition) /
                Mathf.Max(Time.deltaTime, 0.0001f);
        }

        previousPosition = currentPosition;
        hasPreviousPosition = true;

        // Rigidbody velocity is used when no network session is listening or this machine owns the
        // car; other copies fall back to transform movement.
        bool isOfflineOrListenServer =
            Unity.Netcode.NetworkManager.Singleton == null ||
            !Unity.Netcode.NetworkManager.Singleton.IsListening;

        if (carRb != null && (isOfflineOrListenServer || carController.IsOwner))
        {
            return carRb.linearVelocity;
        }


        return velocity;
    }

    private void UpdateInstances(
    Vector3 _carVelocity,
    Vector3 _frameDelta,
    float _speedKmh,
    float _speed01,
    float _followTime
)
    {
        if (fxInstances == null || emitPoints == null)
        {
            return;
        }

        // Falls back to this object's transform when no car root is known.
        Transform orientation = orientationRoot != null
            ? orientationRoot
            : transform;

        Vector3 wheelForward = orientation.forward;
        Vector3 wheelRight = orientation.right;
        Vector3 wheelUp = orientation.up;

        Vector3 smokeDirection = CalculateSmokeDirection(
            _carVelocity,
            wheelForward
        );

        for (int i = 0; i < emitPoints.Length; i++)
        {
            Transform emitPoint = emitPoints[i];

            if (emitPoint == null)
            {
                continue;
            }

            // TransformVector applies the root's rotation and scale to the offset, so (0, 0.5, 0)
            // lifts the spawn along the car's up axis.
            Vector3 wheelWorldPosition =
    emitPoint.position +
    orientation.TransformVector(pitchPosOffset);

            Vector3 smoothedSpawnFrameDelta = Vector3.zero;

            // The delta is taken only when this emitter has a previous position and the last frame
            // was engaged; otherwise it stays zero.
            if (hasPreviousSpawnPositions[i] && wasEngagedLastFrame)
            {
                smoothedSpawnFrameDelta =
                    wheelWorldPosition -
                    previousSpawnPositions[i];

                // Clamping keeps teleports or respawns from flinging particles: with the default
                // limit, a 2-unit jump becomes a 0.35-unit delta.
                smoothedSpawnFrameDelta = Vector3.ClampMagnitude(
                    smoothedSpawnFrameDelta,
                    maxEmitterFrameDelta
                );
            }

            // Stored even if spawning below fails, so the next frame's delta still covers one
            // frame.
            previousSpawnPositions[i] = wheelWorldPosition;
            hasPreviousSpawnPositions[i] = true;

            // Instances spawn lazily at the spawn point, with the root's rotation, on the first
            // engaged frame for each slot.
            if (fxInstances[i] == null)
            {
                fxInstances[i] = FX_Manager.instance.PlayFX(
                    key,
                    wheelWorldPosition,
                    orientation.rotation
                );

                if (fxInstances[i] == null)
                {
                    LogError($"PlayFX returned NULL for emit point {i}");
                    // A failed spawn skips this emitter for the frame; because the slot stays
                    // null, the spawn is retried next frame.
                    continue;
                }
            }

            Component fx = fxInstances[i];

            // Position and rotation are set every frame so the effect follows the wheel.
            fx.transform.position = wheelWorldPosition;
            fx.transform.rotation = orientation.rotation;

            // Only VisualEffectInstance components receive properties; other instance types are
            // only moved.
            if (fx is VisualEffectInstance vfx)
            {
                vfx.SetVector3(WheelWorldPos, wheelWorldPosition);
                vfx.SetVector3(WheelForward, wheelForward);
                vfx.SetVector3(WheelRight, wheelRight);
                vfx.SetVector3(WheelUp, wheelUp);

                vfx.SetVector3(CarVelocity, _carVelocity);
                vfx.SetVector3(SmokeDirection, smokeDirection);
                vfx.SetVector3(carFrameDelta, smoothedSpawnFrameDelta);

                vfx.SetFloat(followStrengthString, followStrength);
                vfx.SetFloat(followTimeString, _followTime);
                vfx.SetFloat(SmokeAmount, currentSmokeAmount);

                // Colors are resent every frame, so instances spawned after a color change still
                // get the new colors.
                SendColorsToVFX(vfx);
            }
        }
    }

    /// <summary>
    /// Reports whether any slot holds a live instance; a null array counts as none.
    /// </summary>
    private bool HasAnyInstances()
    {
        if (fxInstances == null)
        {
            return false;
        }

        for (int i = 0; i < fxInstances.Length; i++)
        {
            if (fxInstances[i] != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Info and warning logs respect enableLogs; LogError always prints.
    /// </summary>
    private void Log(string message)
    {
        if (!enableLogs)
        {
            return;
        }

        Debug.Log($"[SmokeVFX][{name}] {message}");
    }

    private void LogWarning(string message)
    {
        if (!enableLogs)
        {
            return;
        }

        Debug.LogWarning($"[SmokeVFX][{name}] {message}");
    }

    private void LogError(string message)
    {
        Debug.LogError($"[SmokeVFX][{name}] {message}");
    }

    #region Sending data
    /// <summary>
    /// Null input is ignored. Seeding previousPosition with the car's current position keeps the
    /// first velocity sample near zero instead of measuring it from the origin.
    /// </summary>
    public void SendCarControllerToSmokeVFX(CarController _carController)
    {
        if (_carController == null)
        {
            return;
        }

        carController = _carController;
        carRb = carController.GetComponent<Rigidbody>();
        orientationRoot = carController.transform;

        previousPosition = carController.transform.position;
        hasPreviousPosition = true;

        Log("Linked to CarController : " + carController.name);
    }

    /// <summary>
    /// The amount is clamped to 0–1; LateUpdate treats 0.01 or less as off.
    /// </summary>
    public void ApplyState(
    bool _smokeExist,
    float _smoothedSmokeAmount
)
    {
        currentEngaged = _smokeExist;
        currentSmokeAmount = Mathf.Clamp01(_smoothedSmokeAmount);
    }
    #endregion
    #region Calculate Motion/ Direction

    private Vector3 CalculateSmokeDirection(
        Vector3 _carVelocity,
        Vector3 _wheelForward
    )
    {
        // A sqrMagnitude above 0.01 means a speed above 0.1 m/s; slower motion falls back to the
        // forward axis, so a near-zero vector is never normalized.
        if (
            smokeDirectionFromVelocity &&
            _carVelocity.sqrMagnitude > 0.01f
        )
        {
            return -_carVelocity.normalized;
        }

        return -_wheelForward;
    }

    /// <summary>
    /// Same velocity rule as GetCarVelocity, but it also returns the raw world displacement since
    /// the last sample as frameDelta.
    /// </summary>
    private CarMotionData GetCarMotionData()
    {
        Vector3 currentPosition = carController.transform.position;

        Vector3 deltaPosition = Vector3.zero;

        if (hasPreviousPosition)
        {
            deltaPosition = currentPosition - previousPosition;
        }

        // Keep exact per-frame movement for local offset tracking.
        Vector3 frameDelta = deltaPosition;

        Vector3 velocity = deltaPosition /
            Mathf.Max(Time.deltaTime, 0.0001f);

        previousPosition = currentPosition;
        hasPreviousPosition = true;

        bool isOfflineOrListenServer =
            Unity.Netcode.NetworkManager.Singleton == null ||
            !Unity.Netcode.NetworkManager.Singleton.IsListening;

        Vector3 finalVelocity =
            carRb != null &&
            (isOfflineOrListenServer || carController.IsOwner)
                ? carRb.linearVelocity
                : velocity;

        return new CarMotionData
        {
            velocity = finalVelocity,
            frameDelta = frameDelta
        };
    }
    #endregion

    #region Set Color
    /// <summary>
    /// Maps the active scene's name to a color id, using the default id for any unlisted scene; the
    /// "InGameTemp" scene gets the flower valley color.
    /// </summary>
    private void ApplySceneSmokeColor()
    {
        string sceneName = SceneManager.GetActiveScene().name;

        string colorId = defaultColorId;

        if (sceneName == "InGameTemp")
        {
            colorId = flowerValleyColorId;
        }
        else if (sceneName == "SandyMap")
        {
            colorId = sandyMapColorId;
        }
        else if (sceneName == "SnowMap")
        {
            colorId = snowValleyColorId;
        }
        else
        {
            colorId = defaultColorId;
        }

        ApplyColorFromCollection(colorId);
    }
    public void ApplyColorFromCollection(
    string _colorId
)
    {
        // A missing collection or an unknown id leaves the current colors unchanged; the warnings
        // print only when logs are enabled.
        if (smokeColorCollection == null)
        {
            LogWarning("Missing SmokeColorCollection.");
            return;
        }

        if (
            !smokeColorCollection.TryGetColor(
                _colorId,
                out Color startColor,
                out Color endColor,
                out Color highlightColor,
                out Color halftoneColor
            )
        )
        {
            LogWarning($"Color id '{_colorId}' not found in SmokeColorCollection.");
            return;
        }

        ApplyColor(
            startColor,
            endColor,
            highlightColor,
            halftoneColor
        );

        Log($"Applied smoke color id: {_colorId}");
    }

    /// <summary>
    /// Stores the colors first so later spawns pick them up, then updates instances that already
    /// exist.
    /// </summary>
    public void ApplyColor(
    Color _startColor,
    Color _endColor,
    Color _highlightColor,
    Color _halftoneColor
)
    {
        currentStartColor = _startColor;
        currentEndColor = _endColor;
        currentHighlightColor = _highlightColor;
        currentHalftoneColor = _halftoneColor;

        ApplyColorToActiveInstances();
    }

    private void ApplyColorToActiveInstances()
    {
        if (fxInstances == null)
        {
            return;
        }

        for (int i = 0; i < fxInstances.Length; i++)
        {
            // Null slots fail the type test and are skipped.
            if (!(fxInstances[i] is VisualEffectInstance vfx))
            {
                continue;
            }

            SendColorsToVFX(vfx);
        }
    }

    private void SendColorsToVFX(
        VisualEffectInstance _vfx
    )
    {
        _vfx.SetColor(StartColorString, currentStartColor);
        _vfx.SetColor(EndColorString, currentEndColor);
        _vfx.SetColor(HighlightColorString, currentHighlightColor);
        _vfx.SetColor(HalftoneColorString, currentHalftoneColor);
    }
    #endregion
}
