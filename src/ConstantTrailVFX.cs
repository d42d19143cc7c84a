/*
 * Drives one looping pooled effect per emit point for the car's ground trail.
 * ConstantTrailControllerVFX links the car through SendCarControllerToTrailVFX and feeds isActive
 * and speed01 through ApplyState. LateUpdate then either stops every instance and clears the spawn
 * history, or spawns missing instances through FX_Manager and moves each one to its emit point
 * while pushing speed, colour, particle speeds and per-frame movement to it. The colour is chosen
 * from the active scene name at Awake and can be replaced later through ApplyColor or
 * ApplyColorFromCollection.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Kart;

public class ConstantTrailVFX : MonoBehaviour, ITrailColorReceiver
{
    [SerializeField] private TrailColorCollection trailColorCollection;
    [SerializeField] private FX_Key fxKey;

    [SerializeField] private Transform[] emitPoints;
    [Header("Offset Pitch Pos")]
    [SerializeField] private Vector3 offset = new Vector3(0f, 0.2f, 0f);

    [Header("Orientation")]
    [SerializeField] private Transform orientationRoot;
    [Header("Release Local/World Pos")]
    [SerializeField] private float followStrength = 1f;
    /// <summary>
    /// Caps the per-frame emitter movement sent to the effect, in world units.
    /// </summary>
    [SerializeField] private float maxEmitterFrameDelta = 0.35f;

    [Header("Particles Speed")]
    [SerializeField] private float smokeMinSpeed = 2f;
    [SerializeField] private float smokeMaxSpeed = 5f;
    [SerializeField] private float debriesSpeed = 10f;

    [Header("Color")]
    [SerializeField] private string defaultColorId = "DefaultColor";
    [SerializeField] private string flowerValleyColorId = "FlowerField";
    [SerializeField] private string flowerValleyTunnelColorId = "FlowerFieldTunnel";
    [SerializeField] private string snowValleyColorId = "SnowValley";
    [SerializeField] private string sandyMapColorId = "SandyMap";

    [Header("Color")]
    [SerializeField] private Color color = Color.white;

    [Header("Visual Console Debug")]
    [SerializeField] private bool enableLogs = false;

    bool isActive;
    float speed01;

    FX_Instance[] fxInstances;
    Vector3[] previousSpawnPositions;
    bool[] hasPreviousSpawnPositions;
    bool wasActiveLastFrame;
    CarController carController;

    /// <summary>
    /// Parameter names passed to each VisualEffectInstance setter.
    /// </summary>
    readonly string Speed01String = "Speed01";
    readonly string ColorString = "Color";
    readonly string SmokeMinSpeedString = "SmokeMinSpeed";
    readonly string SmokeMaxSpeedString = "SmokeMaxSpeed";
    readonly string DebriesSpeedString = "DebriesSpeed";
    readonly string CarFrameDeltaString = "CarFrameDelta";
    readonly string FollowStrengthString = "FollowStrength";

    private void Awake()
    {
        EnsureArrays();
        ApplySceneTrailColor();
    }

    public void SendCarControllerToTrailVFX(CarController _carController)
    {
        if (_carController == null)
        {
            return;
        }
        carController = _carController;
        if (orientationRoot == null)
        {
            // Without an explicit orientationRoot, emitters take their offset and rotation from
            // the car's transform.
            orientationRoot = carController.transform;
        }

        Log("Linked to CarController : "+ carController.name);
    }



    private void LateUpdate()
    {
        EnsureArrays();

        // A strength of 0.01 or below counts as off, so a fading trail is released rather than
        // kept at near-zero strength.
        if (!isActive || speed01 <= 0.01f)
        {
            StopTrailVFX();
            ResetSpawnHistory();
            // Clearing this makes the next active frame send a zero frame delta instead of a jump
            // from a stale position.
            wasActiveLastFrame = false;
            return;
        }

        if (emitPoints == null || emitPoints.Length == 0)
        {
            return;
        }

        UpdateInstances();
        wasActiveLastFrame = true;
    }

    /// <summary>
    /// Keeps the three per-emit-point arrays the same length as emitPoints. A resize replaces all
    /// three together, so instance slots and spawn history start empty. When emitPoints is null,
    /// nothing is allocated.
    /// </summary>
    private void EnsureArrays()
    {
        if (emitPoints == null)
        {
            return;
        }

        bool needsResize =
            fxInstances == null ||
            fxInstances.Length != emitPoints.Length ||
            previousSpawnPositions == null ||
            previousSpawnPositions.Length != emitPoints.Length ||
            hasPreviousSpawnPositions == null ||
            hasPreviousSpawnPositions.Length != emitPoints.Length;

        if (!needsResize)
        {
            return;
        }

        fxInstances = new FX_Instance[emitPoints.Length];
        previousSpawnPositions = new Vector3[emitPoints.Length];
        hasPreviousSpawnPositions = new bool[emitPoints.Length];
    }

    private void UpdateInstances()
    {
        Transform frameSource = orientationRoot != null ? orientationRoot : transform;

        for (int i = 0; i < emitPoints.Length; i++)
        {
            Transform emitPoint = emitPoints[i];
            if (emitPoint == null)
            {
                continue;
            }

            // The offset is rotated and scaled by the orientation source, so the default (0, 0.2,
            // 0) lifts emitters along the car's up axis.
            Vector3 desiredPos = emitPoint.position + frameSource.TransformVector(offset);
            Quaternion desiredRot = frameSource.rotation;

            Vector3 currentWorldDelta = Vector3.zero;
            // Movement is reported only when this point was also placed on the last active frame.
            // A 5 unit jump is clamped to maxEmitterFrameDelta, 0.35 by default, and keeps its
            // direction.
            if (hasPreviousSpawnPositions[i] && wasActiveLastFrame)
            {
                currentWorldDelta = desiredPos - previousSpawnPositions[i];
                currentWorldDelta = Vector3.ClampMagnitude(currentWorldDelta, maxEmitterFrameDelta);
            }

            previousSpawnPositions[i] = desiredPos;
            hasPreviousSpawnPositions[i] = true;

            // The delta is sent in the orientation source's local space.
            Vector3 frameDeltaLocal = frameSource.InverseTransformVector(currentWorldDelta);

            if (fxInstances[i] == null)
            {
                // A null result leaves the slot empty, so spawning is tried again, with an error
                // logged, on every active frame.
                fxInstances[i] = FX_Manager.instance.PlayFX(fxKey, desiredPos, desiredRot);

                if (fxInstances[i] == null)
                {
                    LogError($"PlayFX returned NULL for emit point {i}");
                    continue;
                }

                Log($"PlayFX on emit point {i}");
            }

            // Instances that are not Components cannot be moved and receive no parameters.
            Component fxComponent = fxInstances[i] as Component;
            if (fxComponent == null)
            {
                continue;
            }

            Transform fxTransform = fxComponent.transform;
            fxTransform.position = desiredPos;
            fxTransform.rotation = desiredRot;

            VisualEffectInstance vfx = fxComponent as VisualEffectInstance;
            if (vfx == null)
            {
                continue;
            }

            vfx.SetFloat(Speed01String, speed01);
            vfx.SetColor(ColorString, color);
            vfx.SetFloat(SmokeMinSpeedString, smokeMinSpeed);
            vfx.SetFloat(SmokeMaxSpeedString, smokeMaxSpeed);
            vfx.SetFloat(DebriesSpeedString, debriesSpeed);

            vfx.SetVector3(CarFrameDeltaString, frameDeltaLocal);
            vfx.SetFloat(FollowStrengthString, followStrength);

            SendColorToVFX(vfx);
        }
    }

    private void ApplySceneTrailColor()
    {
        string sceneName = SceneManager.GetActiveScene().name;
        string colorId = defaultColorId;

        // Scene names map to colour ids: InGameTemp uses the flower valley colour, and any
        // unlisted scene uses the default.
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

    /// <summary>
    /// A missing collection or unknown id leaves the current colour unchanged; the warnings show
    /// only when enableLogs is on.
    /// </summary>
    public void ApplyColorFromCollection(string _idColor)
    {
        if (trailColorCollection == null)
        {
            LogWarning("Missing TrailColorCollection.");
            return;
        }

        Color collectionColor;
        if (!trailColorCollection.TryGetColor(_idColor, out collectionColor))
        {
            LogWarning("Color id '" + _idColor + "' not found in TrailColorCollection.");
            return;
        }

        ApplyColor(collectionColor);
        Log("Applied trail color id: " + _idColor);
    }

    /// <summary>
    /// Only stores the state for LateUpdate to act on; the speed is clamped to 0..1.
    /// </summary>
    public void ApplyState(bool _active, float _speed)
    {
        isActive = _active;
        speed01 = Mathf.Clamp01(_speed);
    }

    void StopTrailVFX()
    {
        if (fxInstances == null)
        {
            return;
        }

        for (int i = 0; i < fxInstances.Length; i++)
        {
            if (fxInstances[i] == null)
            {
                continue;
            }

            // Each stopped instance's slot is cleared, so LateUpdate spawns a fresh one when the
            // trail reactivates.
            FX_Manager.instance.StopLoop(fxInstances[i]);
            fxInstances[i] = null;

            Log($"StopLoop on emit point {i}");
        }
    }

    /// <summary>
    /// Stores the colour for later frames and pushes it at once to each live VisualEffectInstance.
    /// It expects fxInstances to be allocated, which EnsureArrays does in Awake when emitPoints is
    /// set.
    /// </summary>
    public void ApplyColor(Color _color)
    {
        color = _color;

        for (int i = 0; i < fxInstances.Length; i++)
        {
            VisualEffectInstance instanceVFX = fxInstances[i] as VisualEffectInstance;
            if (instanceVFX == null)
            {
                continue;
            }

            SendColorToVFX(instanceVFX);
        }
    }

    void SendColorToVFX(VisualEffectInstance _vfx)
    {
        _vfx.SetColor(ColorString, color);
    }

    void ResetSpawnHistory()
    {
        if (hasPreviousSpawnPositions == null)
        {
            return;
        }

        for (int i = 0; i < hasPreviousSpawnPositions.Length; i++)
        {
            hasPreviousSpawnPositions[i] = false;
        }
    }

    private void OnDisable()
    {
        // Disabling releases all instances and history, so re-enabling starts like a first
        // activation.
        StopTrailVFX();
        ResetSpawnHistory();
        wasActiveLastFrame = false;
    }

    private void Log(string message)
    {
        if (!enableLogs)
        {
            return;
        }

        Debug.Log($"[ConstantTrailVFX][{name}] {message}");
    }

    private void LogWarning(string message)
    {
        if (!enableLogs)
        {
            return;
        }

        Debug.LogWarning($"[ConstantTrailVFX][{name}] {message}");
    }

    private void LogError(string message)
    {
        // Always logs for missing VFX setup.
        Debug.LogError($"[ConstantTrailVFX][{name}] {message}");
    }
}
