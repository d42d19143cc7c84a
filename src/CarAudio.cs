using FMODUnity;
using FMOD;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;

[System.Serializable]
public class SoundData
{
    public string soundName;
    public EventReference soundEvent;
}

[CreateAssetMenu(fileName = "CarSounds", menuName = "Scriptable Objects/CarSounds")]
public class CarSounds : ScriptableObject
{
    public List<SoundData> eventReferences;
}

/// <summary>
/// Drives the engine sound from throttle and grounding and the drift sound from drift press time.
/// Offline, one instance does everything; networked, the owner supplies input.
/// </summary>
public class CarAudio : NetworkBehaviour
{
    public enum EngineState { Off, Idle, Accelerating, Decelerating };
    [SerializeField] private StudioEventEmitter emitter;
    [SerializeField] private StudioListener listener;

    [SerializeField] private CarSounds sounds;

    // drift
    [SerializeField] private FMOD.Studio.EventInstance driftInstance;
    [SerializeField] private EventReference driftSound;
    [SerializeField] private StudioEventEmitter driftEmitter;
    public enum DriftState { DriftOff, DriftOn };

    private InputAction moveAction;
    /// <summary>
    /// Only the owner writes the throttle. Every peer reads it, so remote cars' engine sound
    /// follows their owner's input.
    /// </summary>
    [SerializeField] private NetworkVariable<Vector2> moveVector = new NetworkVariable<Vector2>(new Vector2(0.0f, 0.0f), NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    private float RPM = 800;


    private DriftState driftState;

    public EventReference EventRef;
    private FMOD.Studio.EventInstance eventInstance;
    private int AccelerateValue;
    private EngineState engineState;
    private EngineState previousEngineState;

    private void Start()
    {
        //If the player does not possess any audio manager go get one
        if (AudioManager.instance == null)
        {
            gameObject.AddComponent<AudioManager>();
        }
        // In singleplayer or training
        if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsListening)
        {
            listener.enabled = true;
            // The first entry of the CarSounds list is used as the engine event, so the list must
            // not be empty.
            emitter = AudioManager.instance.InitializeEventEmitter(sounds.eventReferences[0].soundEvent, gameObject);
            emitter.Play();
            moveAction = InputSystem.actions.FindAction("Move");
            previousEngineState = EngineState.Off;
            engineState = EngineState.Idle;
            RPM = 800;
            AccelerateValue = 0;

            driftEmitter = AudioManager.instance.InitializeEventEmitter(driftSound, gameObject);
            // Starting in DriftOn makes the first frame without drift call Stop and switch to
            // DriftOff. The first real drift then plays from a stopped emitter.
            driftState = DriftState.DriftOn;
        }
    }

    public override void OnNetworkSpawn()
    {
        previousEngineState = EngineState.Off;
        engineState = EngineState.Idle;
        RPM = 800;
        AccelerateValue = 0;
        if (IsOwner)
        {
            // Otherwise the joysticks are mapped to other connected controllers 
            listener.enabled = true;
            moveAction = InputSystem.actions.FindAction("Move");
        }
    }

    private void UpdateDriftSound()
    {
        // This uses the same 0.2 threshold as the skid trail, but sound also requires the wheels
        // to be grounded.
        var shouldPlayDrift =
            GetComponent<CarController>().GetDriftPressTime() > 0.2f && GetComponent<CarController>().IsGrounded();

        // Play when entering drift
        if (shouldPlayDrift && driftState.Equals(DriftState.DriftOff))
        {
            driftEmitter.Play();
            driftState = DriftState.DriftOn;
        }
        // Stop when leaving drift
        else if (!shouldPlayDrift && driftState.Equals(DriftState.DriftOn))
        {
            driftEmitter.Stop();
            driftState = DriftState.DriftOff;
        }
    }

    private void Update()
    {
        // moveAction is only looked up for the owner or offline, so only those read input here.
        if (IsOwner || (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsListening))
        {
            moveVector.Value = moveAction.ReadValue<Vector2>();
        }
        if (moveVector.Value.y > 0 && GetComponent<CarController>().IsGrounded())
        {
            // RPM rises 10 per second and falls 20 per second within 800 to 5000. Going from 800
            // to 5000 takes 420 seconds of grounded throttle; falling back takes 210.
            RPM += 10 * Time.deltaTime;
            engineState = EngineState.Accelerating;
        }
        else
        {
            RPM -= 20 * Time.deltaTime;
            engineState = EngineState.Decelerating;
        }

        // Reaching the floor overrides Decelerating with Idle, so releasing the throttle always
        // ends in the idle sound.
        if (RPM < 800)
        {
            RPM = 800;
            engineState = EngineState.Idle;
        }
        else if (RPM > 5000)
        {
            RPM = 5000;
            // FMOD engine state isnt exactly what the game state is as engine may go over 5000 if player mas max speed
            engineState = EngineState.Accelerating;
        }

        //Detecting change of state and playing the corresponding sound, it does it only using => to make the transition from such state to other (e.g. Idle to Acceleration but not Acceleration to Idle)
        if (engineState != previousEngineState)
        {
            switch (engineState)
            {
                case EngineState.Off:
                    AccelerateValue = 0;
                    break;
                case EngineState.Idle:
                    //Instant transition to idle sound
                    AccelerateValue = 0;
                    // setTimelinePosition takes milliseconds. Each state jumps the engine event to
                    // its own section.
                    emitter.EventInstance.setTimelinePosition(1000);
                    break;
                case EngineState.Accelerating:
                    // Check if we speedup from idle then from acceleration 
                    if (previousEngineState == EngineState.Idle)
                    {
                        // Acceleration from idle enters at a different point than acceleration
                        // after decelerating.
                        emitter.EventInstance.setTimelinePosition(13600);
                    }
                    else
                    {
                        //Retrieve the corresponding audio of a change from one state to the other, depending where the player is in the audio track (This is why we need to change the order when comparing here, so the game can find what sound to play regarding the it's position in the current state at the time the acceleration button is released)
                        emitter.EventInstance.setTimelinePosition(16970);
                    }
                    AccelerateValue = 1;
                    break;
                case EngineState.Decelerating:
                    emitter.EventInstance.setTimelinePosition(45711);
                    AccelerateValue = 0;
                    break;
            }
            previousEngineState = engineState;
            emitter.SetParameter("RPM", RPM);
            emitter.SetParameter("Accelerate", AccelerateValue);
        }

        UpdateDriftSound();
    }

}
