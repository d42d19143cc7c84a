using System.Collections.Generic;
using FMODUnity;
using Stubs;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Splines;
using UnityEngine.UI;
using UnityEngine.VFX;
using Unity.Netcode.Components;

/// <summary>
/// The objects the main menu and one map would hold in their Unity scenes, and the car prefab: only
/// what the solo time trial needs. Register() makes them the game's scenes ("MainMenu" is build
/// index 0, the map 1).
/// </summary>
public static class KartScenes
{
    /// <summary>
    /// Register adds the menu first, so this is the first scene (build index 0).
    /// </summary>
    public const string Menu = "MainMenu";
    public const string Map = "InGameTemp";

    public static GameObject CarPrefab;
    public static GameObject TimeTrialModePrefab;

    public static void Register()
    {
        // The scene makers read CarPrefab and TimeTrialModePrefab, so both are made before any
        // scene is registered.
        MakePrefabs();
        // Registration order sets the build index: the menu first (0), then the map (1).
        Host.RegisterScene(Menu, MakeMainMenu);
        Host.RegisterScene(Map, MakeMap);
    }

    /// <summary>
    /// Builds an FMOD event path: Sound("Drift") gives "event:/Drift".
    /// </summary>
    public static EventReference Sound(string name) => RuntimeManager.PathToEventReference("event:/" + name);

    static void MakePrefabs()
    {
        CarPrefab = MakeCarPrefab();
        TimeTrialModePrefab = Host.MakePrefab("TimeTrialMode");
    }

    /// <summary>The objects that persist across scenes, and the menu with its buttons.</summary>
    public static void MakeMainMenu()
    {
        new GameObject("NetworkManager", typeof(NetworkManager), typeof(Unity.Netcode.Transports.UTP.UnityTransport));

        GameObject gamemode = new GameObject("GamemodeManager", typeof(NetworkObject), typeof(GamemodeManager));
        gamemode.GetComponent<GamemodeManager>()
            .Set("timeTrialModePrefab", TimeTrialModePrefab)
            .Set("victorySound", Sound("Victory"));

        // One entry, skin 0, for the single player of the solo mode.
        new GameObject("LobbyManager", typeof(LobbyManager)).GetComponent<LobbyManager>().playerSkin = new List<int> { 0 };
        new GameObject("SingletonSettings", typeof(SingletonSettings));
        // Objective ids "PlayTimeAttack" and "Drift", reached at amounts 1 and 3.
        new GameObject("AchievementManager", typeof(AchievementManager)).GetComponent<AchievementManager>()
            .Set("achievements", new List<Achievement> { MakeAchievement("Time trial", "PlayTimeAttack", 1), MakeAchievement("Drifter", "Drift", 3) });
        new GameObject("NetworkStartUI", typeof(NetworkStartUI));

        GameObject menu = new GameObject("Menu", typeof(Canvas), typeof(MainMenuScriptUtility), typeof(MenuSelectionButtons));
        MenuSelectionButtons buttons = menu.GetComponent<MenuSelectionButtons>();
        buttons.modeSelection = menu.Child("ModeSelection");
        buttons.mapSelection = menu.Child("MapSelection");
        Button timeTrial = buttons.modeSelection.Child("TimeTrial", typeof(Image), typeof(Button)).GetComponent<Button>();
        timeTrial.onClick.AddListener(buttons.LoadCourseContreLaMontre);
        Button survival = buttons.modeSelection.Child("Survival", typeof(Image), typeof(Button)).GetComponent<Button>();
        survival.onClick.AddListener(buttons.LoadSurvivantSolo);
        Button race = buttons.modeSelection.Child("Race", typeof(Image), typeof(Button)).GetComponent<Button>();
        race.onClick.AddListener(buttons.LoadRaceVersus);
        // The button is named after the map and passes that same name, the scene name registered
        // in Register.
        Button map = buttons.mapSelection.Child(Map, typeof(Image), typeof(Button)).GetComponent<Button>();
        map.onClick.AddListener(() => buttons.SetMapName(Map));
        Button start = buttons.mapSelection.Child("Start", typeof(Image), typeof(Button)).GetComponent<Button>();
        start.onClick.AddListener(buttons.StartGame);
    }

    public static Achievement MakeAchievement(string name, string objectiveId, int requiredAmount)
    {
        Achievement achievement = ScriptableObject.CreateInstance<Achievement>();
        // The one name serves as id, display name and description.
        achievement.achievementId = name;
        achievement.achievementName = name;
        achievement.description = name;
        achievement.objective = new Achievement_Objectives { objectiveID = objectiveId, requiredAmount = requiredAmount };
        return achievement;
    }

    /// <summary>
    /// A straight track on flat ground along +z: the spawn point at z 0, a checkpoint at z 40 and
    /// the finish line ("Arrival") at z 80, with the HUD and the end menu.
    /// </summary>
    public static void MakeMap()
    {
        GameObject ground = new GameObject("Ground", typeof(BoxCollider));
        // This layer name must match the mask given to CarController.groundLayer in MakeCarPrefab.
        ground.layer = LayerMask.NameToLayer("Ground");
        // A 100 x 1 x 300 box centred at y -0.5, z 50: its top face lies at y 0, and it spans z
        // -100 to 200, past the spawn (0) and the finish (80).
        ground.GetComponent<BoxCollider>().size = new Vector3(100, 1, 300);
        ground.transform.position = new Vector3(0, -0.5f, 50);

        GameObject track = new GameObject("Track", typeof(SplineContainer));
        // The spline runs from z -10 to z 90, 10 m beyond the spawn and the finish line.
        track.GetComponent<SplineContainer>().Spline.Add(new BezierKnot(new Vector3(0, 0, -10)));
        track.GetComponent<SplineContainer>().Spline.Add(new BezierKnot(new Vector3(0, 0, 90)));

        new GameObject("GameData", typeof(NetworkObject), typeof(GameData));
        new GameObject("LeStarterInGame", typeof(LeStarterInGame));
        new GameObject("DeathCondition", typeof(DeathCondition));
        GameObject music = new GameObject("Music", typeof(StudioEventEmitter));
        music.tag = "Music";
        music.GetComponent<StudioEventEmitter>().EventReference = Sound("Music");
        music.GetComponent<StudioEventEmitter>().PlayEvent = EmitterGameEvent.ObjectStart;

        GameObject spawn = new GameObject("Spawn");
        GameObject spawner = new GameObject("CharacterSpawner", typeof(NetworkObject), typeof(CharacterSpawner));
        spawner.GetComponent<CharacterSpawner>().prefabJoueur = CarPrefab;
        // A single spawn point, at the origin.
        spawner.GetComponent<CharacterSpawner>().pointsDeSpawn = new[] { spawn.transform };

        GameObject finishLine = MakeFinishLine(new Vector3(0, 0, 80));
        // The checkpoint reuses TriggerFinishLine, pointed at the finish line it leads to.
        GameObject checkpoint = new GameObject("Checkpoint", typeof(BoxCollider), typeof(VisualEffect), typeof(TriggerFinishLine));
        // Same height and trigger size as the finish line, so it spans x -10 to 10 and y -1 to 3.
        checkpoint.transform.position = new Vector3(0, 1, 40);
        checkpoint.GetComponent<BoxCollider>().isTrigger = true;
        checkpoint.GetComponent<BoxCollider>().size = new Vector3(20, 4, 1);
        checkpoint.GetComponent<TriggerFinishLine>()
            .Set("finishLine", finishLine)
            .Set("checkpointEffect", checkpoint.GetComponent<VisualEffect>());

        MakeHud();
        MakeEndMenu();
    }

    static GameObject MakeFinishLine(Vector3 position)
    {
        GameObject line = new GameObject("FinishLine", typeof(BoxCollider), typeof(NetworkObject), typeof(FinishLevel));
        line.tag = "Arrival";
        // Raised 1 m so the 4 m high trigger spans y -1 to 3 across the ground top at y 0.
        line.transform.position = position + Vector3.up;
        line.GetComponent<BoxCollider>().isTrigger = true;
        line.GetComponent<BoxCollider>().size = new Vector3(20, 4, 1);
        // The limits sit at the trigger's edges, half of its 20 m width on each side.
        line.Child("RightLimit", new Vector3(10, 0, 0));
        line.Child("LeftLimit", new Vector3(-10, 0, 0));
        GameObject banner = line.Child("Banner");
        foreach (string part in new[] { "Background", "Mask", "FinishText", "LeftBorder", "RightBorder", "TopScrollingPart", "BottomScrollingPart",
            "TopScrollingPart2", "BottomScrollingPart2", "TopScrollingPart3", "BottomScrollingPart3" })
        {
            banner.Child(part, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().size = new Vector2(4, 1);
        }
        return line;
    }

    /// <summary>The "UI" canvas: speedometer with its countdown animator, timer, HP and boost gauges.</summary>
    public static void MakeHud()
    {
        GameObject ui = new GameObject("UI", typeof(Canvas));
        GameObject speedometer = ui.Child("Speedometer", typeof(Animator), typeof(Speedometer), typeof(AnimatorEventGameUI));
        GameObject speed = ui.Child("Speed", typeof(TextMeshProUGUI));
        speedometer.GetComponent<Speedometer>().Set("speedText", speed.GetComponent<TextMeshProUGUI>());
        speedometer.GetComponent<AnimatorEventGameUI>()
            .Set("countdownNumber", Sound("CountdownNumber"))
            .Set("countdownGo", Sound("CountdownGo"));
        ui.Child("Timer", typeof(TextMeshProUGUI), typeof(Timer));
        foreach (string gauge in new[] { "HP_Gauge_BG", "HP_Gauge", "Speedo_Base", "Boost_Gauge", "Boost_Wheel", "Boost_Text",
            "Boost_Text_Success", "Boost_Text_Failure", "Boost_Wheel_Success", "Boost_Wheel_Failure" })
        {
            ui.Child(gauge, typeof(Image));
        }
        ui.Child("PlayerHP", typeof(PlayerHP));
        ui.Child("BoosterUI", typeof(BoosterUI));
        ui.Child("NitroVFX", typeof(NitroVFX));

        // The loading screen holds both its own canvas and the HUD canvas, linked here.
        GameObject loading = new GameObject("LoadingScreen", typeof(Canvas), typeof(LoaddingScreenManager));
        loading.GetComponent<LoaddingScreenManager>().LoadingCanvas = loading.GetComponent<Canvas>();
        loading.GetComponent<LoaddingScreenManager>().BaseCanvas = ui.GetComponent<Canvas>();
    }

    /// <summary>"EndMenu": the time, the new record label, the rank image and the buttons.</summary>
    static void MakeEndMenu()
    {
        GameObject endMenu = new GameObject("EndMenu", typeof(Canvas), typeof(NetworkObject), typeof(EndOfLevelScreen));
        GameObject wait = endMenu.Child("Wait");
        GameObject time = wait.Child("Text_Time", typeof(TextMeshProUGUI));
        time.Child("New_Record", typeof(Image));
        GameObject buttons = wait.Child("Buttons");
        buttons.Child("Continue", typeof(Image), typeof(Button));
        GameObject rank = wait.Child("Rank", typeof(Image));

        // Ranks S to D: under 15 s is S, under 20 s A, and so on.
        List<Sprite> rankImages = new List<Sprite>();
        // Five sprites against the four limits in timeRankSToZ, in the same order from S down.
        foreach (string letter in new[] { "S", "A", "B", "C", "D" })
        {
            // Blank 1 x 1 sprites; only the name tells the ranks apart.
            Sprite sprite = Sprite.Create(new Texture2D(1, 1, TextureFormat.RGBA32, false), new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = letter;
            rankImages.Add(sprite);
        }
        GameObject card = Host.MakePrefab("AchievementCard");
        card.AddComponent<Image>();
        card.AddComponent<Button>();
        card.AddComponent<OnHoverAchievement>();
        card.Child("Title", typeof(TextMeshProUGUI));
        card.Child("Description", typeof(TextMeshProUGUI));

        endMenu.GetComponent<EndOfLevelScreen>()
            .Set("playerRankVisual", rank)
            .Set("timeRankSToZ", new List<float> { 15, 20, 30, 60 })
            .Set("rankImages", rankImages)
            .Set("achievementPreviewPrefab", card)
            .Set("achievementPos", endMenu.Child("Achievements").transform);
    }

    /// <summary>
    /// The car prefab: body collider and rigidbody (kinematic until the countdown ends), the
    /// controller and its scripts disabled until then, four wheels with their ray points.
    /// </summary>
    static GameObject MakeCarPrefab()
    {
        GameObject car = Host.MakePrefab("Car");
        car.tag = "Player";
        BoxCollider body = car.AddComponent<BoxCollider>();
        body.size = new Vector3(1.2f, 0.6f, 2f);
        Rigidbody rb = car.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        car.AddComponent<NetworkObject>();
        Animator animator = car.AddComponent<Animator>();
        car.AddComponent<NetworkAnimator>().Animator = animator;
        car.AddComponent<StudioListener>().enabled = false;
        car.AddComponent<CameraAsgnier>().enabled = false;
        StudioEventEmitter engine = car.AddComponent<StudioEventEmitter>();
        engine.EventReference = Sound("Engine");
        engine.PlayEvent = EmitterGameEvent.ObjectStart;
        // Unlike the engine emitter, this one has no PlayEvent set, so it does not start with the
        // object.
        StudioEventEmitter drift = car.AddComponent<StudioEventEmitter>();
        drift.EventReference = Sound("Drift");

        // One material shared by the four wheels and the body.
        Material paint = new Material(Shader.Find("Kart/Skin"));
        Transform[] wheels = new Transform[4];
        Transform[] rays = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            // i 0 and 1 at z 0.8, i 2 and 3 at z -0.8; even i at x -0.5, odd at x 0.5. For
            // example, i 3 gives (0.5, 0, -0.8).
            Vector3 corner = new Vector3(i % 2 == 0 ? -0.5f : 0.5f, 0f, i < 2 ? 0.8f : -0.8f);
            wheels[i] = car.Child("Wheel" + i, corner, typeof(MeshRenderer)).transform;
            wheels[i].GetComponent<MeshRenderer>().sharedMaterial = paint;
            // Each ray point sits 0.5 m above its wheel.
            rays[i] = car.Child("WheelRay" + i, corner + Vector3.up * 0.5f).transform;
        }
        car.Child("Body", typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = paint;

        CarController controller = car.AddComponent<CarController>();
        // Like the other car scripts here, it stays off until the countdown ends.
        controller.enabled = false;
        controller.groundLayer = LayerMask.GetMask("Ground");
        controller.wheelMesh = wheels;
        controller.wheelRaycastPos = rays;
        controller.sound = Sound("Landing");
        controller.maxSpeed = 20f;
        controller.Set("acceleration", 10f);

        CarData data = car.AddComponent<CarData>();
        data.hpMax = 6;
        // The suspension rays reach 1 m down; the wheel meshes rest where they were placed.
        SuspensionScript suspension = car.AddComponent<SuspensionScript>();
        suspension.enabled = false;
        suspension.Set("suspensionAvant", 1f).Set("suspensionArriere", 1f)
            .Set("rouedeconmeshdeconAvant", -0.8f).Set("rouedeconmeshdeconArriere", -0.8f);
        car.AddComponent<SetSkin>().Set("skinTex", new[] { new Texture2D(1, 1, TextureFormat.RGBA32, false) });

        CarSounds sounds = ScriptableObject.CreateInstance<CarSounds>();
        // Only the engine sound is listed; the drift sound goes in through driftSound below.
        sounds.eventReferences = new List<SoundData> { new SoundData { soundName = "Engine", soundEvent = Sound("Engine") } };
        CarAudio audio = car.AddComponent<CarAudio>();
        audio.enabled = false;
        audio.Set("sounds", sounds)
            .Set("listener", car.GetComponent<StudioListener>())
            .Set("emitter", engine)
            .Set("driftEmitter", drift)
            .Set("driftSound", Sound("Drift"));
        return car;
    }
}
