/*
 * Plays time trials and a two-client networked race end to end on the stub host: laps, banner,
 * timers, placement, end screens, minimap, falls, pause and tab list. The constructor registers
 * the menu and map scenes so that per-test menuExtra and mapExtra actions run after the base scene
 * is built. Helpers such as BestTimeLabels, OutMapAt and StartRace fill those actions before any
 * scene loads. StartRace chains RaceEndInMap in front of them, swaps race prefabs into
 * GamemodeManager, starts a host plus client 1 and loads the map through the network scene
 * manager. DriveUntil and MoveBy advance frames by input or by teleporting. Logged captures
 * console output so tests can assert that no exception was printed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FMODUnity;
using Steamworks;
using Stubs;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Splines;
using UnityEngine.UI;
using UnityEngine.VFX;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Jobs R1-R8: race and time trial.</summary>
public class RaceTests : GameTest
{
    /// <summary>
    /// Null unless a test sets them, so ?.Invoke builds the plain scenes. They must be assigned
    /// before the scene loads to take effect.
    /// </summary>
    Action menuExtra, mapExtra; // more content of the menu and map scene files, per test

    public RaceTests()
    {
        // Host state is cleared before the scenes and prefabs below are registered.
        Host.Reset();
        Host.RegisterScene(KartScenes.Menu, () => { KartScenes.MakeMainMenu(); menuExtra?.Invoke(); });
        Host.RegisterScene(KartScenes.Map, () => { KartScenes.MakeMap(); mapExtra?.Invoke(); });
        KartScenes.Register(); // the prefabs; the scenes above come first
    }

    /// <summary>
    /// BestTimeLabels writes this file, and the menu preview in R5 reads the new record back from
    /// it.
    /// </summary>
    string SavePath => Path.Combine(dataPath, "Save", "Save.json");
    static T Any<T>() where T : Object => Object.FindAnyObjectByType<T>();
    /// <summary>
    /// Returns null for a missing object instead of throwing, so Assert.Null(Find("UI")) can check
    /// that something is hidden.
    /// </summary>
    static Transform Find(string path) => GameObject.Find(path)?.transform;
    static string Text(string path) => Find(path).GetComponent<TMP_Text>().text;

    // What the console shows while the game does leave.
    static string Logged(Action leave)
    {
        // Restored in finally so a throwing action does not leave the console redirected for later
        // tests.
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { leave(); } finally { Console.SetOut(console); }
        return log.ToString();
    }

    // Save.json; menu: best-time previews (one per map); map HUD: personal best and lap labels.
    void BestTimeLabels(string save)
    {
        // File.WriteAllText fails when the folder is missing, so the folder is created first.
        Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
        File.WriteAllText(SavePath, save);
        menuExtra = () =>
        {
            var times = new GameObject("BestTimes", typeof(LoadSavedBestTimes));
            // Two previews for two maps. With one stored time, P2 shows the dash placeholder.
            times.GetComponent<LoadSavedBestTimes>().Set("bestTimesPreview", new List<GameObject> { times.Child("P1"), times.Child("P2") });
            foreach (Transform preview in times.transform)
                preview.gameObject.Child("Text (TMP)", typeof(TextMeshProUGUI));
        };
        mapExtra = () =>
        {
            Find("UI").gameObject.Child("PersonalBest", typeof(TextMeshProUGUI), typeof(PersonalBest));
            Find("UI").gameObject.Child("LapCount", typeof(LapCountUI)).Child("LapText", typeof(TextMeshProUGUI));
        };
    }

    static string MenuPreview(string mode)
    {
        // One step after changing the mode lets the preview refresh before it is read.
        Any<LoadSavedBestTimes>().SetModeNameSelected(mode);
        Host.Step();
        return Text("BestTimes/P1/Text (TMP)");
    }

    static CarData StartTrial()
    {
        // StartSolo returns whether the trial started. PlayCountdown then runs the countdown so
        // the car can move.
        Assert.True(Program.StartSolo("TimeTrial"));
        Program.PlayCountdown();
        return Any<CarData>();
    }

    static void DriveUntil(Func<bool> done)
    {
        Host.SetAction("Move", new Vector2(0, 1));
        // The 1200-frame cap stops a condition that never comes true, and the Assert after the
        // loop reports that case.
        for (int frame = 0; frame < 60 * 20 && !done(); frame++)
            Host.Step();
        // The throttle is released before asserting, so a failing wait does not leave input held.
        Host.SetAction("Move", Vector2.zero);
        Assert.True(done());
    }

    static void MoveBy(Component car, float dz, int frames = 1)
    {
        for (int i = 0; i < frames; i++)
        {
            // Teleports along z and takes one 0.02 s step. MoveBy(car, 2f, 30) covers 60 m over 30
            // steps, while MoveBy(car, 60f) jumps in one.
            car.transform.position += new Vector3(0, 0, dz);
            Host.Step(0.02f); // a physics step each frame
        }
    }

    static readonly Texture2D miniMapTexture = new Texture2D(256, 128, TextureFormat.RGBA32, false);

    // Race mode: spline (from 35 m behind the start) with placement; child 0 gets the minimap.
    static GameObject RacePrefab()
    {
        var race = Host.MakePrefab("RaceMode");
        // The spline runs from z = -35 to z = 90, 125 m in all. R4 expects progress (z + 35) /
        // 125, so z = 20 gives 0.44.
        race.AddComponent<SplineContainer>().Spline.Add(new BezierKnot(new Vector3(0, 0, -35)));
        race.GetComponent<SplineContainer>().Spline.Add(new BezierKnot(new Vector3(0, 0, 90)));
        race.AddComponent<PlayerClassementTest>();
        var hud = race.Child("RaceHud");
        hud.Child("WrongWay", typeof(Animator), typeof(WrongWayAnimator));
        var place = hud.Child("Placement", typeof(Animator), typeof(UI_PrintPlayerClassement));
        // R4 expects only the Second row to be found at placement 1 and not at placement 0.
        place.GetComponent<UI_PrintPlayerClassement>().Set("animator", place.GetComponent<Animator>())
            .Set("placementUI", new List<GameObject> { place.Child("First"), place.Child("Second") });
        return race;
    }

    // Minimap: mask/content/image, then the local icon (cloned for the others).
    static GameObject MiniMapPrefab()
    {
        var map = Host.MakePrefab("MiniMap");
        map.AddComponent<RectTransform>();
        map.AddComponent<LobbyPlayerItem>();
        var content = map.Child("MiniMapMask").Child("MiniMapContent");
        var image = content.Child("MiniMapImage", typeof(RawImage));
        var icon = content.Child("MiniMapPlayer");
        icon.Child("Avatar", typeof(RawImage));
        // A scale of 0.5 halves the world-to-minimap offsets that R7 checks.
        map.AddComponent<updateMiniMap>().Set("miniMapImage", image).Set("miniMapPlayer", icon).Set("miniMapScale", 0.5f);
        return map;
    }

    // In the map: race results under EndMenu (a row per place) and a second spawn point.
    static void RaceEndInMap()
    {
        var endMenu = GameObject.Find("EndMenu");
        var results = endMenu.Child("RaceResults", typeof(Animator), typeof(EndOFLevelMultiRace));
        GameObject[] rows = { results.Child("First", typeof(LobbyPlayerItem)), results.Child("Second", typeof(LobbyPlayerItem)) };
        foreach (var row in rows)
            row.Child("Time").Child("Text", typeof(TextMeshProUGUI));
        results.Child("Buttons").Child("Continue", typeof(Image), typeof(Button));
        // The achievement prefab is taken from the EndOfLevelScreen already in the map, so both
        // end screens share it.
        results.GetComponent<EndOFLevelMultiRace>().Set("Score", rows).Set("m_animator", results.GetComponent<Animator>())
            .Set("achievementPreviewPrefab", endMenu.GetComponent<EndOfLevelScreen>().Get<GameObject>("achievementPreviewPrefab"))
            .Set("achievementPos", results.transform);
        var spawner = Any<CharacterSpawner>();
        // A second spawn point is added for client 1's car at (5, 0, 0). R7 relies on that car
        // staying there.
        spawner.pointsDeSpawn = new[] { spawner.pointsDeSpawn[0], new GameObject("Spawn2").transform };
        spawner.pointsDeSpawn[1].position = new Vector3(5, 0, 0);
    }

    // A race as the lobby starts it, with client 1; cars by owner. With clientProcess, the countdown ends on the local client's own process, not the server.
    CarData[] StartRace(ulong localClient = 0, bool clientProcess = false)
    {
        // The earlier mapExtra is captured so the race end UI is built first and the test's own
        // extras run after it.
        Action extra = mapExtra;
        mapExtra = () => { RaceEndInMap(); extra?.Invoke(); };
        SceneManager.LoadScene(KartScenes.Menu);
        Host.Step();
        // The prefabs are swapped on the GamemodeManager singleton after the menu load creates it,
        // and before the map is loaded.
        var modes = GamemodeManager.Instance.Set("raceModePrefab", RacePrefab()).Set("miniMapUI", MiniMapPrefab()).Set("miniMapTextures", new Texture[] { miniMapTexture });
        // One skin entry per player, for clients 0 and 1.
        LobbyManager.Instance.playerSkin = new List<int> { 0, 0 };
        modes.SetModeNameClientRpc("Race");
        modes.SetMapName(KartScenes.Map);
        // The host is client 0, and client 1 then connects to it.
        Assert.True(NetworkManager.Singleton.StartHost());
        Assert.True(Host.ConnectClient(1));
        Host.SetLocalClient(localClient);
        NetworkManager.Singleton.SceneManager.LoadScene(KartScenes.Map, LoadSceneMode.Single);
        // Waits at most 120 frames for the countdown to begin after the networked load.
        for (int frame = 0; frame < 120 && !Program.CountdownStarted(); frame++)
            Host.Step();
        // Switches to the client's own process before the countdown plays, so the countdown ends
        // there.
        if (clientProcess)
            Host.SetLocalClient(localClient, server: false);
        Program.PlayCountdown();
        // Sorted by owner, so index 0 is the host's car and index 1 is client 1's.
        return Object.FindObjectsByType<CarData>(FindObjectsSortMode.None).OrderBy(c => c.NetworkObject.OwnerClientId).ToArray();
    }

    [Fact]
    public void R1_CheckpointsUnlockTheLineThatCountsTheLap()
    {
        CarData car = StartTrial();
        var checkpoint = Any<TriggerFinishLine>();
        var line = Any<FinishLevel>();

        // Passing the checkpoint unlocks the line and sets the checkpoint effect's play rate to
        // 40.
        DriveUntil(() => checkpoint.alreadyPassed);
        Assert.True(line.GetCanPassFinalLine());
        Assert.Equal(40, checkpoint.GetComponent<VisualEffect>().playRate);

        // Crossing the unlocked line counts lap 1 and locks the line again.
        DriveUntil(() => car.haveFinishedLevel);
        Assert.Equal(1, car.lapCount);
        Assert.False(line.GetCanPassFinalLine());
        // The time trial's FinishLineBehavior:
        Assert.True(GameData.Instance.endMenu.activeSelf);
        Assert.False(car.GetComponent<CarController>().enabled);
    }

    [Fact]
    public void R2_BannerPlacedShownOnLastLapAndScrolls()
    {
        Assert.True(Program.StartSolo("TimeTrial"));
        var line = Any<FinishLevel>();
        Transform banner = line.transform.Find("Banner");
        Assert.False(banner.gameObject.activeSelf);
        Assert.Equal(new Vector3(0, 11, 80), banner.Find("Background").position);
        Assert.Equal(5f, banner.Find("Background").localScale.x, 3); // spans the 20 m line with a 4 m sprite

        CarData car = Any<CarData>();
        // With 3 laps, the banner shows only when lapCount is 2. The first call, before that, must
        // leave it hidden.
        GameData.Instance.totalLapCount = 3;
        line.SetCanPassFinalLine(true, car);
        Assert.False(banner.gameObject.activeSelf); // not the last lap
        car.lapCount = 2;
        line.SetCanPassFinalLine(true, car);
        Assert.True(banner.gameObject.activeSelf);

        // Top strips run right, bottom ones left; past RightLimit the first pair wraps behind the third.
        Host.Run(3f);
        Transform top = banner.Find("TopScrollingPart");
        Assert.InRange(top.position.x, -10f, 12.5f);
        // The top and bottom strips mirror each other, so their x positions sum to 0.
        Assert.Equal(0f, top.position.x + banner.Find("BottomScrollingPart").position.x, 3);
    }

    [Fact]
    public void R3_TimerLapAndBestTimeLabels()
    {
        // 83.456 s prints as 01:23.456, one minute and 23.456 s.
        BestTimeLabels("{\"levelBestTimes\":[83.456]}");
        SceneManager.LoadScene(KartScenes.Menu);
        Host.Step();
        Assert.Equal("01:23.456", MenuPreview("TimeTrial"));
        Assert.Equal("--.---.---", Text("BestTimes/P2/Text (TMP)")); // no time for map 2

        Assert.True(Program.StartSolo("TimeTrial"));
        Host.Step();
        // Before the countdown, the timer is zero and the lap label reads 1/1.
        Assert.Equal(("01:23.456", "00:00.000", "1/1"), (Text("PersonalBest"), Text("Timer"), Text("LapText")));

        Program.PlayCountdown();
        // 1.5 s after the countdown, the timer is past one second.
        Host.Run(1.5f);
        Assert.StartsWith("00:01.", Text("Timer"));
    }

    [Fact]
    public void R4_SplineProgressGivesPlacementAndWrongWay()
    {
        CarData[] cars = StartRace();
        CarData mine = cars[0], other = cars[1];
        var ranking = new GameObject("RaceManager").AddComponent<RaceManager>();
        ranking.players = cars.Select(c => new PlayerInfo(c.transform)).ToList();
        ranking.finish = Find("FinishLine");
        // Placements are zero-based (0 is first), while RaceManager ranks here read 1 for the
        // leader.
        int Rank(CarData car) => ranking.players.Single(p => p.playerTransform == car.transform).rank;

        // Backing up at 50 frames/s: a physics step each frame, so the progress falls each frame.
        var wrongWay = Find("WrongWay").GetComponent<Animator>();
        Host.SetAction("Move", new Vector2(0, -1));
        // 2.2 s at 0.02 s steps is 110 physics steps in reverse.
        Host.Run(2.2f, 0.02f);
        Assert.Contains("Start", Host.AnimatorTriggers(wrongWay));
        // Back to idle, so the Quit trigger seen next comes from driving forward again.
        wrongWay.Play("WrongWayIdle");
        DriveUntil(() => Host.AnimatorTriggers(wrongWay).Contains("Quit"));

        DriveUntil(() => mine.transform.position.z > 20);
        Host.Run(0.3f);
        // Progress follows (z + 35) / 125 along the spline, to 2 decimals.
        Assert.Equal((mine.transform.position.z + 35) / 125, mine.m_mapAdvencementPercentage, 2);
        Assert.Equal((0, 1, 1), (mine.m_placement, other.m_placement, Rank(mine)));
        Assert.Null(Find("Placement/Second"));

        // One 60 m jump must leave the other car in second place.
        MoveBy(other, 60f); // a jump is not progress
        Assert.Equal(1, other.m_placement);
        MoveBy(other, -60f);
        MoveBy(other, 2f, 30); // the other car overtakes
        Host.Run(0.3f);
        // After 60 m gained in 2 m steps, the other car leads and its rank is 1.
        Assert.Equal((1, 0, 1), (mine.m_placement, other.m_placement, Rank(other)));
        Assert.NotNull(Find("Placement/Second"));
        Assert.Contains("RacePositionChange", Host.AnimatorTriggers(Find("Placement").GetComponent<Animator>()));

        // Once the owned car is gone, the other still progresses and a placement HUD made then waits for an owned car.
        Object.Destroy(mine.gameObject);
        // This placement HUD is created after the owned car is gone, so it starts with no owned
        // car to show.
        Object.Instantiate(Find("Placement").gameObject);
        float progress = other.m_mapAdvencementPercentage;
        Assert.DoesNotContain("Exception", Logged(() => MoveBy(other, 2f, 10)));
        Assert.True(other.m_mapAdvencementPercentage > progress);
    }

    [Fact]
    public void R5_TimeTrialEndRankRecordRestartLeave()
    {
        BestTimeLabels("{\"levelBestTimes\":[99.5]}");
        CarData car = StartTrial();
        MoveBy(car, 40f); // the checkpoint, then the line at 12.375 s: a new best
        // Set between the two moves, so the finish records 12.375 s rather than the time actually
        // elapsed.
        car.timer = 12.375f;
        MoveBy(car, 40f);
        Host.Step();
        Assert.Equal("00:12.375", Text("EndMenu/Wait/Text_Time"));
        Assert.Equal("S", Find("EndMenu/Wait/Rank").GetComponent<Image>().sprite.name);
        // 12.375 s beats the saved 99.5 s, so the record badge shows.
        Assert.NotNull(Find("EndMenu/Wait/Text_Time/New_Record"));

        // After the restart, the HUD's personal best already shows the new time.
        Any<EndOfLevelScreen>().Restart();
        Host.Run(0.5f);
        Assert.Equal("00:12.375", Text("PersonalBest"));
        Assert.False(Any<CarData>().haveFinishedLevel);

        GameData.Instance.endMenu.GetComponent<EndOfLevelScreen>().LoadTitleScene(KartScenes.Menu);
        Host.Run(0.2f);
        Assert.Equal("00:12.375", MenuPreview("TimeTrial")); // from Save.json
    }

    [Fact]
    public void R6_RaceEndListsFinishersAndLeaves()
    {
        CarData[] cars = StartRace();
        CarData mine = cars[0], other = cars[1];
        GameData.Instance.totalLapCount = 1; // one lap
        var end = GameData.Instance.endMenu.GetComponentInChildren<EndOFLevelMultiRace>(true);
        // Reads the time text of the i-th result row under the race results.
        string Row(int i) => end.transform.GetChild(i).Find("Time").GetComponentInChildren<TMP_Text>().text;

        MoveBy(mine, 40f); // the checkpoint, then the line at 65.125 s
        mine.timer = 65.125f;
        MoveBy(mine, 40f);
        // The host's car finishes first, placement 0.
        Assert.Equal((true, 0), (mine.haveFinishedLevel, mine.m_placement));
        Assert.False(other.haveFinishedLevel);

        // Client 1's car crosses the line on its side at 70.25 s: its lap RPC reaches the server.
        other.timer = 70.25f;
        // SendMessage calls the method by name, standing in for client 1's lap RPC arriving at the
        // server.
        other.gameObject.SendMessage("SendInfoServerRpc", null);
        // The second finisher takes placement 1, and the end animator gets FinisherPlace 2.
        Assert.Equal((true, 1, 2), (other.haveFinishedLevel, other.m_placement, end.GetComponent<Animator>().GetInteger("FinisherPlace")));
        // 65.125 s prints as 01:05.125 and 70.25 s as 01:10.250.
        Assert.Equal(("01:05.125", "01:10.250"), (Row(0), Row(1)));

        Assert.DoesNotContain("Exception", Logged(() => { end.LoadTitleScene(KartScenes.Menu); Host.Run(0.2f); }));
        Assert.Equal(KartScenes.Menu, SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void R6_OnTheSecondClientsOwnProcessTheCarsStartTheLineHidesItsBannerAndCarsCanGo()
    {
        CarData[] cars = StartRace(localClient: 1, clientProcess: true);
        // On the client's process, every car is drivable and not kinematic once the countdown
        // ends.
        Assert.All(cars, c => Assert.True(c.GetComponent<CarController>().enabled && !c.GetComponent<Rigidbody>().isKinematic));
        Assert.True(GameData.Instance.allPlayersIsConnected);

        // A finish line that starts there hides its banner and scores both cars.
        Find("FinishLine").Find("Banner").gameObject.SetActive(true);
        // The clone adds one score entry per car, two in all.
        int scores = GameData.Instance.playersData.Count;
        GameObject line = Object.Instantiate(Find("FinishLine").gameObject);
        string log = Logged(() =>
        {
            Host.Run(0.1f);
            Object.Destroy(cars[0].gameObject); // the host's car goes on this process, as at a scene unload
            Host.Run(0.1f);
        });
        Assert.False(line.transform.Find("Banner").gameObject.activeSelf);
        Assert.Equal(scores + 2, GameData.Instance.playersData.Count);
        Assert.DoesNotContain("Exception", log);
        Assert.DoesNotContain("despawn", log);
    }

    [Fact]
    public void R7_MinimapAndMarkersFollowCars()
    {
        CarData[] cars = StartRace();
        CarData mine = cars[0], other = cars[1];
        Transform content = Find("RaceHud/MiniMap(Clone)/MiniMapMask/MiniMapContent");
        var image = content.Find("MiniMapImage").GetComponent<RawImage>();
        // The minimap image uses the texture, sized 256 by 128 to match it.
        Assert.Equal((miniMapTexture, new Vector2(256, 128)), (image.texture, image.rectTransform.sizeDelta));

        // A camera tagged MainCamera on the host's car gives PlayerPosUi a view to place markers
        // from.
        mine.gameObject.Child("Main Camera", new Vector3(0, 2, -6), typeof(Camera)).tag = "MainCamera";
        var radar = new GameObject("Radar", typeof(RectTransform)).GetComponent<RectTransform>();
        radar.sizeDelta = new Vector2(800, 400);
        var marker = Host.MakePrefab("Marker");
        marker.AddComponent<RectTransform>();
        new GameObject("PlayerPosUi", typeof(PlayerPosUi)).GetComponent<PlayerPosUi>().Set("radarArea", radar).Set("playerIconPrefab", marker);

        MoveBy(mine, 40f); // to (0, 40) from (0, 0); the other car stays at (5, 0)
        // Map 0: (z - 570, 770 - x) at the prefab's scale 0.5.
        Assert.Equal(new Vector2(-265, 385), (Vector2)content.GetChild(1).localPosition);
        // Child 1 is the host's car at (0, 40): (40 - 570) * 0.5 = -265 and 770 * 0.5 = 385. The
        // other car at (5, 0) gives (0 - 570) * 0.5 = -285 and (770 - 5) * 0.5 = 382.5.
        Assert.Equal(new Vector2(-285, 382.5f), (Vector2)content.GetChild(2).localPosition);
        var icon = radar.GetChild(0).GetComponent<RectTransform>();
        Assert.True(icon.gameObject.activeSelf); // behind: on the bottom edge, smaller with distance
        // The marker for the car behind sits at y = -170 in the 800 by 400 radar.
        Assert.Equal(-170f, icon.anchoredPosition.y, 2);
        Assert.Equal(0.918f, icon.localScale.x, 3); // 40.31 m of 100: 1.2 - 0.7 * 0.4031

        // A car that joins later moves no other car's icon, and the icon of a car that leaves goes.
        Assert.True(Host.ConnectClient(2));
        // Client 2's car spawns at (-5, 0, 0) as that client's player object.
        Object.Instantiate(KartScenes.CarPrefab, new Vector3(-5, 0, 0), Quaternion.identity).GetComponent<NetworkObject>().SpawnAsPlayerObject(2);
        Host.DisconnectClient(1);
        Assert.DoesNotContain("Exception", Logged(() => Host.Run(0.1f)));
        // Client 1 left, so its icon, child 2, is hidden.
        Assert.False(content.GetChild(2).gameObject.activeSelf);
    }

    /// <summary>
    /// The map gets a 20 by 4 by 1 trigger tagged OutMap centred at height 1 and depth z. The track
    /// also gets the classement test component.
    /// </summary>
    void OutMapAt(float z) => mapExtra = () =>
    {
        Find("Track").gameObject.AddComponent<PlayerClassementTest>();
        var outMap = new GameObject("OutMap", typeof(BoxCollider));
        outMap.tag = "OutMap";
        outMap.transform.position = new Vector3(0, 1, z);
        outMap.GetComponent<BoxCollider>().size = new Vector3(20, 4, 1);
    };

    [Fact]
    public void R8_FallRespawnsBehindAndResetReloads()
    {
        OutMapAt(60);
        CarData car = StartTrial();
        DriveUntil(() => RuntimeManager.Played.Contains("event:/FallSound"));
        // With the OutMap at 60, the fall respawns the car between 50 and 56, facing forward with
        // zero velocity.
        Assert.InRange(car.transform.position.z, 50f, 56f);
        Assert.Equal((Vector3.forward, Vector3.zero), (car.transform.forward, car.GetComponent<Rigidbody>().linearVelocity));

        // Reset is held for exactly one frame. After the reload, the new car stands at Spawn.
        Host.Press("Reset");
        Host.Step();
        Host.Release("Reset");
        Host.Run(0.5f);
        Assert.Equal(Find("Spawn").position, Any<CarData>().transform.position);
    }

    [Fact]
    public void R8_OutMapStopsOnlyThatCar()
    {
        OutMapAt(30);
        // As client 1, DriveUntil steers client 1's car into the OutMap at 30, while the host's
        // car keeps its set velocity of 1 along z.
        CarData[] cars = StartRace(localClient: 1);
        cars[0].GetComponent<Rigidbody>().linearVelocity = new Vector3(0, 0, 1);
        DriveUntil(() => RuntimeManager.Played.Contains("event:/FallSound"));
        Assert.Equal(Vector3.zero, cars[1].GetComponent<Rigidbody>().linearVelocity);
        Assert.Equal(1f, cars[0].GetComponent<Rigidbody>().linearVelocity.z, 3);
    }

    /// <summary>
    /// A press that lasts one frame.
    /// </summary>
    static void Press(string action)
    {
        Host.Press(action);
        Host.Step();
        Host.Release(action);
    }

    [Fact]
    public void R8_PauseMenuAndTabPlayerList()
    {
        SteamClient.Init(480);
        var lobby = SteamMatchmaking.CreateLobbyAsync(4).Result.Value;
        // The stub lobby gains a friend, so the tab list shows two rows.
        Host.FriendJoinsLobby(lobby, 76561190000000002, "Friend");
        mapExtra = () =>
        {
            // The UI input module lets the pause menu select its Resume button through the
            // EventSystem.
            new GameObject("EventSystem", typeof(EventSystem), typeof(UnityEngine.InputSystem.UI.InputSystemUIInputModule));
            var pause = new GameObject("PauseMenu", typeof(NetworkObject), typeof(Animator), typeof(PauseMenu)).GetComponent<PauseMenu>();
            pause.pauseMenuUI = pause.GetComponent<Animator>();
            pause.pauseButton = pause.gameObject.Child("Resume", typeof(Image), typeof(Button)).GetComponent<Button>();
            // Canvases listed here are hidden during pause, which is why Find("UI") returns null
            // while paused.
            pause.Set("anotherCanvas", new List<Canvas> { Find("UI").GetComponent<Canvas>() });
            var row = Host.MakePrefab("PlayerRow");
            row.AddComponent<LobbyPlayerItem>().SetTextAndAvatarObjects(row.Child("Name", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>(),
                row.Child("Avatar", typeof(RawImage)).GetComponent<RawImage>());
            // The tab list reads its rows from this lobby: the local player, then the friend.
            LobbyManager.Instance.CurrentLobby = lobby;
            var tab = new GameObject("TabMenu", typeof(NetworkObject), typeof(TabMenuScript));
            tab.GetComponent<TabMenuScript>().Set("playerItemPrefab", row).Set("playerListContent", tab.Child("List").transform);
        };
        CarData car = StartTrial();
        var menu = Any<PauseMenu>();
        GameObject list = Find("TabMenu/List").gameObject;
        Assert.Equal(new[] { "Player", "Friend" }, list.GetComponentsInChildren<TMP_Text>(true).Select(t => t.text));
        list.SetActive(false);
        // The list shows only while Tab is held and hides on the frame after release.
        Press("Tab");
        Assert.True(list.activeSelf);
        Host.Step(); // released
        Assert.False(list.activeSelf);

        Host.SetAction("Move", new Vector2(0, 1));
        Host.Run(0.5f);
        Press("Pause");
        (Vector3 at, float time) = (car.transform.position, car.timer);
        Host.Run(0.5f);
        Assert.Equal((0f, at, time), (Time.timeScale, car.transform.position, car.timer));
        Assert.Contains("Pause", Host.AnimatorTriggers(menu.pauseMenuUI));
        Assert.Same(menu.pauseButton.gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.Null(Find("UI"));

        Press("Pause");
        Host.Run(0.3f);
        Host.SetAction("Move", Vector2.zero);
        // After the second Pause press, time runs again and the timer grows.
        Assert.Equal((1f, true), (Time.timeScale, car.timer > time));

        // Resumed from the menu's button, the next press pauses again.
        Press("Pause");
        // Resuming from the button must also reset the toggle, so the next Pause press pauses
        // rather than resumes.
        menu.Resume();
        Assert.Equal(1f, Time.timeScale);
        Press("Pause");
        Assert.Equal(0f, Time.timeScale);
        menu.Resume();
        // On a client's own process (not the server) the menu opens without freezing time.
        Host.SetLocalClient(1, server: false);
        menu.Pause();
        Assert.Equal(1f, Time.timeScale);
        menu.Resume();
        // Back to the host's process for the reload below.
        Host.SetLocalClient(0);

        // The reload makes a new PauseMenu, so it is looked up again.
        menu.ReloadTheScene();
        Host.Run(0.5f);
        Any<PauseMenu>().Pause();
        Assert.DoesNotContain("Exception", Logged(() => { Any<PauseMenu>().LoadTargetScene(KartScenes.Menu); Host.Run(0.2f); }));
        // Leaving from a paused menu restores timeScale to 1 on arriving at the menu.
        Assert.Equal((1f, KartScenes.Menu), (Time.timeScale, SceneManager.GetActiveScene().name));
    }
}
