/*
 * Checks battle mode over Netcode with a host (client 0) and a friend (client 1): the battle
 * prefab spawns, the countdown arms the cars, cars bump, the black hole and drag hole act, aim
 * assist works, kills are counted, and the end screen sorts, leaves or restarts. StartBattle
 * builds a Steamworks lobby, starts the host, connects client 1 and loads the arena through the
 * network scene manager. MakeBattlePrefab and MakeArena create the objects the battle code looks
 * up by name, tag and field. Some tests switch the client this process acts as with
 * Host.SetLocalClient, to run owner-only or client-only code, then switch back.
 */
using System.Linq;
using System.Reflection;
using FMODUnity;
using Steamworks;
using Stubs;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.VFX;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Jobs B1-B5: battle mode with the host (client 0) and a friend (client 1) in one lobby.</summary>
public class BattleTests : GameTest
{
    const string Arena = "Arena";
    /// <summary>
    /// Steam id given to the friend who joins the lobby.
    /// </summary>
    const ulong FriendSteamId = 76561190000000002;

    /// <summary>
    /// Set by StartBattle and ordered by owner: index 0 is the host's car, index 1 the friend's.
    /// </summary>
    CarAttack[] cars;

    /// <summary>
    /// The lobby of two (the local user and "Bob"), Battle chosen, the host started with client 1
    /// connected, then the arena loaded through the network scene manager and its countdown played.
    /// </summary>
    void StartBattle(bool playCountdown = true)
    {
        // The battle car: the map's car prefab with CarAttack, off until the countdown ends.
        KartScenes.CarPrefab.AddComponent<CarAttack>().enabled = false;
        // Registered so the network scene load below builds the arena.
        Host.RegisterScene(Arena, MakeArena);

        SteamClient.Init(480);
        // A lobby of up to 4. Result waits for the async call, and Value throws if no lobby came
        // back.
        Steamworks.Data.Lobby lobby = SteamMatchmaking.CreateLobbyAsync(4).Result.Value;
        Host.FriendJoinsLobby(lobby, FriendSteamId, "Bob");
        SceneManager.LoadScene(KartScenes.Menu);
        Host.Step();
        // Set after the menu loads, once LobbyManager exists. There is one skin entry for each of
        // the two members.
        LobbyManager.Instance.CurrentLobby = lobby;
        LobbyManager.Instance.playerSkin = new() { 0, 0 };
        GamemodeManager.Instance.Set("battleModePrefab", MakeBattlePrefab());
        // The mode is chosen before the host starts, so the arena loads as a battle.
        GamemodeManager.Instance.SetModeNameClientRpc("Battle");

        Assert.True(NetworkManager.Singleton.StartHost());
        Assert.True(Host.ConnectClient(1));
        NetworkManager.Singleton.SceneManager.LoadScene(Arena, LoadSceneMode.Single);
        // Waits at most 60 frames for the network scene load to reach the countdown.
        for (int frame = 0; frame < 60 && !Program.CountdownStarted(); frame++)
            Host.Step();
        Assert.True(Program.CountdownStarted());
        // FindObjectsByType has no order, so the cars are sorted by owner to fix their indices.
        cars = Object.FindObjectsByType<CarAttack>(FindObjectsSortMode.None).OrderBy(c => c.NetworkObject.OwnerClientId).ToArray();
        if (playCountdown)
        {
            Program.PlayCountdown();
            Host.Step();
        }
    }

    /// <summary>
    /// The battle mode prefab: the scoreboard (one row per lobby member made from a row prefab) and
    /// the battle end menu with a score row per player, under one NetworkObject.
    /// </summary>
    static GameObject MakeBattlePrefab()
    {
        GameObject row = Host.MakePrefab("PlayerRow");
        imageactualiser info = row.AddComponent<imageactualiser>();
        info.playerico = row.Child("Icon", typeof(RawImage)).GetComponent<RawImage>();
        info.playerKiller = row.Child("Killer", typeof(RawImage)).GetComponent<RawImage>();
        row.Child("PlayerName", typeof(TextMeshProUGUI));
        info.kill = row.Child("Kills", typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        info.killAnimator = row.AddComponent<Animator>();

        GameObject battle = Host.MakePrefab("BattleMode");
        battle.AddComponent<Canvas>();
        NetworkObject root = battle.AddComponent<NetworkObject>();
        GameObject board = battle.Child("Scoreboard", typeof(Animator), typeof(BattleModeClassment));
        board.GetComponent<BattleModeClassment>().animator = board.GetComponent<Animator>();
        // The scoreboard builds one row per lobby member from this row prefab. B4 checks this on
        // both the host and the client.
        board.GetComponent<BattleModeClassment>().Set("playerPrefab", row).Set("killSound", KartScenes.Sound("Kill"));

        GameObject end = battle.Child("EndMenu", typeof(Animator), typeof(EndOfBattle));
        end.Child("Buttons").Child("Continue", typeof(Image), typeof(Button));
        // Two score rows, one per player, which EndOfBattle fills in kill order.
        GameObject[] scores = new GameObject[2];
        for (int i = 0; i < scores.Length; i++)
        {
            scores[i] = end.Child("Score" + i);
            scores[i].Child("PlayerLogo", typeof(RawImage));
            scores[i].Child("PlayerName").Child("Text", typeof(TextMeshProUGUI));
            scores[i].Child("Time").Child("Text", typeof(TextMeshProUGUI));
        }
        // allUI is the root NetworkObject of the whole battle prefab.
        end.GetComponent<EndOfBattle>().Set("Score", scores).Set("achievementPos", end.Child("Achievements").transform).Set("allUI", root)
            .Set("m_animator", end.GetComponent<Animator>());
        return battle;
    }

    /// <summary>
    /// The arena: flat ground, two spawn points side by side under the spawner "SpawnPoint", a black
    /// hole at x 30, a drag hole (pull zone 300 m wide) centred at x -200, the explosion pool, HUD.
    /// </summary>
    static void MakeArena()
    {
        GameObject ground = new GameObject("Ground", typeof(BoxCollider));
        ground.layer = LayerMask.NameToLayer("Ground");
        // 800 by 800, and 1 thick at y -0.5, so its top is at y 0, where the spawn points are.
        ground.GetComponent<BoxCollider>().size = new Vector3(800, 1, 800);
        ground.transform.position = new Vector3(0, -0.5f, 0);

        new GameObject("GameData", typeof(NetworkObject), typeof(GameData));
        new GameObject("LeStarterInGame", typeof(LeStarterInGame));
        new GameObject("DeathCondition", typeof(DeathCondition));
        // The spawner is named SpawnPoint. Spawn1 is 1.15 m right of and 6 m ahead of Spawn0, so
        // driving straight ahead from Spawn0 brushes the friend.
        GameObject spawner = new GameObject("SpawnPoint", typeof(NetworkObject), typeof(CharacterSpawner));
        spawner.GetComponent<CharacterSpawner>().prefabJoueur = KartScenes.CarPrefab;
        spawner.GetComponent<CharacterSpawner>().pointsDeSpawn = new[]
        {
            spawner.Child("Spawn0", new Vector3(0, 0, 0)).transform, spawner.Child("Spawn1", new Vector3(1.15f, 0, 6)).transform,
        };

        // The black hole is 4 m wide at x 30. The drag hole's 300 m zone is centred at x -200, far
        // from both spawns.
        Hole("BlackHole", new Vector3(30, 0, 0), 4);
        Hole("DragHole", new Vector3(-200, 0, 0), 300);
        GameObject pool = new GameObject("ExplosionList");
        // A pool of two explosions, both inactive. B3 expects the first, Explosion0, to be used.
        for (int i = 0; i < 2; i++)
        {
            GameObject explosion = pool.Child("Explosion" + i, typeof(VisualEffect), typeof(ExplosionEffectController));
            explosion.Child("Sparks", typeof(ParticleSystem));
            explosion.GetComponent<ExplosionEffectController>().explosionSound = KartScenes.Sound("Explosion");
            explosion.SetActive(false);
        }

        KartScenes.MakeHud();
    }

    static void Hole(string tag, Vector3 position, float size)
    {
        GameObject hole = new GameObject(tag, typeof(BoxCollider));
        // Name and tag are the same. The tag must be one the project defines.
        hole.tag = tag;
        hole.transform.position = position;
        hole.GetComponent<BoxCollider>().isTrigger = true;
        // A trigger 20 m tall, so a car at y 0.3 is inside it.
        hole.GetComponent<BoxCollider>().size = new Vector3(size, 20, size);
    }

    /// <summary>The host drives its car (input "Move") along +z past the friend's car, 1.15 m to the right, until they touch.</summary>
    void DriveIntoFriend()
    {
        Host.SetAction("Move", new Vector2(0, 1));
        // Drives for at most 120 frames and stops once the friend's car records an attacker.
        for (int frame = 0; frame < 120 && cars[1].lastAttacker == null; frame++)
            Host.Step();
        Host.SetAction("Move", Vector2.zero);
    }

    /// <summary>Client 1's own car reaches the black hole: its owner side runs while this process acts as client 1.</summary>
    void FriendFallsInBlackHole()
    {
        // Placed inside the 4 m black hole box at x 30.
        cars[1].transform.position = new Vector3(30, 0.3f, 0);
        // The fall is handled by the car's owner, so the process acts as client 1 for up to 5
        // frames, until the car is deactivated, and then as the host again.
        Host.SetLocalClient(1);
        for (int frame = 0; frame < 5 && cars[1].gameObject.activeSelf; frame++)
            Host.Step();
        Host.SetLocalClient(0);
    }

    /// <summary>
    /// Rows come back in child order: the host's row first, then the friend's.
    /// </summary>
    static imageactualiser[] Rows() => Object.FindAnyObjectByType<BattleModeClassment>().GetComponentsInChildren<imageactualiser>();

    [Fact]
    public void B1_BattleModeSpawnsItsPrefabAndTheCountdownArmsTheCars()
    {
        StartBattle(playCountdown: false);

        Assert.True(GameObject.Find("BattleMode(Clone)").GetComponent<NetworkObject>().IsSpawned);
        Assert.Equal(new ulong[] { 0, 1 }, cars.Select(c => c.NetworkObject.OwnerClientId));
        // Before the countdown the CarAttack components are still disabled, as set on the prefab.
        Assert.All(cars, c => Assert.False(c.enabled));

        Program.PlayCountdown();

        Assert.All(cars, c => Assert.True(c.enabled));
        Assert.All(cars, c => Assert.True(c.GetComponent<CarController>().enabled));
    }

    [Fact]
    public void B2_TheFasterCarBumpsTheOtherAndIsItsLastAttacker()
    {
        StartBattle();
        cars[1].safecooldown = 0; // run out on its owner's side

        DriveIntoFriend();

        Assert.Same(cars[0].gameObject, cars[1].lastAttacker);
        // Only the bumped car gets an attacker.
        Assert.Null(cars[0].lastAttacker);
        // The bump restarts the attacker's short cooldown (its aim assist pauses).
        Assert.InRange(cars[0].safecooldown, 0f, 0.175f);
        // Its owner pushes the bumped car 5000 away and 625 up.
        Rigidbody rb = cars[1].GetComponent<Rigidbody>();
        // The velocity before the push, and the offset from attacker to target.
        Vector3 before = rb.linearVelocity, away = cars[1].transform.position - cars[0].transform.position;
        Host.SetLocalClient(1);
        // Calls the private RPC by reflection while acting as client 1, the target's owner. It
        // passes the target's id, then the attacker's.
        typeof(CarAttack).GetMethod("PushOtherCarClientRpc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cars[0], new object[] { cars[1].NetworkObjectId, cars[0].NetworkObjectId });
        Host.Step(0.02f);
        // The offset is flattened, so the push is 5000 along the horizontal direction away from
        // the attacker plus 625 straight up. The check allows 20 of drift for the 0.02 s step.
        away.y = 0;
        Assert.InRange(Vector3.Distance(before + 5000 * away.normalized + 625 * Vector3.up, rb.linearVelocity), 0f, 20f);
    }

    [Fact]
    public void B3_BlackHoleExplodesTheCarCreditsTheKillAndRespawnsItAfter3s()
    {
        StartBattle();
        DriveIntoFriend();

        FriendFallsInBlackHole();

        Assert.False(cars[1].gameObject.activeSelf);
        // The kill uses up the last attacker, so it is cleared.
        Assert.Null(cars[1].lastAttacker);
        GameObject explosion = GameObject.Find("ExplosionList/Explosion0");
        Assert.Equal(new Vector3(30, 0.3f, 0), explosion.transform.position);
        Assert.True(Host.VfxPlaying(explosion.GetComponent<VisualEffect>()));
        Assert.True(explosion.GetComponentInChildren<ParticleSystem>().isPlaying);
        Assert.Contains("event:/Explosion", RuntimeManager.Played);
        // The scoreboard plays Ko, the host's row shows 1 kill and plays Kill, and every row's
        // killer image is the host's icon.
        Assert.Contains("Ko", Host.AnimatorTriggers(Object.FindAnyObjectByType<BattleModeClassment>().animator));
        imageactualiser[] rows = Rows();
        Assert.Equal("1", rows[0].kill.text);
        Assert.Contains("Kill", Host.AnimatorTriggers(rows[0].killAnimator));
        Assert.All(rows, r => Assert.Same(rows[0].playerico.texture, r.playerKiller.texture));

        // At 2.5 s the car is still down and the explosion is already off. After 0.6 s more, 3.1 s
        // in all, the car is back.
        Host.Run(2.5f);
        Assert.False(cars[1].gameObject.activeSelf);
        Assert.False(explosion.activeSelf);
        Host.Run(0.6f);
        Assert.True(cars[1].gameObject.activeSelf);
        Vector3 at = cars[1].transform.position, velocity = cars[1].GetComponent<Rigidbody>().linearVelocity;
        // y is dropped from the check because the spawn points are at y 0 and the car rests above
        // them.
        Assert.Contains(new Vector3(at.x, 0, at.z), cars[1].respawnPoint.Select(t => t.position));
        // The respawn clears horizontal velocity.
        Assert.Equal(0f, new Vector2(velocity.x, velocity.z).magnitude);
    }

    /// <summary>
    /// The drag hole pulls a grounded car with dragForce * (1 - d), d = distance / 245: 0.9 of it far
    /// out (d over 0.6), less in the middle, none near the centre (d under 0.325).
    /// </summary>
    [Theory]
    [InlineData(100f, true)]
    [InlineData(40f, false)]
    public void B3_DragHolePullsAGroundedCarExceptNearItsCentre(float distance, bool pulled)
    {
        StartBattle();
        // Worked: at 100 m, d = 100 / 245 ≈ 0.41, in the middle band, so the car is still pulled.
        // At 40 m, d ≈ 0.16 is under 0.325, so it is not. The centre lies toward -x, so a pull
        // shows as x velocity below -2.
        cars[0].transform.position = new Vector3(-200 + distance, 0.3f, 0);

        Host.Run(0.5f);

        Assert.True(cars[0].GetComponent<CarController>().IsGrounded());
        Assert.Equal(pulled, cars[0].GetComponent<Rigidbody>().linearVelocity.x < -2f);
    }

    /// <summary>Past its cooldown, a car over 5 m/s turns toward the nearest car within 5 m.</summary>
    [Theory]
    [InlineData(3f, true)]
    [InlineData(8f, false)]
    public void B3_AimAssistTurnsTowardANearbyCar(float offset, bool turns)
    {
        StartBattle();
        // The friend is 8 m ahead, offset to the right. At 3 m it comes within 5 m, and the host's
        // yaw turns right (between 1 and 45 degrees). At 8 m it never does.
        cars[1].transform.position = new Vector3(offset, 0.3f, 8);

        Host.SetAction("Move", new Vector2(0, 1));
        Host.Run(1f);

        float yaw = cars[0].transform.eulerAngles.y;
        Assert.Equal(turns, yaw > 1f && yaw < 45f);
    }

    [Fact]
    public void B3_AimAssistSkipsACarThatLeftAndTargetsOneThatStartsLater()
    {
        StartBattle();
        cars[1].transform.position = new Vector3(3, 0.3f, 8);
        // The friend at x 3 would draw the aim right, but its client disconnects. Client 2's car
        // at x -3 is enabled by hand, because CarAttack starts disabled and the countdown has
        // already passed.
        Host.DisconnectClient(1);
        Assert.True(Host.ConnectClient(2));
        GameObject late = Object.Instantiate(KartScenes.CarPrefab, new Vector3(-3, 0.3f, 8), Quaternion.identity);
        late.GetComponent<NetworkObject>().SpawnAsPlayerObject(2);
        late.GetComponent<CarAttack>().enabled = true;

        Host.SetAction("Move", new Vector2(0, 1));
        Host.Run(1f);

        float yaw = cars[0].transform.eulerAngles.y;
        Assert.InRange(yaw, 315f, 359f); // turned left, toward the later car
    }

    [Fact]
    public void B3_AFallWithNoLastAttackerCreditsNoKill()
    {
        StartBattle();

        // No bump first, so the car falls with no last attacker.
        FriendFallsInBlackHole();

        Assert.False(cars[1].gameObject.activeSelf);
        Assert.True(GameObject.Find("ExplosionList/Explosion0").activeSelf);
        // The explosion still plays, but no row fires a Kill trigger.
        Assert.All(Rows(), r => Assert.Empty(Host.AnimatorTriggers(r.killAnimator)));
    }

    [Fact]
    public void B4_ScoreboardHasARowPerLobbyMemberAndFiveKillsEndTheBattle()
    {
        StartBattle();
        imageactualiser[] rows = Rows();
        // The local user's row reads "Player", then the friend's. Both the text and playerPseudo
        // are checked.
        Assert.Equal(new[] { "Player", "Bob" }, rows.Select(r => r.transform.Find("PlayerName").GetComponent<TMP_Text>().text));
        Assert.Equal(new[] { "Player", "Bob" }, rows.Select(r => r.playerPseudo));
        Assert.All(rows, r => Assert.NotNull(r.playerico.texture));

        // Each kill is counted on the scorer's row; its kill sound plays only on the scorer's client (here 0).
        cars[0].AddKillServerRpc(0);
        for (int kill = 0; kill < 4; kill++)
            cars[1].AddKillServerRpc(1);
        // One kill for the host and four for the friend.
        Assert.Equal(new[] { "1", "4" }, rows.Select(r => r.kill.text));
        // Exactly one kill sound: the host's kill plays on client 0, while the friend's four would
        // play only on client 1.
        Assert.Single(RuntimeManager.Played, "event:/Kill");
        Assert.False(GameData.Instance.endMenu.activeSelf);

        // The fifth kill ends the battle: the end menu shows, the HUD hides and every car
        // controller stops.
        cars[1].AddKillServerRpc(1);

        Assert.Equal("5", rows[1].kill.text);
        Assert.True(GameData.Instance.endMenu.activeSelf);
        Assert.False(GameData.Instance.ui.activeSelf);
        Assert.All(cars, c => Assert.False(c.GetComponent<CarController>().enabled));
    }

    [Fact]
    public void B4_OnTheFriendsOwnProcessTheScoreboardCountsKillsAndItsEndScreenCloses()
    {
        StartBattle();
        // Acts as client 1 without the server role, so only client-side code runs.
        Host.SetLocalClient(1, server: false);

        // The battle prefab reaching this client builds its rows there.
        GameObject copy = Object.Instantiate(MakeBattlePrefab());
        Host.Step();
        // On the client the copy builds one row per member, two in all, and it is then destroyed
        // so Rows() finds only the spawned scoreboard.
        Assert.Equal(2, copy.GetComponentsInChildren<imageactualiser>().Length);
        Object.Destroy(copy);
        Host.Step();

        for (int kill = 0; kill < 5; kill++)
            cars[1].AddKillClientRpc(1);
        Assert.Equal("5", Rows()[1].kill.text);
        Assert.Contains("event:/Kill", RuntimeManager.Played);
        EndOfBattle end = Object.FindAnyObjectByType<EndOfBattle>();
        end.LoadTitleScene(KartScenes.Menu);
        Host.Step();
        // A destroyed Unity object compares equal to null through Unity's overloaded ==, whereas
        // Assert.Null checks the raw reference.
        Assert.True(end == null);
    }

    [Fact]
    public void B5_EndScreenSortsRowsByKillsAndLeavesForTheTitle()
    {
        StartBattle();
        cars[0].AddKillServerRpc(0);
        cars[0].AddKillServerRpc(0);
        for (int kill = 0; kill < 5; kill++)
            cars[1].AddKillServerRpc(1);

        EndOfBattle end = Object.FindAnyObjectByType<EndOfBattle>();
        // Friend 5, host 2: the rows are sorted by kills, most first, with the friend's icon in
        // the first row's logo.
        Transform first = end.transform.Find("Score0"), second = end.transform.Find("Score1");
        Assert.Equal("Bob", first.Find("PlayerName").GetComponentInChildren<TMP_Text>().text);
        Assert.Equal("5", first.Find("Time").GetComponentInChildren<TMP_Text>().text);
        Assert.Same(Rows()[1].playerico.texture, first.Find("PlayerLogo").GetComponent<RawImage>().texture);
        Assert.Equal("Player", second.Find("PlayerName").GetComponentInChildren<TMP_Text>().text);
        Assert.Equal("2", second.Find("Time").GetComponentInChildren<TMP_Text>().text);
        // The local player, the host, is second, so FinisherPlace is 2.
        Assert.Equal(2, end.GetComponent<Animator>().GetInteger("FinisherPlace"));

        // Time is frozen first, so the next assert shows that LoadTitleScene restores timeScale to
        // 1.
        Time.timeScale = 0f;
        end.LoadTitleScene(KartScenes.Menu);
        Host.Run(0.1f);

        Assert.Equal(KartScenes.Menu, SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
        // The battle objects and the cars do not carry over into the menu.
        Assert.Null(Object.FindAnyObjectByType<BattleModeClassment>());
        Assert.Null(Object.FindAnyObjectByType<CarData>());
    }

    [Fact]
    public void B5_RestartReloadsTheArenaWithNewCarsForEveryClient()
    {
        StartBattle();
        for (int kill = 0; kill < 5; kill++)
            cars[0].AddKillServerRpc(0);

        // The host reaches five kills first, so the end screen and its Restart exist.
        Object.FindAnyObjectByType<EndOfBattle>().Restart();
        Host.Run(0.2f);

        CarData[] fresh = Object.FindObjectsByType<CarData>(FindObjectsSortMode.None);
        Assert.Equal(2, fresh.Length);
        Assert.True(Program.CountdownStarted());
        // The reload gives two new cars and a new countdown, with a single scoreboard and no copy
        // left over.
        Assert.Single(Object.FindObjectsByType<BattleModeClassment>(FindObjectsSortMode.None));
    }
}
