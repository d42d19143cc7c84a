/*
 * Drives one nitro flame effect from the state that ApplyState receives every frame. Boost sets
 * the maximum flame size and sends start and end events on its edges. Off stops and releases the
 * effect. Idle keeps the base size and, when the tier rises, fires a burst event plus a
 * three-phase size pulse coroutine. The effect is created lazily through FX_Manager, parented to
 * pitchNitro and colored once at creation. fxInstance, pulseRoutine, wasBoosting and previousTier
 * carry state between calls, so each ApplyState compares against the one before it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

public class NitroVFX : MonoBehaviour
{


    [Header("FX Reference")]
    [SerializeField] private FX_Key fxKey;

    [Header("Reference")]
    [SerializeField] private CarController carController;

    /// <summary>
    /// Anchor the effect is spawned at and parented to; StartNitroVFX reads its position, so it
    /// must be assigned.
    /// </summary>
    [SerializeField] private Transform pitchNitro;

    /// <summary>
    /// Names of properties exposed by the effect graph, written with SetFloat and SetColor.
    /// </summary>
    [Header("Exposed VFX Properties")]

    [SerializeField]
    private string nitroSizeXString = "SizeX";

    [SerializeField]
    private string nitroSizeYString = "SizeY";

    [SerializeField]
    private string baseHotSpotString = "BaseHotSpot";

    [SerializeField]
    private string bodyColorString = "BodyColor";

    [SerializeField]
    private string edgeString = "EdgeColor";

    /// <summary>
    /// Event names sent with SendEvent on boost start, boost end and tier rise.
    /// </summary>
    [Header("VFX Events")]

    [SerializeField]
    private string tierBurstEventName = "TierBurst";

    [SerializeField]
    private string tierBoostStartEventName = "BoostStart";

    [SerializeField]
    private string tierBoostEndEventName = "BoostEnd";

    [Header("Nitro Color")]

    [SerializeField]
    private Color baseHotColor;

    [SerializeField]
    private Color bodyColor;

    [SerializeField]
    private Color edgeColor;

    /// <summary>
    /// Length of each of the three pulse phases; at 0.25 s the whole pulse lasts about 0.75 s.
    /// </summary>
    [Header("Pulse Settings")]
    [SerializeField] private float pulseLerpDownDuration = 0.25f;

    [Header("Min/Max Charge Settings")]
    private const float MIN_SCALE_X = 1f;
    private const float MAX_SCALE_X = 2.75f;

    /// <summary>
    /// Y sizes are negative and MAX_SCALE_Y is the more negative one, so boost stretches Y from
    /// -2.75 to -10.
    /// </summary>
    private const float MIN_SCALE_Y = -2.75f;
    private const float MAX_SCALE_Y = -10f;

    private enum NitroVisualState
    {
        OFF,
        IDLE,
        BOOST,
    }
    private NitroVisualState currentState = NitroVisualState.OFF;
    /// <summary>
    /// Tier from the last ApplyState call; a higher incoming tier triggers the burst.
    /// </summary>
    private int previousTier = -1;
    /// <summary>
    /// True while the last ApplyState ran in boost mode; lets BoostStart and BoostEnd each be sent
    /// once.
    /// </summary>
    private bool wasBoosting = false;

    /// <summary>
    /// These two only track values for change logging.
    /// </summary>
    private bool previousAccumulating = false;
    private int previousLoggedTier = -1;

    [Header("Debug")]
    [SerializeField] private bool enableLogs = true;

    /// <summary>
    /// Handle of the running pulse, null when none runs; the routine and StopVariationIfNeeded both
    /// clear it.
    /// </summary>
    private Coroutine pulseRoutine = null;
    /// <summary>
    /// Base size the pulse returns to in its last phase; SetCoreIdle resets it to the minimum.
    /// </summary>
    private float currentBaseX = MIN_SCALE_X;
    private float currentBaseY = MIN_SCALE_Y;

    private FX_Instance fxInstance;

    private void Start()
    {
        Debug.Log(
            $"Nitro called on : {gameObject.name}"
        );

        if (fxInstance != null)
        {
            FX_Manager.instance.StopNowFX(fxInstance);
        }

        // Starting at 0 means the first tier of 1 or more fires the burst.
        previousTier = 0;

        currentBaseX = MIN_SCALE_X;
        currentBaseY = MIN_SCALE_Y;
    }

    // ============================================================
    // PULSE
    // ============================================================

    private IEnumerator TierPulseRoutine()
    {
        // A null instance fails the type pattern too, so the routine ends at once when there is no
        // visual effect.
        if (fxInstance is not VisualEffectInstance vfx || fxInstance == null)
            yield break;

        Log("TierPulseRoutine() START");

        // Phase A goes from the base size to (3, -3), phase B to (1, -20), phase C back to the
        // base size, each over pulseLerpDownDuration.
        float startX = currentBaseX;
        float startY = currentBaseY;

        float timer = 0f;

        float phaseAX = 3f;
        float phaseAY = -3f;

        Log($"Phase A -> X:{phaseAX}, Y:{phaseAY}");

        while (timer < pulseLerpDownDuration)
        {
            // Clamping t makes the last frame land exactly on the phase target when timer
            // overshoots; a duration of 0 skips every phase.
            timer += Time.deltaTime;

            float t = Mathf.Clamp01(
                timer / pulseLerpDownDuration
            );

            float x =
                Mathf.Lerp(startX, phaseAX, t);

            float y =
                Mathf.Lerp(startY, phaseAY, t);

            vfx.SetFloat(nitroSizeXString, x);
            vfx.SetFloat(nitroSizeYString, y);

            yield return null;
        }

        timer = 0f;

        float phaseBX = 1f;
        float phaseBY = -20f;

        Log($"Phase B -> X:{phaseBX}, Y:{phaseBY}");

        while (timer < pulseLerpDownDuration)
        {
            timer += Time.deltaTime;

            float t = Mathf.Clamp01(
                timer / pulseLerpDownDuration
            );

            float x =
                Mathf.Lerp(phaseAX, phaseBX, t);

            float y =
                Mathf.Lerp(phaseAY, phaseBY, t);

            vfx.SetFloat(nitroSizeXString, x);
            vfx.SetFloat(nitroSizeYString, y);

            yield return null;
        }

        timer = 0f;

        float endX = currentBaseX;
        float endY = currentBaseY;

        Log($"Phase C -> X:{endX}, Y:{endY}");

        while (timer < pulseLerpDownDuration)
        {
            timer += Time.deltaTime;

            float t = Mathf.Clamp01(
                timer / pulseLerpDownDuration
            );

            // Phase C reads currentBaseX/Y every frame instead of the endX/endY copies.
            float x =
                Mathf.Lerp(phaseBX, currentBaseX, t);

            float y =
                Mathf.Lerp(phaseBY, currentBaseY, t);

            vfx.SetFloat(nitroSizeXString, x);
            vfx.SetFloat(nitroSizeYString, y);

            yield return null;
        }

        // After the pulse the size is set to the minimum constants, not to currentBaseX/Y.
        vfx.SetFloat(nitroSizeXString, MIN_SCALE_X);
        vfx.SetFloat(nitroSizeYString, MIN_SCALE_Y);

        // Clearing the handle lets SetCoreIdle write the size again on the next idle frame.
        pulseRoutine = null;

        Log("TierPulseRoutine END");
    }

    /// <summary>
    /// A null controller is ignored and the current reference is kept.
    /// </summary>
    public void SendCarControllerToNitroVFX(CarController _controller)
    {
        if (_controller != null)
        {
            carController = _controller;

            Debug.Log(
                $"NitroVFX liée à : {_controller.name} | ID: {_controller.GetInstanceID()}"
            );
        }
    }

    // ============================================================
    // CORE
    // ============================================================

    private void SetCoreOff()
    {
        Log("SetCoreOff()");
        // Off releases the effect; the next idle or boost call creates a fresh instance and
        // applies the colors again.
        StopNitroVFX();
    }

    private void SetCoreIdle()
    {
        EnsureNitroVFXStarted();

        if (fxInstance is VisualEffectInstance vfx)
        {
            // Resets the base size on every call, and this runs on every idle frame without a pulse.
            currentBaseX = MIN_SCALE_X;
            currentBaseY = MIN_SCALE_Y;

            vfx.SetFloat(nitroSizeXString, currentBaseX);
            vfx.SetFloat(nitroSizeYString, currentBaseY);

            Log(
                $"SetCoreIdle() -> X : {currentBaseX}, Y : {currentBaseY}"
            );
        }
        else
        {
            LogWarning(
                "SetCoreIdle() called but fxInstance isn't a VisualEffectInstance"
            );
        }
    }

    private void SetCoreBoost()
    {
        // Boost writes the fixed maximum size each frame and leaves currentBaseX/Y untouched.
        EnsureNitroVFXStarted();
        if (fxInstance is VisualEffectInstance vfx)
        {
            vfx.SetFloat(nitroSizeXString, MAX_SCALE_X);

            vfx.SetFloat(nitroSizeYString, MAX_SCALE_Y);

            Log(
                $"SetCoreBoost() -> X:{MAX_SCALE_X} Y:{MAX_SCALE_Y}"
            );
        }
        else
        {
            LogWarning(
                "SetCoreBoost() called but fxInstance isn't a VisualEffectInstance."
            );
        }
    }

    /// <summary>
    /// StopCoroutine does not run the rest of the routine, so the handle is cleared here; the size
    /// stays wherever the pulse stopped.
    /// </summary>
    private void StopVariationIfNeeded()
    {
        if (pulseRoutine != null)
        {
            Log("StopVariationIfNeeded() -> stop coroutine pulse");
            StopCoroutine(pulseRoutine);
            pulseRoutine = null;
        }
    }

    private void EnsureNitroVFXStarted()
    {
        if (fxInstance != null)
            return;
        StartNitroVFX();
    }

    private void StartNitroVFX()
    {
        if (fxInstance != null)
            return;

        Log(
            $"StartNitroVFX() -> PlayFX on {pitchNitro.position}"
        );
        // Spawned at the anchor, then parented with a zeroed local pose so it follows pitchNitro.
        fxInstance = FX_Manager.instance.PlayFX(
            fxKey,
            pitchNitro.position,
            Quaternion.Euler(0f, 0f, 0f)
        );

        // On failure fxInstance stays null, so the next EnsureNitroVFXStarted call tries PlayFX
        // again.
        if (fxInstance == null)
        {
            LogError(
                "PlayFX returned NULL."
            );
            return;
        }

        fxInstance.transform.SetParent(pitchNitro);
        fxInstance.transform.localPosition = Vector3.zero;
        fxInstance.transform.localRotation = Quaternion.identity;

        Log(
            "PlayFX OK -> fxInstance type = "
            + fxInstance.GetType().Name
        );


        // Colors are set only here, at creation, so later edits to them show after the next
        // restart.
        if (fxInstance is VisualEffectInstance vfx)
        {
            vfx.SetColor(
            baseHotSpotString,
            baseHotColor
            );

            vfx.SetColor(
                bodyColorString,
                bodyColor
            );

            vfx.SetColor(
            edgeString,
            edgeColor
            );

            Log(
            "VFX colors applied."
            );
        }
        else
        {
            LogWarning(
                "fxInstance isn't a VisualEffectInstance after PlayFX."
            );
        }
    }

    private void StopNitroVFX()
    {
        if (fxInstance == null)
            return;

        Log("StopNitroVFX()");
        FX_Manager.instance.StopFX(fxInstance);

        fxInstance = null;
    }

    private void SetState(NitroVisualState _newState)
    {
        // Only transitions are logged and stored.
        if (currentState == _newState)
            return;

        Log(
            $"State: {currentState} -> {_newState}"
        );

        currentState = _newState;
    }


    private void Log(string message)
    {
        if (!enableLogs)
            return;

        Debug.Log(
            $"[NitroVFX][{name}] {message}"
        );
    }

    private void LogWarning(string message)
    {
        if (!enableLogs)
            return;

        Debug.LogWarning(
            $"[NitroVFX][{name}] {message}"
        );
    }

    /// <summary>
    /// Unlike Log and LogWarning, errors print even when enableLogs is off.
    /// </summary>
    private void LogError(string message)
    {
        Debug.LogError(
            $"[NitroVFX][{name}] {message}"
        );
    }

    /// <summary>
    /// Checks run in this order: boost wins, then a just-ended boost sends its end event, then off,
    /// then idle.
    /// </summary>
    public void ApplyState(float accumulatedBoost, bool isAccumulating, bool isBoosting, int currentTier)
    {
        if (currentTier != previousLoggedTier)
        {
            Log(
            $"Frame {Time.frameCount} | " + 
            $"Tier changed : {previousLoggedTier} -> {currentTier} | " + 
            $"accumulatedBoost = {accumulatedBoost:F2}");

            previousLoggedTier = currentTier;
        }

        if (isAccumulating != previousAccumulating)
        {
            Log(
            $"Frame {Time.frameCount} | " +
            $"Accumulating changed : {previousAccumulating} -> {isAccumulating}");

            previousAccumulating = isAccumulating;
        }

        // ==========================================================
        // BOOST MODE
        // ==========================================================

        if (isBoosting)
        {
            // Without a VisualEffectInstance, boosting frames fall through to the off and idle
            // handling below.
            EnsureNitroVFXStarted();

            if (fxInstance is VisualEffectInstance vfxInstance)
            {
                if (!wasBoosting)
                {
                    Log("Send event : " + tierBoostStartEventName);
                    vfxInstance.SendEvent(
                        tierBoostStartEventName
                    );
                }

                StopVariationIfNeeded();
                SetCoreBoost();

                wasBoosting = true;

                SetState(
                    NitroVisualState.BOOST
                );

                // Storing the tier here means a tier reached while boosting does not fire a burst
                // once the boost ends.
                previousTier = currentTier;
                return;

            }
        }

        // Runs on the first non-boost frame after boosting, even when that frame goes on to off.
        if (wasBoosting)
        {
            if (fxInstance is VisualEffectInstance vfxInstance)
            {
                Log(
                    "Send event : " + tierBoostEndEventName
                );

                vfxInstance.SendEvent(
                    tierBoostEndEventName
                );
            }

            wasBoosting = false;
        }

        // ==========================================================
        // OFF
        // ==========================================================

        if (
            accumulatedBoost <= 0f &&
            !isAccumulating
        )
        {
            // Off needs both no stored boost and no drift in progress; accumulatedBoost 0 while
            // still drifting stays idle.
            StopVariationIfNeeded();
            SetCoreOff();

            // Resetting the tier lets the next rise from tier 0 burst again.
            previousTier = 0;

            SetState(
                NitroVisualState.OFF
            );

            return;
        }

        // ==========================================================
        // IDLE
        // ==========================================================

        EnsureNitroVFXStarted();
        // A running tier pulse owns the size until it ends.
        if (pulseRoutine == null) SetCoreIdle();

        SetState(
            NitroVisualState.IDLE
        );

        // Burst SEULEMENT si montée de tier
        if (
            fxInstance is VisualEffectInstance vfxInstance2 &&
            currentTier > previousTier
        )
        {
            // The burst fires only when the tier rises against the last call; holding a tier fires
            // nothing, and a drop followed by a rise fires again.
            Log(
                $"Frame {Time.frameCount} | " +
                $"ApplyState gates -> " +
                $"isAccumulating={isAccumulating}, " +
                $"fxIsVFX={(fxInstance is VisualEffectInstance)}, " +
                $"currentTier={currentTier}, " +
                $"previousTier={previousTier}, " +
                $"tierUp={currentTier > previousTier}"
            );
            vfxInstance2.SendEvent(
                tierBurstEventName
            );

            // A running pulse is stopped first, so rapid tier rises restart the pulse from the
            // current base size.
            StopVariationIfNeeded();

            pulseRoutine =
                StartCoroutine(TierPulseRoutine());
        }

        // Updated on every idle call, so the comparison above is always against the previous call.
        previousTier = currentTier;
    }
}
