/*
 * Drives the solo car spawned on the map's flat ground and checks its speed, steering, drifts, air
 * moves, surfaces, wheels, HUD, sounds, camera rig and drift effects. Each test first queues scene
 * additions in mapObjects or menuObjects and edits the car prefab. Then Drive hooks scene loading
 * so those queued callbacks run as each scene is built, starts a solo game, plays the countdown
 * and picks up the spawned car and its Rigidbody. After that the test feeds input through Host
 * (Move, Press, Release, SetAction) and advances time with Host.Run or Host.Step. It reads the
 * result through Forward, Yaw and the components' fields, private ones included via Get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Stubs;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.VFX;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Jobs D1-D10: the spawned, owned car driven on the map's flat ground after the countdown.</summary>
public class DrivingTests : GameTest
{
    /// <summary>
    /// Set by Drive from the scene after the countdown; the no-network test assigns it itself from
    /// a hand-placed instance.
    /// </summary>
    CarController car;
    /// <summary>
    /// The car's body, read for velocity and used by Launch to kick the car upwards.
    /// </summary>
    Rigidbody rb;
    // Objects the map scene holds besides KartScenes' (made when it loads, before the car spawns).
    readonly List<Action> mapObjects = new List<Action>();
    /// <summary>
    /// Callbacks run whenever a scene other than the map loads, such as the menu that StartSolo
    /// passes through.
    /// </summary>
    readonly List<Action> menuObjects = new List<Action>();

    GameObject Prefab => KartScenes.CarPrefab;
    /// <summary>
    /// Velocity expressed in the car's own frame, so positive means moving nose-first and negative
    /// means rolling backwards.
    /// </summary>
    float Forward => car.transform.InverseTransformDirection(rb.linearVelocity).z;
    float Yaw => Turn(0, car.transform.eulerAngles.y);
    /// <summary>
    /// Signed angle from one heading to another, wrapped into [-180, 180). Example: from 350 to 10
    /// gives (-340 % 360) = -340, then +540 = 200, then %360 = 200, then -180 = 20.
    /// </summary>
    static float Turn(float from, float to) => ((to - from) % 360 + 540) % 360 - 180;

    void Drive(string mode = "TimeTrial")
    {
        // The lists are read only when a scene loads, so everything queued before Drive runs; the
        // map scene picks mapObjects and any other scene picks menuObjects.
        SceneManager.sceneLoaded += (scene, _) => (scene.name == KartScenes.Map ? mapObjects : menuObjects).ForEach(make => make());
        Assert.True(Program.StartSolo(mode));
        Program.PlayCountdown();
        car = Object.FindAnyObjectByType<CarController>();
        rb = car.GetComponent<Rigidbody>();
        // A short settle so the car has touched down before any test input; every test relies on
        // starting grounded.
        Host.Run(0.1f);
        Assert.True(car.IsGrounded());
    }

    /// <summary>
    /// x steers and y is throttle; a negative y reverses.
    /// </summary>
    static void Move(float x, float y) => Host.SetAction("Move", new Vector2(x, y));

    static void Accelerate(float seconds)
    {
        Move(0, 1);
        Host.Run(seconds);
    }

    // A jump pad's kick: the car flies up, then falls back to the ground.
    void Launch(float up) => rb.linearVelocity += Vector3.up * up;

    static void StepUntil(Func<bool> done)
    {
        // Stops after 300 frames so a condition that never holds fails the assertion instead of
        // looping forever.
        for (int frame = 0; frame < 300 && !done(); frame++)
            Host.Step();
        Assert.True(done());
    }

    /// <summary>
    /// The GameObject is named after its layer; tests pass tags such as Oil or OutMap to give a
    /// surface its effect.
    /// </summary>
    static GameObject Block(string layer, Vector3 center, Vector3 size, string tag = "Untagged")
    {
        GameObject block = new GameObject(layer, typeof(BoxCollider)) { layer = LayerMask.NameToLayer(layer), tag = tag };
        block.transform.position = center;
        block.GetComponent<BoxCollider>().size = size;
        return block;
    }

    /// <summary>
    /// Adds up currentAmount over every achievement with that objective ID, so it is 0 when none is
    /// registered.
    /// </summary>
    static int Progress(string objective) => AchievementManager.Instance.Get<List<Achievement>>("achievements")
        .Where(a => a.objective.objectiveID == objective).Sum(a => a.objective.currentAmount);

    /// <summary>
    /// Queued for menu load, when AchievementManager exists, so the achievement is registered
    /// before the map and the car are made.
    /// </summary>
    void AddAchievement(string objective) => menuObjects.Add(() =>
        AchievementManager.Instance.Get<List<Achievement>>("achievements").Add(KartScenes.MakeAchievement(objective, objective, 99)));

    [Fact]
    public void D1_MoveAcceleratesSteersAndReversesUnderTheCap()
    {
        Drive();
        // One second of full throttle brings the car to about 10 m/s.
        Accelerate(1f);
        Assert.InRange(Forward, 9f, 11f);
        float top = 0;
        // Records the highest forward speed over 72 more frames, so the cap check below does not
        // depend on where the speed settles.
        for (int frame = 0; frame < 72; frame++) { Host.Step(); top = Mathf.Max(top, Forward); }
        Assert.InRange(top, car.maxSpeed - 0.5f, car.maxSpeed + 0.21f);
        // Brake held going straight neither drifts nor slows the car.
        Host.Press("Brake");
        Host.Run(0.3f);
        Assert.True(car.IsBraking() && !car.IsDrifting() && Forward > top - 0.3f);
        Host.Release("Brake");

        // Full right steer with throttle for one second yields a yaw of about 5 degrees.
        Move(1, 1);
        Host.Run(1f);
        Assert.InRange(Yaw, 4f, 6f);

        // Three seconds of reverse from forward speed first brakes, then settles at about -10 m/s.
        Move(0, -1);
        Host.Run(3f);
        Assert.InRange(Forward, -11f, -9f);
        // Rolling backwards, the same steering turns the other way.
        Move(1, -1);
        Host.Run(1f);
        // From about 5 degrees, a second of right steer while reversing brings the heading back to
        // about 0.
        Assert.InRange(Yaw, -1f, 1f);
    }

    [Fact]
    public void D1_WithoutANetworkManagerTheSoloCarIsTheControlledOne()
    {
        SceneManager.LoadScene(KartScenes.Menu);
        Host.Step();
        // The mode is set while the menu is loaded, before the NetworkManager is gone.
        GamemodeManager.Instance.SetModeNameClientRpc("TimeTrial");
        // With the network manager destroyed, the car must decide on its own that it is the
        // controlled one.
        Object.Destroy(Unity.Netcode.NetworkManager.Singleton.gameObject);
        SceneManager.LoadScene(KartScenes.Map);
        Host.Step();
        // Placed by hand just above the ground, because no spawner runs without a NetworkManager.
        car = Object.Instantiate(Prefab, new Vector3(0, 0.3f, 0), Quaternion.identity).GetComponent<CarController>();
        GameData.Instance.ActiveAllPlayerClientRpc(); // the countdown's end
        Host.Step();

        // The controlled car keeps its controller, FMOD listener and camera assigner enabled.
        Assert.True(car.enabled && car.GetComponent<StudioListener>().enabled && car.GetComponent<CameraAsgnier>().enabled);
        Assert.Same(car, Object.FindAnyObjectByType<DeathCondition>().Get<CarController>("m_car"));
    }

    [Theory]
    [InlineData(0.2f, 0, false)]
    [InlineData(0.8f, 1, false)]
    [InlineData(1.4f, 1, true)]
    public void D2_HeldDriftPaysOutOnRelease(float hold, int counted, bool boostFlag)
    {
        Drive();
        Accelerate(1.5f);
        Move(1, 1);
        Host.Press("Brake");
        Host.Run(hold);
        // The press timer tracks the hold to within 0.05 s.
        Assert.InRange(car.GetDriftPressTime(), hold - 0.05f, hold + 0.05f);
        Assert.Contains("Drift", Host.AnimatorTriggers(car.GetComponent<Animator>()));
        // Speed before release, compared below to show the payout.
        float before = rb.linearVelocity.magnitude;

        Host.Release("Brake");
        Move(0, 0);
        Host.Run(0.15f);

        // Releasing resets the press timer, whatever the hold was.
        Assert.Equal(0f, car.GetDriftPressTime());
        Assert.Equal(counted, Progress("Drift"));
        Assert.Equal(boostFlag, car.isDriftdrifting.Value);
        // Only a counted drift raises the cap above 20 and adds more than 1 m/s.
        Assert.Equal(counted == 1, car.maxSpeed > 20f);
        Assert.Equal(counted == 1, rb.linearVelocity.magnitude > before + 1f);
    }

    [Fact]
    public void D3_FlipsInTheAirGiveTheLandingBoost()
    {
        // Registered before Drive, because menuObjects only runs while the menu loads.
        AddAchievement("LandFlip");
        Drive();
        // 35 m/s upwards leaves enough air time for the held throttle to flip the car.
        Launch(35f);
        Move(0, 1);
        Host.Run(0.5f);
        // Still in the air after half a second, so the landing below is a real one.
        Assert.False(car.IsGrounded());
        StepUntil(car.IsGrounded);
        Move(0, 0);
        Host.Run(0.3f);

        Assert.Equal(1, Progress("LandFlip"));
        // The landing boost sets isAtterisage, lifts the cap above 20 and fires the Landing
        // trigger.
        Assert.True(car.isAtterisage.Value);
        Assert.True(car.maxSpeed > 20f);
        Assert.Contains("Landing", Host.AnimatorTriggers(car.GetComponent<Animator>()));
    }

    [Fact]
    public void D3_RotateSpinsTheCarInTheAir()
    {
        Drive();
        Launch(25f);
        Host.Run(0.5f);
        // Heading at the top of the jump, the reference for the spin.
        float yaw = Yaw;
        // The spin stick overrides the throttle's pitch.
        Move(0, 1);
        Host.SetAction("Rotate", 1f);
        Host.Run(0.5f);
        // Half a second of full Rotate turns the car 60 to 80 degrees.
        Assert.InRange(Turn(yaw, Yaw), 60f, 80f);
        // The spin leaves the car upright: its up axis stays within about 2.5 degrees of world up.
        Assert.True(Vector3.Dot(Vector3.up, car.transform.up) > 0.999f);
    }

    // Facing +x and flying along it, the car has no side speed of its own: steering pushes it sideways up to the limit.
    [Fact]
    public void D3_AirSteeringLimitsTheCarsOwnSideSpeed()
    {
        // Set on the prefab before Drive so the spawned car inherits the 5 m/s limit.
        Prefab.GetComponent<CarController>().Set("maxSideVelocity", 5f);
        // Turning the spawn point 90 degrees makes the car face, and so accelerate along, +x.
        mapObjects.Add(() => GameObject.Find("Spawn").transform.rotation = Quaternion.Euler(0, 90, 0));
        Drive();
        Accelerate(1.5f);
        Launch(25f);
        Move(1, 0);
        Host.Run(0.8f);
        float side = car.transform.InverseTransformDirection(rb.linearVelocity).x;
        // Side speed climbs close to the 5 m/s limit without passing it by more than 0.2.
        Assert.InRange(side, 4f, 5.2f);
    }

    [Fact]
    public void D4_OilHoldsTheCapNearHalf()
    {
        // An Oil-tagged ground slab whose top sits at 0.02, covering x -10 to 10 and z 15 to 45,
        // right in the car's straight path.
        mapObjects.Add(() => Block("Ground", new Vector3(0, -0.48f, 30), new Vector3(20, 1, 30), "Oil"));
        Drive();
        // Three seconds of throttle carries the car onto the slab.
        Accelerate(3f);
        // The cap falls to about half and stays there.
        Assert.InRange(car.maxSpeed, 9f, 10.5f);
        Assert.InRange(Forward, 9f, 11f);
    }

    [Fact]
    public void D4_SurvivalLapRaisesMaxSpeedAndAcceleration()
    {
        // At menu load the survival mode gets +5 speed and +4 acceleration per lap and a 60 s
        // limit.
        menuObjects.Add(() => GamemodeManager.Instance.Set("survivalModePrefab", Host.MakePrefab("SurvivalMode"))
            .Set("survivalSpeedIncrement", 5f).Set("survivalAccelIncrement", 4f).survivalModeTimeLimit = 60);
        Drive("Survival");
        // Five seconds of throttle are enough to complete one lap.
        Accelerate(5f);
        Assert.Equal(1, car.GetComponent<CarData>().lapCount);
        // 25 is the cap after one +5 increment.
        Assert.Equal(25f, car.maxSpeed);
        Move(0, -1);
        float v = Forward;
        Host.Run(0.5f);
        // Reversing for 0.5 s now takes 6 to 7.5 m/s off, showing the raised acceleration.
        Assert.InRange(v - Forward, 6f, 7.5f);
    }

    [Theory]
    [InlineData(1f, -1)]
    [InlineData(-1f, 1)]
    public void D5_WallRayYawsTheCarAwayFromTheWall(float side, int turn)
    {
        // The component is added to the prefab so the spawned car carries it and casts against the
        // Wall layer only.
        Prefab.AddComponent<WallCollision>().wallLayer = LayerMask.GetMask("Wall");
        // A 1 m thick, 10 m long wall whose near face is 1 m from the car's centre.
        mapObjects.Add(() => Block("Wall", new Vector3(side * 1.5f, 1, 0), new Vector3(1, 2, 10)));
        Drive();
        Host.Run(0.1f);
        // Within 0.1 s the car has turned more than 3 degrees away.
        Assert.True(Yaw * turn > 3f);
    }

    [Fact]
    public void D6_WheelsFollowTheGroundAndSpinWithSpeed()
    {
        // CarEffect reuses the controller's wheel transforms, turning them at 1 degree per second
        // per unit of speed.
        Transform[] wheels = Prefab.GetComponent<CarController>().wheelMesh;
        Prefab.AddComponent<CarEffect>().Set("wheelMesh", wheels).Set("wheelRotationSpeed", 1f);
        // A standalone menu wheel placed in the map, checked for its own steady spin.
        mapObjects.Add(() => new GameObject("LevelSelectWheel", typeof(LSWheelRotation)));
        Drive();
        Transform wheel = car.wheelMesh[0], spinner = GameObject.Find("LevelSelectWheel").transform;
        // When grounded, the wheel rests at its local origin.
        Assert.InRange(wheel.localPosition.y, -0.05f, 0.05f);
        Accelerate(2.5f);

        Quaternion rotation = wheel.localRotation;
        Quaternion spinnerRotation = spinner.rotation;
        Host.Run(0.5f);
        // Over 0.5 s at rotation speed 1 the wheel turns about speed × 0.5 degrees, within 0.3.
        Assert.InRange(Quaternion.Angle(rotation, wheel.localRotation), rb.linearVelocity.magnitude * 0.5f - 0.3f, rb.linearVelocity.magnitude * 0.5f + 0.3f);
        // The spinner turns about 10 degrees in 0.5 s, whatever the car does.
        Assert.InRange(Quaternion.Angle(spinnerRotation, spinner.rotation), 9.5f, 10.5f);

        // In the air the front wheel drops to its full travel below where it rests.
        Launch(20f);
        Host.Run(0.5f);
        Assert.InRange(wheel.localPosition.y, -0.21f, -0.15f);
    }

    [Fact]
    public void D7_HudShowsTheSpeedAndTheDriftCharge()
    {
        // Starts true so the check fails if the map callback never ran.
        bool shownAtLoad = true;
        // Read at map load, before the car spawns, so it captures the initial state of the success
        // wheel.
        mapObjects.Add(() => shownAtLoad = GameObject.Find("UI").transform.Find("Boost_Wheel_Success").gameObject.activeSelf);
        Drive();
        Assert.False(shownAtLoad);
        Accelerate(1f);
        // 9.8 m/s forward shows as 20.
        Assert.Equal("20", GameObject.Find("Speed").GetComponent<TMPro.TMP_Text>().text);

        // The success wheel is looked up from its UI parent because Find skips inactive objects.
        Image gauge = GameObject.Find("Boost_Gauge").GetComponent<Image>(), success = GameObject.Find("UI").transform.Find("Boost_Wheel_Success").GetComponent<Image>();
        Transform wheel = GameObject.Find("Boost_Wheel").transform;
        // Gauge position at rest, to show the charge moves it and the release restores it.
        Vector2 rest = gauge.rectTransform.anchoredPosition;
        Move(1, 1);
        Host.Press("Brake");
        Host.Run(0.9f);
        // 0.88 s charged of the 1.5 s that fill the gauge's three quarters.
        Assert.Equal(0.44f, gauge.fillAmount, 3);
        // Charging moves the gauge and rotates the boost wheel.
        Assert.NotEqual(rest, gauge.rectTransform.anchoredPosition);
        Assert.NotEqual(Quaternion.identity, wheel.rotation);
        // Not yet past the overcharge point, so the success wheel stays hidden.
        Assert.False(success.gameObject.activeSelf);

        // Overcharged past 1.3 s, the success wheel blinks every 0.3 s.
        Host.Run(0.5f);
        var blinks = new HashSet<bool>();
        // Over 36 frames the success wheel is seen both shown and hidden, proving it blinks.
        for (int frame = 0; frame < 36; frame++) { Host.Step(); blinks.Add(success.gameObject.activeSelf); }
        Assert.Equal(2, blinks.Count);

        Host.Release("Brake");
        Host.Run(0.2f);
        // Releasing hides the success wheel and returns the gauge to its rest spot.
        Assert.False(success.gameObject.activeSelf);
        Assert.Equal(rest, gauge.rectTransform.anchoredPosition);
    }

    /// <summary>
    /// Reads an FMOD event parameter through its out argument.
    /// </summary>
    static float Param(StudioEventEmitter emitter, string name) { emitter.EventInstance.getParameterByName(name, out float value); return value; }
    static int Timeline(StudioEventEmitter emitter) { emitter.EventInstance.getTimelinePosition(out int position); return position; }

    [Fact]
    public void D8_EngineStatesDriftAndLandingReachTheirSounds()
    {
        Drive();
        // The engine and drift emitters are private fields of CarAudio.
        StudioEventEmitter engine = car.GetComponent<CarAudio>().Get<StudioEventEmitter>("emitter"), drift = car.GetComponent<CarAudio>().Get<StudioEventEmitter>("driftEmitter");
        Accelerate(1f);
        // Accelerating puts the engine event at this timeline position with Accelerate set to 1.
        Assert.Equal(13600, Timeline(engine));
        Assert.Equal(1f, Param(engine, "Accelerate"));
        Assert.InRange(Param(engine, "RPM"), 800f, 801f);

        Move(1, 1);
        Host.Press("Brake");
        Host.Run(0.5f);
        // Drift sound plays while the drift is held.
        Assert.True(drift.IsPlaying());
        Host.Release("Brake");
        Move(0, 0);
        Host.Step();
        // One step after release, the engine jumps to another timeline position and Accelerate
        // drops to 0.
        Assert.Equal(45711, Timeline(engine));
        Assert.Equal(0f, Param(engine, "Accelerate"));
        Host.Run(0.3f);
        Assert.False(drift.IsPlaying());
        Host.Run(1f);
        // After another second without input, the engine settles at yet another position.
        Assert.Equal(1000, Timeline(engine));

        // Counted before the jump so the check below needs a new Landing one-shot.
        int landings = RuntimeManager.Played.Count(path => path == "event:/Landing");
        Launch(10f);
        Host.Run(0.3f);
        StepUntil(car.IsGrounded);
        Assert.True(RuntimeManager.Played.Count(path => path == "event:/Landing") > landings);
    }

    [Fact]
    public void D8_VolumeSettingsReachTheCarEngineAndTheMapMusic()
    {
        Drive();
        StudioEventEmitter engine = car.GetComponent<CarAudio>().Get<StudioEventEmitter>("emitter");
        // The first Music-tagged object in the map holds the music emitter.
        StudioEventEmitter music = GameObject.FindGameObjectsWithTag("Music")[0].GetComponent<StudioEventEmitter>();
        SingletonSettings.Instance.SetGameplaySound(0.6f);
        SingletonSettings.Instance.SetMusicVolume(0.3f);
        // One step lets the new settings reach the emitters.
        Host.Step();

        engine.EventInstance.getVolume(out float gameplay);
        music.EventInstance.getVolume(out float musicVolume);
        Assert.Equal((0.6f, 0.3f), (gameplay, musicVolume));
    }

    /// <summary>
    /// After map load, holds the placed rig's cameras in hierarchy order Camera0 to Camera3.
    /// </summary>
    CinemachineCamera[] cams;
    CinemachineBrain brain;
    /// <summary>
    /// The camera the brain is currently showing.
    /// </summary>
    CinemachineCamera Live => brain.ActiveVirtualCamera;

    // The map's camera rig: grounded (orbital), airborne (opposite follow), free look and start cameras, and the brain.
    GameObject CameraRig(bool v3 = true)
    {
        GameObject rig = Host.MakePrefab("CameraRig");
        rig.AddComponent<Animator>();
        cams = Enumerable.Range(0, 4).Select(i => rig.Child("Camera" + i, typeof(CinemachineCamera)).GetComponent<CinemachineCamera>()).ToArray();
        if (v3)
        {
            cams[0].gameObject.AddComponent<CinemachineOrbitalFollow>();
            cams[0].gameObject.AddComponent<CMGroundedBehevior>();
            cams[1].gameObject.AddComponent<OppositeCameraFollow>();
            cams[3].Priority = 10;
            rig.AddComponent<CMSwapCameraBaseV3>().Set("cameraList", cams);
        }
        else
        {
            cams[2].gameObject.AddComponent<CMRetro>();
            rig.AddComponent<CMSwapCameraBase>().Set("cameraList", cams.Take(2).ToArray()).Set("retro", cams[2]);
        }
        rig.Child("Main Camera", typeof(Camera), typeof(CinemachineBrain));
        // Only the copy goes into the map, so cams and brain are replaced by the placed rig's
        // parts.
        mapObjects.Add(() =>
        {
            GameObject placed = Object.Instantiate(rig);
            cams = placed.GetComponentsInChildren<CinemachineCamera>();
            brain = placed.GetComponentInChildren<CinemachineBrain>();
        });
        return rig;
    }

    [Fact]
    public void D9_RigSwitchesCamerasAsTheCarIsGroundedAirborneOrRespawning()
    {
        CameraRig();
        CinemachineCamera start = null;
        // Captures the live camera at load, before the car exists.
        mapObjects.Add(() => start = Live);
        // Off the map the car is put back 1 m above the track line, which runs 3 m above this ground.
        mapObjects.Add(() => Block("Default", new Vector3(0, 0.5f, 12), new Vector3(20, 1, 1), "OutMap"));
        // Raises the track line to 3 m, so a respawn drops the car from 4 m.
        mapObjects.Add(() => GameObject.Find("Track").transform.position = Vector3.up * 3);
        Drive();
        // The start camera is live at load, and the grounded camera takes over once the car
        // drives.
        Assert.Same(cams[3], start);
        Assert.Same(cams[0], Live);
        Assert.Same(car.transform, cams[0].Follow);

        Launch(20f);
        Host.Run(0.3f);
        Assert.Same(cams[1], Live);
        StepUntil(car.IsGrounded);
        Host.Step();
        Assert.Same(cams[0], Live);

        // A blend is set by hand, so the check below shows that the respawn cuts to the grounded
        // camera with no blend.
        brain.ActiveBlend = new CinemachineBlend();
        Accelerate(0.5f);
        // Driving forward reaches the OutMap block at z 12.
        StepUntil(() => car.isRespawning);
        Host.Run(0.2f);
        // The car is airborne right after the respawn, yet the grounded camera stays live.
        Assert.False(car.IsGrounded());
        Assert.Null(brain.ActiveBlend);
        Assert.Same(cams[0], Live);
    }

    [Fact]
    public void D9_HeldLookFreesTheCameraAndBoostsTriggerTheRigAnimations()
    {
        GameObject rig = CameraRig();
        Drive();
        Host.Press("look");
        // Holding look for 0.9 s is not enough; by 1.2 s the free-look camera is live.
        Host.Run(0.9f);
        Assert.Same(cams[0], Live);
        Host.Run(0.3f);
        Assert.Same(cams[2], Live);
        // The free-look camera starts where the grounded camera is.
        Assert.Equal(cams[0].transform.position, cams[2].transform.position);
        Host.Release("look");
        // Releasing uses the same delay before the grounded camera comes back.
        Host.Run(0.9f);
        Assert.Same(cams[2], Live);
        Host.Run(0.3f);
        Assert.Same(cams[0], Live);

        Accelerate(1.5f);
        Move(1, 1);
        Host.Press("Brake");
        // A 1.3 s charge, then release, fires the rig's Zoom trigger.
        Host.Run(1.3f);
        Host.Release("Brake");
        Host.Run(0.2f);
        Animator rigAnimator = Object.FindAnyObjectByType<CMSwapCameraBaseV3>().GetComponent<Animator>();
        Assert.Contains("Zoom", Host.AnimatorTriggers(rigAnimator));
        Assert.False(car.isDriftdrifting.Value);

        // A flip landed gives the landing boost, which the rig shows.
        Launch(35f);
        Move(0, 1);
        Host.Run(0.5f);
        StepUntil(car.IsGrounded);
        Host.Run(0.3f);
        Assert.Contains("Atterisage", Host.AnimatorTriggers(rigAnimator));
    }

    [Fact]
    public void D9_SpeedAndReverseCamerasFollowTheCar()
    {
        CameraRig(v3: false);
        Drive();
        // The second camera is live at rest, the first once moving, and the retro camera when
        // reversing.
        Assert.Same(cams[1], Live);
        Accelerate(1f);
        Assert.Same(cams[0], Live);
        Move(0.3f, -0.7f); // reversing while steering
        Host.Run(1.5f);
        Assert.Same(cams[2], Live);
        Assert.Same(car.transform, cams[2].Follow);
    }

    // Reversing, the facing follower stays behind the car's nose while the others follow its travel.
    [Fact]
    public void D9_FollowersTrackTheCarsFacingAndTravel()
    {
        CameraRig();
        // A facing follower is added to the prefab as a child camera whose target is the car's
        // root.
        Prefab.Child("FollowCamera", typeof(Camera), typeof(CameraFollow)).GetComponent<CameraFollow>().Set("target", Prefab.transform);
        // The look target is placed from the body's velocity.
        Prefab.AddComponent<VelocityLookTarget>().Set("rb", Prefab.GetComponent<Rigidbody>()).Set("lookTarget", Prefab.Child("LookTarget").transform);
        Drive();
        Move(0, -1);
        // Two seconds of reverse make facing and travel point opposite ways.
        Host.Run(2f);

        Vector3 position = car.transform.position, travel = rb.linearVelocity.normalized;
        OppositeCameraFollow opposite = cams[1].GetComponent<OppositeCameraFollow>();
        Transform facing = car.transform.Find("FollowCamera"), look = car.transform.Find("LookTarget");
        Assert.True(car.GetComponent<CameraAsgnier>().hasAssignedCamera);
        Assert.Same(car.transform, opposite.target);
        // The opposite follower sits more than 1 m behind the direction of travel and more than 1
        // m above the car.
        Assert.True(Vector3.Dot(opposite.transform.position - position, travel) < -1f && opposite.transform.position.y > position.y + 1f);
        // It looks straight at the car.
        Assert.True(Vector3.Dot(opposite.transform.forward, (position - opposite.transform.position).normalized) > 0.99f);
        // The facing follower stays more than 1 m behind the car's nose, so it ends up ahead of
        // the travel.
        Assert.True(Vector3.Dot(facing.position - position, car.transform.forward) < -1f);
        // The look target leads the car by 4 to 5.5 m along its travel.
        Assert.InRange(Vector3.Dot(look.position - position, travel), 4f, 5.5f);
    }

    [Fact]
    public void D10_DriftLaysASkidTrailAndSparksThatTurnBlue()
    {
        // One key per spark colour, mapped below to its own prefab.
        FX_Key yellow = ScriptableObject.CreateInstance<FX_Key>(), blue = ScriptableObject.CreateInstance<FX_Key>();
        GameObject trailPrefab = Host.MakePrefab("TireTrail");
        // Trails live 0.5 s after they stop, which the end of the test waits out.
        trailPrefab.AddComponent<TrailRenderer>().time = 0.5f;
        FX_Library library = ScriptableObject.CreateInstance<FX_Library>();
        foreach (FX_Key key in new[] { yellow, blue })
        {
            GameObject spark = Host.MakePrefab("Spark");
            spark.AddComponent<VisualEffect>();
            // Each entry prewarms one spark instance, so both exist before the drift.
            library.entries.Add(new FX_Entry { key = key, prefab = spark.AddComponent<VisualEffectInstance>(), preWarmCount = 1 });
        }
        GameObject manager = Host.MakePrefab("FX_Manager");
        manager.AddComponent<FX_Manager>().Set("library", library);
        mapObjects.Add(() => Object.Instantiate(manager));
        // The third wheel mesh carries the TireDrag, fed through private fields.
        Transform wheel = Prefab.GetComponent<CarController>().wheelMesh[2];
        wheel.gameObject.AddComponent<TireDrag>().Set("tireDragPrefab", trailPrefab).Set("pitch", wheel).Set("VFXPitch", wheel)
            .Set("carController", Prefab.GetComponent<CarController>()).Set("groundMask", (LayerMask)LayerMask.GetMask("Ground"))
            .Set("fxYellowSparkKey", yellow).Set("fxBlueSparkKey", blue);
        Drive();
        Accelerate(1.5f);
        Move(1, 1);
        Host.Press("Brake");
        Host.Run(0.5f);

        TrailRenderer trail = Object.FindAnyObjectByType<TrailRenderer>();
        Assert.True(trail.emitting);
        // The trail is laid at ground height.
        Assert.InRange(trail.transform.position.y, 0f, 0.05f);
        // At 0.5 s into the drift only yellow sparks play; at 1.5 s only blue.
        Assert.Equal(new[] { yellow }, Sparks());
        Host.Run(1f);
        Assert.Equal(new[] { blue }, Sparks());

        Host.Release("Brake");
        Host.Run(0.2f);
        // Releasing stops the trail and all sparks.
        Assert.False(trail.emitting);
        Assert.Empty(Sparks());
        Host.Run(0.5f);
        // Unity's overloaded == reports the trail as destroyed once its 0.5 s lifetime has passed.
        Assert.True(trail == null);
    }

    /// <summary>
    /// Keys of the spark instances whose VisualEffect is playing.
    /// </summary>
    static FX_Key[] Sparks() => Object.FindObjectsByType<VisualEffectInstance>(FindObjectsSortMode.None)
        .Where(fx => Host.VfxPlaying(fx.GetComponent<VisualEffect>())).Select(fx => fx.key).ToArray();
}
