/*
 * Drives a physics car for the owning client, or for the local player when no NetworkManager
 * exists. Update reads input and drives animator triggers. FixedUpdate runs CheckGamePlay, then
 * applies gravity, then either ground handling or air control, and finally clamps horizontal
 * speed. Flip landings, drift releases and oil all feed the single speedTimeReset value through
 * UncapSpeed, and ResetMaxSpeed turns that value into a temporary maxSpeed. Drift and landing
 * boosts are raised as owner-written network flags, which GetBoostDrift and GetBoostAtterisage
 * return once and clear when called on the owner.
 */
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.InputSystem;
using FMODUnity;

public class CarController : NetworkBehaviour
{
    [SerializeField]
    public LayerMask groundLayer;
    [SerializeField]
    public Transform[] wheelRaycastPos;
    [SerializeField]
    public Transform[] wheelMesh;

    [SerializeField]
    public float maxSpeed = 10f;
    [SerializeField]
    private float acceleration = 5f;
    [SerializeField]
    private float rotationSpeed = 5f;
    [SerializeField]
    private float brakeRotationSpeed = 10f;
    [SerializeField]
    private float lowSpeedGrip = 10f;
    [SerializeField]
    private float highSpeedGrip = 2f;
    [SerializeField]
    private float driftPower = 150f;

    [Header("AirControl")]
    [SerializeField]
    private float airRotationSpeed = 2f;
    [SerializeField]
    private float airAccelerationRotation = 10f;
    [SerializeField]
    private float sideVelocity = 75f;
    [SerializeField]
    private float maxSideVelocity = 45f;
    [SerializeField]
    private float airSpinSpeed = 150f;

    [Header("Ground Check")]
    [SerializeField]
    private float groundCheckLength = 1;
    [SerializeField]
    private float raycastdistSolo = 5f;
    [HideInInspector]
    public bool[] wheelGrounded = new bool[4]; // Liste pour suivre chaque roue
    [HideInInspector]
    public float[] wheeldistance = new float[4]; // Liste pour les distances au sol

    [Header("Flip Boost System")]
    [SerializeField]
    private float boostDurationPerFlip = 1.5f;
    [SerializeField]
    private float powerBoost = 75f;
    [SerializeField]
    private float flipBoostLimit = 3f;
    [SerializeField]
    private float boostDelay = 0.15f;

    [Header("Traction Force")]
    public float gravity = 9.81f;
    public float downforce = 15f; // Traction toujours active
    public float extraDownforceOnUp = 30f; // Force additionnelle quand le haut de la voiture pointe vers le haut

    [Header("Sound Effects")]
    public EventReference sound;
    private float reduceAccelDuration = 1f;

    /// <summary>
    /// Written by the owner every frame from the brake axis, and readable by every client.
    /// </summary>
    public NetworkVariable<bool> isBraking = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

    [HideInInspector]
    public bool isSurvivalMode;

    // Variables privées
    private Vector2 rotationForce = Vector2.zero; // Force de rotation en cours
    /// <summary>
    /// Seconds spent not grounded. GroundCheck resets it to zero on contact; LockRotation waits for
    /// 0.35 s of it and AirControl for 0.25 s.
    /// </summary>
    private float airTimer = 0f;
    /// <summary>
    /// Count of wheel rays that hit the ground in the current physics step.
    /// </summary>
    private int wheelCount;
    /// <summary>
    /// Holds the hit distance of the 5-unit downward ray in CanAirControl, which is 0 when that ray
    /// misses.
    /// </summary>
    private float distanceBeforeGround;
    private float baseAcceleration;
    /// <summary>
    /// Counts down from the time passed to ReduceAcceleration; while positive, acceleration ramps
    /// back toward baseAcceleration.
    /// </summary>
    private float reduceAccelTimer = 0f;
    private InputAction move, brake, look;
    private float moveInput, directionInput, lookInputVal;
    /// <summary>
    /// driftReleaseTime is refreshed to 0.1 every step the car drifts, so drift rotation fades over
    /// 0.1 s after braking stops. currentDriftDirection keeps the steering sign locked at the start
    /// of a drift.
    /// </summary>
    private float driftReleaseTime = 0f, currentDriftDirection = 0f;
    private float baseMaxSpeed;
    public float speedTimeReset = 0f;
    /// <summary>
    /// 0.35 during a drift and 1 otherwise; it scales both ends of the grip range in
    /// SpeedOnForward.
    /// </summary>
    private float gripValue = 1f;
    private bool grounded = false; // Indique si la voiture est au sol
    private float actualMoveDirection;
    /// <summary>
    /// 1 minus 0.2 for each wheel on oil, so two wheels give 0.6. It scales only the low-speed
    /// grip.
    /// </summary>
    private float oilGrip = 1f;
    /// <summary>
    /// Seconds spent braking while steering and moving. Drift turns it into a boost when the drift
    /// ends, and IsDrifting reports it.
    /// </summary>
    public NetworkVariable<float> driftPressTime = new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    private Vector3 flatVelocity;
    [HideInInspector]
    public bool canMove = true;
    /// <summary>
    /// True when a straight-down ray from the car's centre finds no ground within 5 units.
    /// </summary>
    private bool aircontrol = false;
    private NetworkAnimator animator;
    public Rigidbody rb;

    public NetworkVariable<bool> isDriftdrifting = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    public NetworkVariable<bool> isAtterisage = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

    [SerializeField] private Animator animatorsolo;
    /// <summary>
    /// accumulatedPitch and accumulatedRoll sum per-step rotation angles while airborne, measured
    /// against lastForward and lastUp. pendingFlips holds a landing's flip count until
    /// currentBoostDelayTimer runs out.
    /// </summary>
    private float accumulatedPitch = 0f;
    private float accumulatedRoll = 0f;
    private Vector3 lastForward;
    private Vector3 lastUp;
    private int flipCount = 0;
    private int pendingFlips = 0;
    private float currentBoostDelayTimer = 0f;

    /// <summary>
    /// False when no NetworkManager singleton exists; every IsOwner check is then bypassed and the
    /// car is driven locally.
    /// </summary>
    private bool multiPlayerMode = true;

    /// <summary>
    /// While true, FixedUpdate applies gravity but no driving forces. It is cleared on the first
    /// step the car is grounded.
    /// </summary>
    public bool isRespawning; // Pour gérer les spawn pour respawn

    private void Start()
    {
        if (GamemodeManager.Instance.modeName =="Battle")
        {
            // Battle mode keeps only a weak constant pull toward the car's underside.
            downforce = 1f;
        }
        if (NetworkManager.Singleton == null)
        {
            multiPlayerMode = false;
        }
        else
        {
            multiPlayerMode = true;
        }

        rb = GetComponent<Rigidbody>();

        // Non-controlling copies keep the Rigidbody reference but stop here, before any input or
        // camera setup.
        if (multiPlayerMode && !IsOwner) return;

        // The base values let timed modifiers restore acceleration and the speed cap.
        baseAcceleration = acceleration;
        baseMaxSpeed = maxSpeed;

        // Initialisation des entrées
        move = InputSystem.actions.FindAction("Move");
        brake = InputSystem.actions.FindAction("Brake");
        look = InputSystem.actions.FindAction("Rotate");
        
        // Without a NetworkManager nothing owns the car, and the solo car is the controlling one.
        if (!multiPlayerMode || IsOwner)
        {
            // The listener, camera and UI links are bound only to the controlling car, so one
            // local car owns them.
            gameObject.GetComponent<StudioListener>().enabled = true;
            gameObject.GetComponent<CameraAsgnier>().enabled = true;
            FindFirstObjectByType<BoosterUI>(FindObjectsInactive.Include).SendCarControllerToUI(this);
            FindFirstObjectByType<NitroVFX>(FindObjectsInactive.Include).SendCarControllerToNitroVFX(this);
            animator = GetComponent<NetworkAnimator>();
            if (animatorsolo == null)
                animatorsolo = GetComponent<Animator>();

            FindFirstObjectByType<DeathCondition>().SetCurrentCarController(this);
        }
        // Starting in the respawn state means no driving forces act until the wheels touch ground.
        isRespawning = true;
    }

    void Update()
    {
        if (multiPlayerMode && !IsOwner)
            return;

        // Each trigger is reset once the animator has entered its state, so a trigger left set
        // cannot fire the state a second time.
        if (animatorsolo.GetCurrentAnimatorStateInfo(0).IsName("Drift"))
        {
            animator.ResetTrigger("Drift");
        }
        if (animatorsolo.GetCurrentAnimatorStateInfo(0).IsName("Landing"))
        {
            animator.ResetTrigger("Landing");
        }
        if (animatorsolo.GetCurrentAnimatorStateInfo(0).IsName("StartBoost"))
        {
            animator.ResetTrigger("StartBoost");
        }
        if (animatorsolo.GetCurrentAnimatorStateInfo(0).IsName("EndBoost"))
        {
            animator.ResetTrigger("EndBoost");
        }

        // Inputs
        if (move != null)
        {
            moveInput = move.ReadValue<Vector2>().y;
            directionInput = move.ReadValue<Vector2>().x;
            // The brake counts as held only above 0.1, which filters noise from analogue triggers.
            isBraking.Value = brake.ReadValue<float>() > 0.1f;
        }

        if (look != null)
        {
            lookInputVal = look.ReadValue<float>();
        }

        // Pressing the brake fires the Drift and StartBoost triggers. While the brake is up,
        // EndBoost fires on any frame the animator is still in a boost state.
        if (brake.WasPressedThisFrame())
        {
            if (animator != null)
            {
                animator.SetTrigger("Drift");
                Debug.Log("StartDrift");
                animator.SetTrigger("StartBoost");
            }
        }
        else if (brake.IsPressed() == false)
        {
            if (animatorsolo.GetCurrentAnimatorStateInfo(0).IsName("Boost_Loop") || animatorsolo.GetCurrentAnimatorStateInfo(0).IsName("Boost_Start"))
            {
                animator.SetTrigger("EndBoost");
            }
        }
    }

    void FixedUpdate()
    {
        if (multiPlayerMode && !IsOwner)
            return;
        // Horizontal velocity for this step; SpeedOnForward recomputes it after the driving force
        // is added.
        flatVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);

        // Vérifie si la voiture est au sol
        CheckGamePlay();

        // This extra gravity acts every step, including while respawning and in the air.
        rb.AddForce(Vector3.down * gravity, ForceMode.Acceleration);
        if(!isRespawning)
        {
            if (grounded)
            {
                CarGroundControl();
                
                // upFactor is 0 when the nose is level or pointing down and 1 when it points
                // straight up. With default values, a car climbing a vertical wall is pressed into
                // it at 15 + 30 = 45 along its own down axis.
                float upFactor = Mathf.Clamp01(Vector3.Dot(transform.forward, Vector3.up));
                float normalForce = downforce + extraDownforceOnUp * upFactor;
                rb.AddForce(-transform.up * normalForce, ForceMode.Acceleration);
            }
            else if (aircontrol)
            {
                AirControl(new Vector2(moveInput, directionInput));
            }
            // The horizontal cap applies in the air as well as on the ground.
            LimitSpeed(); 
        }
        // The flag is cleared after the driving block, so the step on which the car lands still
        // skips driving forces.
        if (isRespawning)
        {
            if (grounded)
            {
                isRespawning = false; // Réinitialiser l'état de respawn une fois qu'il touche le sol
            }
        }
       
    }

    void CheckGamePlay()
    {
        // The previous state is captured before GroundCheck overwrites it, because TrackFlips
        // needs both values to detect take-off and landing.
        bool wasGrounded = grounded;
        GroundCheck();
        TrackFlips(wasGrounded);
        HandlePendingBoost();
        // The cap is refreshed before the later LimitSpeed call, so any speedTimeReset change from
        // a landing boost applies in the same step.
        ResetMaxSpeed();
        HandleAccelerationReset();
        LockRotation();
        CanAirControl();
        // The car aligns to the terrain only when ground lies within 5 units below it; higher up,
        // air control handles orientation instead.
        if (!aircontrol)
        {
            RotateToGround();
        }
    }

    public void ReduceAcceleration(float time)
    {
        // Acceleration drops to zero at once and HandleAccelerationReset then ramps it back.
        acceleration = 0;
        reduceAccelTimer = time;
        // A zero or negative time falls back to a duration of 1, which avoids a division by zero.
        // The timer is then not positive, so the next step restores full acceleration.
        reduceAccelDuration = (time > 0f) ? time : 1f;
    }

    void HandleAccelerationReset()
    {
        if (reduceAccelTimer > 0)
        {
            reduceAccelTimer -= Time.deltaTime;
            // t is the fraction of time remaining, and Lerp clamps it. With time = 2, acceleration
            // is 0 at the start, half the base after 1 s, and the full base once the timer drops
            // below zero.
            float t = reduceAccelTimer / reduceAccelDuration; // Calcul du pourcentage de temps restant
            acceleration = Mathf.Lerp(baseAcceleration, 0, t); // Interpolation linéaire
        }
        else
        {
            acceleration = baseAcceleration;
        }
    }

    void TrackFlips(bool wasGrounded)
    {
        if (!grounded)
        {
            if (wasGrounded)
            {
                // Vient de perdre le contact avec le sol
                accumulatedPitch = 0f;
                accumulatedRoll = 0f;
                flipCount = 0;
                lastForward = transform.forward;
                lastUp = transform.up;
            }
            else
            {
                // En l'air : on accumule les mouvements
                float deltaPitch = Vector3.SignedAngle(lastForward, transform.forward, transform.right);
                float deltaRoll = Vector3.SignedAngle(lastUp, transform.up, transform.forward);

                accumulatedPitch += deltaPitch;
                accumulatedRoll += deltaRoll;

                lastForward = transform.forward;
                lastUp = transform.up;

                // Détection de flips : chaque 300° = 1 flip
                int pitchFlips = Mathf.FloorToInt(Mathf.Abs(accumulatedPitch) / 300);
                int rollFlips = Mathf.FloorToInt(Mathf.Abs(accumulatedRoll) / 300);

                flipCount = Mathf.Max(pitchFlips, rollFlips);
            }
        }
        else if (grounded && !wasGrounded)
        {
            // Vient d'atterrir : appliquer le boost si besoin
            if (flipCount > 0)
            {
                // The boost waits boostDelay seconds after landing, and HandlePendingBoost counts
                // that delay down.
                pendingFlips = flipCount;
                currentBoostDelayTimer = boostDelay;
            }

            // Reset pour éviter tout réapply
            flipCount = 0;
            accumulatedPitch = 0f;
            accumulatedRoll = 0f;
        }
    }

    void HandlePendingBoost()
    {
        if (pendingFlips > 0)
        {
            // The countdown uses physics steps, so with the default 0.15 s the boost fires a few
            // steps after landing.
            currentBoostDelayTimer -= Time.fixedDeltaTime;
            if (currentBoostDelayTimer <= 0f)
            {
                ApplyFlipBoost(pendingFlips);
                pendingFlips = 0;
            }
        }
    }

    void ApplyFlipBoost(float flips)
    {
        // Each extra flip adds half as much as the one before it. At the default limit of 3, the
        // total is 1 + 0.5 + 0.25 = 1.75.
        if (flipBoostLimit < flips)
            flips = flipBoostLimit;
        float totalDuration = 0f;
        float weight = 1f;

        int fullWeights = Mathf.FloorToInt(flips);
        for (int i = 0; i < fullWeights; i++)
        {
            totalDuration += weight;
            weight *= 0.5f;
        }

        // The fraction is non-zero only when flipBoostLimit itself has one. A limit of 2.5, for
        // example, gives 1 + 0.5 + 0.5 × 0.25 = 1.625.
        float frac = flips - fullWeights;
        if (frac > 0f)
        {
            totalDuration += frac * weight;
        }

        // With defaults and three flips, this adds 1.75 × 1.5 = 2.625 to speedTimeReset and an
        // instant forward velocity change of 75 × 1.75 = 131.25.
        UncapSpeed(totalDuration * boostDurationPerFlip);
        SetBoostAtterisage();
        rb.AddForce(transform.forward * powerBoost * totalDuration, ForceMode.VelocityChange);
        FindFirstObjectByType<AchievementManager>().IncrementAchievementObjective("LandFlip");
    }

    void CarGroundControl()
    {
        if (canMove)
        {
            
            // canMove blocks only throttle; steering, drift and grip still run.
            rb.AddForce(transform.forward * moveInput * acceleration, ForceMode.Acceleration);
        }
        // A locked drift direction keeps the drift logic running even after the stick is centred.
        bool driftActive = isBraking.Value && currentDriftDirection != 0;
        if (directionInput != 0 || driftActive)
        {
            if (rb.linearVelocity.magnitude > 1)  // Si la voiture bouge
            {
                // Détection de la direction de la vitesse
                float dotProduct = Vector3.Dot(transform.forward, rb.linearVelocity);
                // Steering is reversed when the car moves backward, so the turn matches the
                // direction of travel.
                actualMoveDirection = (dotProduct >= 0) ? 1f : -1f;
                if (isBraking.Value == false)
                {
                    // Steering rotates the transform directly instead of applying torque.
                    transform.rotation *= Quaternion.Euler(0, directionInput * actualMoveDirection * rotationSpeed * Time.fixedDeltaTime, 0);
                }
                else
                {
                    // The drift direction is taken from the first steering input seen while
                    // braking and stays fixed until the drift ends.
                    if (currentDriftDirection == 0 && directionInput != 0)
                    {
                        currentDriftDirection = Mathf.Sign(directionInput);
                    }
                    driftPressTime.Value += Time.fixedDeltaTime;
                    driftReleaseTime = 0.1f;
                }
            }
        }
        Drift();
        SpeedOnForward();
    }

    void Drift()
    {
        if (driftReleaseTime > 0)
        {
            gripValue = 0.35f;
            // The factor is 1 right after a refresh and falls to 0 over the 0.1 s release window,
            // so the drift turn eases out.
            float driftAcceleration = driftReleaseTime * 10;
            driftReleaseTime -= Time.fixedDeltaTime;
            // When a direction is locked, steering adds ±0.8 to it. With a locked direction of 1,
            // pushing -1 gives 0.2 (a wide line) and pushing +1 gives 1.8 (a tight line).
            float directionCompInput = currentDriftDirection != 0 ? currentDriftDirection + directionInput * 0.8f : directionInput;
            transform.rotation *= Quaternion.Euler(0, actualMoveDirection * directionCompInput * brakeRotationSpeed * Time.fixedDeltaTime * driftAcceleration, 0);
            if (driftReleaseTime <= 0)
            {
                driftReleaseTime = 0;
                gripValue = 1f;
                currentDriftDirection = 0f;
                // A drift held for less than 0.3 s earns no boost.
                if (driftPressTime.Value < 0.3f)
                {
                    driftPressTime.Value = 0f;
                    return;
                }
                else
                {
                    // The hold time is capped at 1.5 s. Holds over 1.2 s also raise the drift
                    // boost flag, and a 1.5 s hold pushes for one step at 150 × 1.5 = 225 and adds
                    // 3 to speedTimeReset.
                    if (driftPressTime.Value > 1.5f)
                    {
                        driftPressTime.Value = 1.5f;
                    }
                    if (driftPressTime.Value > 1.2f)
                    {
                        SetDriftBoost();
                    }
                    rb.AddForce(transform.forward * driftPower * driftPressTime.Value, ForceMode.Acceleration);
                    FindFirstObjectByType<AchievementManager>().IncrementAchievementObjective("Drift");
                    UncapSpeed(driftPressTime.Value * 2f);
                }
                driftPressTime.Value = 0;
            }
        }
    }

    void SpeedOnForward()
    {
        flatVelocity = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z);
        
        if (flatVelocity.magnitude > 0.1f)
        {
            Vector3 xzForward = new Vector3(transform.forward.x, 0f, transform.forward.z).normalized;
            float dotProduct = Vector3.Dot(flatVelocity, xzForward);
            // This keeps the current horizontal speed but points it along the car's flattened
            // forward axis, with the sign preserved for reversing.
            Vector3 projectedVelocity = xzForward * flatVelocity.magnitude * Mathf.Sign(dotProduct);

            // Grip slides from the low-speed value at rest to the high-speed value at maxSpeed.
            // With defaults at half maxSpeed, Lerp(10, 2, 0.5) = 6, so with a 0.02 s step the
            // velocity turns 12% of the way toward the forward axis each step.
            float gripFactor = Mathf.Lerp(oilGrip * lowSpeedGrip * gripValue, highSpeedGrip * gripValue, flatVelocity.magnitude / maxSpeed);
            Vector3 correctedVelocity = Vector3.Lerp(flatVelocity, projectedVelocity, gripFactor * Time.fixedDeltaTime);

            // Appliquer la nouvelle vitesse en gardant la vitesse verticale
            rb.linearVelocity = new Vector3(correctedVelocity.x, rb.linearVelocity.y, correctedVelocity.z);
        }
    }

    void CanAirControl()
    {
        bool prevAirControl = aircontrol;
        // This ray uses world down and a fixed 5 units, independent of the car's tilt.
        aircontrol = !Physics.Raycast(transform.position, Vector3.down, out RaycastHit hitair, 5, groundLayer);
        // Coming within 5 units of ground after being out of range fires the Landing trigger.
        if (prevAirControl && !aircontrol)
            animator.SetTrigger("Landing");
        distanceBeforeGround = hitair.distance;
    }

    void LockRotation()
    {
        // All rotation is frozen once no wheel touches and the car has been airborne for over 0.35
        // s. AirControl rotates the transform directly, so it still works.
        if (wheelCount < 1 && airTimer > 0.35f)
        { rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ; }
        else
        { rb.constraints = RigidbodyConstraints.None; }
    }

    void RotateToGround()
    {
        float alignmentSpeed = 10f;
        Vector3 averageNormal = Vector3.zero;
        int hitCount = 0;
        for (int i = 0; i < wheelMesh.Length; i++)
        {
            // Rays start 0.5 above each wheel and reach far past the wheel-contact length, so the
            // car can align to ground it is only approaching.
            if (Physics.Raycast(wheelMesh[i].position + Vector3.up * 0.5f, Vector3.down, out RaycastHit hit, groundCheckLength * 100, groundLayer))
            {
                averageNormal += hit.normal;
                hitCount++;
            }
        }
        if (hitCount > 0)
        {
            averageNormal /= hitCount;
            averageNormal.Normalize();
        }
        else
        {
            // With no hits, the car levels toward world up.
            averageNormal = Vector3.up;
        }
        Vector3 currentUp = transform.up;
        // Si la voiture est quasiment retournée par rapport au sol
        if (Vector3.Dot(currentUp, averageNormal) < -0.98f)
        {
            // A FromToRotation between nearly opposite vectors has no well-defined axis. Tilting
            // the current up slightly toward the car's right makes the correction a roll.
            currentUp = currentUp + transform.right * 0.1f;
            currentUp.Normalize();
        }
        Quaternion targetRotation = Quaternion.FromToRotation(currentUp, averageNormal) * transform.rotation;
        // The factor is 10 times the step, which is 0.2 of the remaining angle per step at 0.02 s.
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, alignmentSpeed * Time.fixedDeltaTime);
    }

    void GroundCheck()
    {
        wheelCount = 0;
        float oilCount = 0;

        // Vérifier chaque roue
        for (int i = 0; i < wheelMesh.Length; i++)
        {
            // Even indices are offset to the car's left and odd ones to its right. Indices from 2
            // onward use 1.5 times the offset, so the offsets are 0.35 for the first pair and
            // 0.525 for the rest.
            float side = i % 2;
            if (side == 0)
                side = -1;
            if (i >= 2)
                side *= 1.5f;
            Vector3 centertoside = transform.right * side * 0.35f;
            Vector3 rayDirection = -transform.up;
            // Si la roue touche le sol
            if (Physics.Raycast(wheelMesh[i].position + centertoside, rayDirection, out RaycastHit wheelHit, groundCheckLength, groundLayer))
            {
                // The contact sound plays only on the step a wheel goes from airborne to touching.
                if (!wheelGrounded[i])
                { AudioManager.instance.PlayOneShot(sound, Vector3.zero); }
                wheelGrounded[i] = true;
                wheelCount++;
                wheeldistance[i] = wheelHit.distance;
                if (wheelHit.collider.tag == "Oil")
                {
                    oilCount++;
                }
            }
            else
            {
                wheelGrounded[i] = false;
                wheeldistance[i] = groundCheckLength;
            }
        }

        if (oilCount > 0)
        {
            // Oil pushes speedTimeReset negative a little each step. UncapSpeed holds it near -0.5
            // before adding, so the cap settles around half the base speed.
            UncapSpeed(-Time.deltaTime * 1.65f);
            oilGrip = 1f - 0.2f * oilCount;
        }
        else
        {
            oilGrip = 1f;
        }


        // Si au moins la moitié des roues touchent le sol, la voiture est au sol
        if (wheelCount >= wheelMesh.Length - 2)
        {
            grounded = true;
            airTimer = 0f;
        }
        else
        {
            grounded = false;
            airTimer += Time.fixedDeltaTime;
        }
    }

    void AirControl(Vector2 move)
    {
        if (!grounded && airTimer > 0.25f)
        {
            // Rotation lente
            rotationForce *= 0.98f;

            // A strong spin input takes priority: pitch input is ignored while the car spins about
            // its up axis.
            bool spinning = Mathf.Abs(lookInputVal) > 0.5f;
            if (!spinning)
                rotationForce.x += move.x * Time.fixedDeltaTime * airAccelerationRotation;
            // The pitch rate is capped at airRotationSpeed degrees per step.
            if (rotationForce.magnitude > airRotationSpeed)
            {
                rotationForce = rotationForce.normalized * airRotationSpeed;
            }

            if (spinning)
            {
                transform.rotation *= Quaternion.Euler(0, lookInputVal * airSpinSpeed * Time.fixedDeltaTime, 0);
            }

            // Sideways control and pitching work only when no ground lies within raycastdistSolo
            // below.
            if (!Physics.Raycast(transform.position, Vector3.down, raycastdistSolo, groundLayer))
            {
                // Local sideways speed beyond maxSideVelocity is clamped back. Below that limit,
                // the steering axis (move.y) pushes the car along its flattened right axis.
                if (Mathf.Abs(transform.InverseTransformDirection(rb.linearVelocity).x) > maxSideVelocity)
                {
                    Vector3 localVelocity = transform.InverseTransformDirection(rb.linearVelocity);

                    // On limite la vitesse latérale (axe X local)
                    localVelocity.x = Mathf.Clamp(localVelocity.x, -maxSideVelocity, maxSideVelocity);

                    // On reconvertit en coordonnées monde et on applique
                    rb.linearVelocity = transform.TransformDirection(localVelocity);
                }
                else
                {
                    // Déplacement latéral
                    Vector3 flatRight = transform.right;
                    flatRight.y = 0f;
                    flatRight.Normalize();

                    rb.AddForce(flatRight * move.y * sideVelocity, ForceMode.Acceleration);
                }

                // rotationForce.x is applied as degrees per physics step about the local X axis,
                // with no time scaling.
                transform.rotation *= Quaternion.Euler(rotationForce.x, 0, 0);
            }
        }
        else
        {
            // Reset rotation forces when grounded
            rotationForce = Vector2.zero;
        }
    }

    void LimitSpeed()
    {
        // Normalisation de la vitesse pour ne pas dépasser la cap et convertie les vector car sa va chier avec le y
        Vector2 flatVelocity = new Vector2(rb.linearVelocity.x, rb.linearVelocity.z);
        // Only horizontal speed is capped; vertical speed such as falling is kept as it is.
        if (flatVelocity.magnitude > maxSpeed)
        {
            flatVelocity = flatVelocity.normalized * maxSpeed;
            rb.linearVelocity = new Vector3(flatVelocity.x, rb.linearVelocity.y, flatVelocity.y);
        }
    }

    /// <summary>
    /// speedTimeReset above zero raises the cap and decays at 1 per second, so 5 gives 2x
    /// baseMaxSpeed and 2.625 gives 1.525x. Below zero it lowers the cap to (1 + value) times the
    /// base and recovers at 1/3 per second, so -0.5 halves the cap. Inside FixedUpdate,
    /// Time.deltaTime equals the fixed step.
    /// </summary>
    void ResetMaxSpeed()
    {
        if (speedTimeReset > 0)
        {
            speedTimeReset -= Time.deltaTime;
            if (speedTimeReset < 0)
            {
                speedTimeReset = 0;
            }
        }
        else if (speedTimeReset < 0)
        {
            speedTimeReset += Time.deltaTime / 3f;
            if (speedTimeReset > 0)
            {
                speedTimeReset = 0;
            }
        }
        if (speedTimeReset > 0)
        {
            maxSpeed = baseMaxSpeed * (speedTimeReset / 5 + 1);
        }
        else if (speedTimeReset < 0)
        {
            maxSpeed = baseMaxSpeed * (1 + speedTimeReset);
        }
        else
        {
            maxSpeed = baseMaxSpeed;
        }

    }

    public void UncapSpeed(float time)
    {
        // The current value is clamped to the range -0.5 to 5 before the new amount is added, so
        // the sum can briefly go past that range. For example, 5 + 2.625 = 7.625 gives a cap of
        // 2.525 times the base.
        if (speedTimeReset > 5f)
        {
            speedTimeReset = 5f;
        }
        else if (speedTimeReset < -0.5f)
        {
            speedTimeReset = -0.5f;
        }

        speedTimeReset += time;
    }

    public float GetDriftPressTime()
    {
        return driftPressTime.Value;
    }
    public bool IsBraking()
    {
        return isBraking.Value;
    }
    public bool IsDrifting()
    {
        // True from the first drift step until the release window ends and resets the press time.
        return driftPressTime.Value > 0f;
    }
    public bool IsGrounded() 
    {
        return grounded;
    }
    public void SetSurvivalModeStats(float newMaxSpeed, float newAcceleration)
    {
        // Both the base and current values are set, so timed modifiers recover to the new stats.
        baseAcceleration = newAcceleration;
        acceleration = newAcceleration;
        baseMaxSpeed = newMaxSpeed;
        maxSpeed = newMaxSpeed;
    }

    public void IncrementSurvivalModeStats(float speedIncrement, float accelerationIncrement)
    {
        // The current maxSpeed is recomputed from baseMaxSpeed on the next physics step, so only
        // the base change lasts.
        baseAcceleration += accelerationIncrement;
        acceleration += accelerationIncrement;
        baseMaxSpeed += speedIncrement;
        maxSpeed += speedIncrement;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        if (wheelMesh != null)
        {
            //draw wheel touching groud

            for (int i = 0; i < wheelMesh.Length; i++)
            {
                // These gizmos use the same side offsets as GroundCheck, plus the raycastdistSolo
                // ray that AirControl checks.
                float side = i % 2;
                if (side == 0)
                    side = -1;
                if (i >= 2)
                    side *= 1.5f;
                Vector3 centertoside = transform.right *side* 0.35f;
                Vector3 rayDirection = -transform.up;
                Gizmos.DrawLine(wheelMesh[i].position + centertoside, wheelMesh[i].position + centertoside + rayDirection * groundCheckLength);
            }
        }
        Gizmos.DrawLine(transform.position, transform.position + -Vector3.up * raycastdistSolo);
    }

    void SetDriftBoost()
    {
        isDriftdrifting.Value = true;
    }

    void SetBoostAtterisage()
    {
        isAtterisage.Value = true;
    }

    public bool GetBoostDrift()
    {
        // The flag is returned once and cleared only on the owner; other clients see true until
        // the owner clears it.
        if (isDriftdrifting.Value)
        {
            if (IsOwner)
                isDriftdrifting.Value = false;
            return true;
        }
        else
            return false;
    }

    public bool GetBoostAtterisage()
    {
        // This works like GetBoostDrift: a one-shot flag raised by ApplyFlipBoost and cleared on
        // the owner.
        if (isAtterisage.Value)
        {
            if (IsOwner)
                isAtterisage.Value = false;
            return true;
        }
        else
            return false;
    }

    public override void OnDestroy()
    {
        // Only the server despawns, and only a car still spawned; the network teardown of the
        // base class runs too.
        if (IsServer && IsSpawned)
            transform.GetComponent<NetworkObject>().Despawn();
        base.OnDestroy();
    }
}
