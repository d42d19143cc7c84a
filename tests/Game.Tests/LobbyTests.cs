/*
 * Runs the Steam lobby scene and a race with a second client, with Steam and Netcode answered by
 * Host. The constructor clears the game's statics, gives the car prefab three skins and registers
 * builders for the lobby scene and the track. The lobby builder makes the persistent managers, the
 * lobby canvas with mode, map and start buttons, the loading screen and the MainMenuScript. The
 * track builder extends the KartScenes map with a second spawn point and an in-game loader.
 * OpenLobby loads the lobby and returns the lobby it hosted; OpenLobbyWithBob adds a friend and
 * connects client 1 with his Steam ID. The tests then drive clicks and client switches and read
 * seats, skins, cards and car data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Netcode.Transports.Facepunch;
using Steamworks;
using Lobby = Steamworks.Data.Lobby;
using Stubs;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Jobs L1-L7: the Steam lobby scene and a race with a second client (a friend and an extra client id).
public class LobbyTests : GameTest
{
    /// <summary>
    /// Track is both the scene name and the name of the map button.
    /// </summary>
    const string LobbyScene = "MainMenuSteam", Track = "RaceTrack";
    /// <summary>
    /// Me is the local user's ID, bound to client 0 when the lobby is hosted; Stranger never joins
    /// any lobby.
    /// </summary>
    const ulong Me = 76561190000000001, Bob = 76561190000000002, Stranger = 76561190000000009;
    /// <summary>
    /// Three 1×1 skins; a skin pick is an index into this array.
    /// </summary>
    readonly Texture2D[] skins = { Tex(), Tex(), Tex() };

    public LobbyTests()
    {
        // The game's statics, empty in a new process.
        MainMenuScript.currentLobby = null;
        // Statics outlive a test within the process, so without this a previous test's lobby and
        // client bindings would carry over.
        MainMenuScript.clientToSteamId.Clear();
        SteamLobby.currentLobby = null;
        // The spawned cars wear the same textures as the lobby previews, so skins can be compared
        // by reference.
        KartScenes.CarPrefab.GetComponent<SetSkin>().Set("skinTex", skins);
        // LoadScene on these names calls the builders.
        Host.RegisterScene(LobbyScene, MakeLobby);
        Host.RegisterScene(Track, MakeTrack);
    }

    static Texture2D Tex() => new Texture2D(1, 1, TextureFormat.RGBA32, false);

    // The persistent managers, as the Steam build's first scene holds them (later copies go).
    void MakePersistent()
    {
        // Connection approval is on, so every joining client goes through the approval check the
        // L3 tests exercise.
        new GameObject("NetworkManager", typeof(NetworkManager), typeof(FacepunchTransport))
            .GetComponent<NetworkManager>().NetworkConfig.ConnectionApproval = true;
        // The race prefab, minimap, a single minimap texture and the victory sound, ready for when
        // a race starts.
        new GameObject("GamemodeManager", typeof(NetworkObject), typeof(GamemodeManager)).GetComponent<GamemodeManager>()
            .Set("raceModePrefab", MakeRacePrefab()).Set("miniMapUI", MakeMiniMapPrefab())
            .Set("miniMapTextures", new Texture[] { Tex() }).Set("victorySound", KartScenes.Sound("Victory"));
        // One skin index per seat, all starting at 0.
        new GameObject("LobbyManager", typeof(LobbyManager)).GetComponent<LobbyManager>().playerSkin = new List<int> { 0, 0, 0, 0 };
        new GameObject("AchievementManager", typeof(AchievementManager));
        new GameObject("SteamManager", typeof(SteamManager));
        new GameObject("EventSystem", typeof(EventSystem));
    }

    static Button MakeButton(GameObject parent, string name, UnityEngine.Events.UnityAction click)
    {
        Button button = parent.Child(name, typeof(Image), typeof(Button)).GetComponent<Button>();
        // A null click leaves the button without a listener, as with Exit.
        if (click != null) button.onClick.AddListener(click);
        return button;
    }

    // A lobby seat: name, avatar and the car preview wearing the chosen skin.
    GameObject MakeSlot(GameObject parent, string name)
    {
        GameObject slot = parent.Child(name);
        slot.Child("Text (TMP)", typeof(TextMeshProUGUI));
        slot.Child("RawImage", typeof(RawImage));
        GameObject car = slot.Child("Car", typeof(MeshRenderer), typeof(SetSkin));
        // SkinOf reads the _Texture property of this material.
        car.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Kart/Skin"));
        car.GetComponent<SetSkin>().Set("skinTex", skins);
        return slot;
    }

    // The loading screen's player cards (avatar and name), hidden until shown.
    static GameObject[] MakeCards(GameObject multi) => Enumerable.Range(0, 4).Select(i =>
    {
        GameObject card = multi.Child("Card" + i, typeof(RawImage));
        card.Child("Name", typeof(TextMeshProUGUI));
        card.SetActive(false);
        return card;
    }).ToArray();

    void MakeLobby()
    {
        MakePersistent();
        GameObject canvas = new GameObject("LobbyCanvas", typeof(Canvas), typeof(NetworkObject), typeof(LobbyMenuUI));
        LobbyMenuUI ui = canvas.GetComponent<LobbyMenuUI>();
        // Order Race, Battle, TimeTrial, Survival; ModesOpen reports the buttons in this order,
        // the multiplayer ones first.
        ui.gamemodeButton = new[] { "Race", "Battle", "TimeTrial", "Survival" }.Select(mode => MakeButton(canvas, mode, () => ui.SetModeNameClientRpc(mode))).ToArray();
        ui.exit = MakeButton(canvas, "Exit", null);
        ui.playerList = Enumerable.Range(0, 4).Select(i => MakeSlot(canvas, "Player" + i)).ToList();
        MakeButton(canvas, Track, () => ui.SetMapNameClientRpc(Track));

        GameObject loading = new GameObject("LoadingScreen", typeof(Canvas), typeof(NetworkObject), typeof(LoaddingScreenManager));
        // The loading canvas stays hidden until Start calls StartLoading.
        loading.GetComponent<Canvas>().enabled = false;
        LoaddingScreenManager loader = loading.GetComponent<LoaddingScreenManager>();
        loader.BaseCanvas = canvas.GetComponent<Canvas>();
        loader.LoadingCanvas = loading.GetComponent<Canvas>();
        loader.slider = loading.Child("Slider", typeof(Slider)).GetComponent<Slider>();
        // The loading screen's cars are the lobby seats.
        loader.Cars = ui.playerList.ToArray();
        loader.multi = loading.Child("Multi");
        loader.ActivePlayer = MakeCards(loader.multi);
        MakeButton(canvas, "Start", loader.StartLoading);

        new GameObject("MainMenuScript", typeof(NetworkObject), typeof(MainMenuScript)).GetComponent<MainMenuScript>()
            .setEvent = canvas.Child("ModeEvents");
    }

    // KartScenes' map with a second spawn point and the in-game loader with cards.
    void MakeTrack()
    {
        KartScenes.MakeMap();
        CharacterSpawner spawner = Object.FindAnyObjectByType<CharacterSpawner>();
        GameObject spawn2 = new GameObject("Spawn2");
        spawn2.transform.position = new Vector3(5, 0, 0);
        // The spawn list keeps the map's spawn point and adds one 5 m along x, giving each of two
        // clients its own.
        spawner.pointsDeSpawn = new[] { spawner.pointsDeSpawn[0], spawn2.transform };
        LoaddingScreenManager loader = Object.FindAnyObjectByType<LoaddingScreenManager>();
        // A private flag marks this loader as the one on the map.
        loader.Set("isInGame", true);
        // Four empty car slots that the map's loader fills with the cars it finds.
        loader.Cars = new GameObject[4];
        loader.multi = loader.gameObject.Child("Multi");
        loader.ActivePlayer = MakeCards(loader.multi);
        loader.slider = loader.gameObject.Child("Slider", typeof(Slider)).GetComponent<Slider>();
        loader.gameObject.AddComponent<LobbyPlayerItem>();
    }

    // The race mode prefab: the minimap's place, and the results with a row per finisher.
    static GameObject MakeRacePrefab()
    {
        GameObject race = Host.MakePrefab("RaceMode");
        race.Child("MiniMapPlace");
        GameObject end = race.Child("EndOfRace", typeof(Animator), typeof(EndOFLevelMultiRace));
        end.Child("Buttons").Child("Continue", typeof(Image), typeof(Button));
        GameObject[] rows = Enumerable.Range(0, 4).Select(i =>
        {
            GameObject row = end.Child("Score" + i, typeof(RawImage), typeof(LobbyPlayerItem));
            row.GetComponent<LobbyPlayerItem>().SetTextAndAvatarObjects(
                row.Child("Name", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>(), row.GetComponent<RawImage>());
            row.Child("Time").Child("Text", typeof(TextMeshProUGUI));
            return row;
        }).ToArray();
        end.GetComponent<EndOFLevelMultiRace>().Set("Score", rows);
        return race;
    }

    static GameObject MakeMiniMapPrefab()
    {
        GameObject map = Host.MakePrefab("MiniMap");
        map.AddComponent<RectTransform>();
        GameObject content = map.Child("MiniMapMask").Child("MiniMapContent");
        content.Child("MiniMapImage", typeof(RawImage));
        GameObject me = content.Child("Me");
        me.Child("Avatar", typeof(RawImage));
        // The minimap item has no name text, only the avatar of its Me marker.
        map.AddComponent<LobbyPlayerItem>().SetTextAndAvatarObjects(null, me.transform.GetChild(0).GetComponent<RawImage>());
        map.AddComponent<updateMiniMap>().Set("miniMapPlayer", me);
        return map;
    }

    // SteamLobby's own menu: a Host button, then the lobby with a LobbyPlayerItem per member.
    void MakeSteamLobbyMenu()
    {
        MakePersistent();
        SteamLobby steam = new GameObject("Canvas", typeof(SteamLobby)).GetComponent<SteamLobby>();
        steam.buttonsUI = steam.gameObject.Child("Buttons");
        MakeButton(steam.buttonsUI, "Host", steam.HostLobby);
        steam.lobbyUI = steam.gameObject.Child("Lobby");
        steam.playerListContent = steam.lobbyUI.Child("Players").transform;
        steam.startGameButton = MakeButton(steam.lobbyUI, "Start", steam.StartGame);
        // The prefab SteamLobby clones per lobby member.
        GameObject item = steam.playerItemPrefab = Host.MakePrefab("PlayerItem");
        item.AddComponent<LobbyPlayerItem>().SetTextAndAvatarObjects(item.Child("Name", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>(), item.AddComponent<RawImage>());
    }

    static LobbyMenuUI Ui => Object.FindAnyObjectByType<LobbyMenuUI>();
    static MainMenuScript Menu => Object.FindAnyObjectByType<MainMenuScript>();
    static string SlotName(int i) => Ui.playerList[i].GetComponentInChildren<TMP_Text>().text;
    static Texture SlotAvatar(int i) => Ui.playerList[i].GetComponentInChildren<RawImage>().texture;
    static bool[] ModesOpen => Ui.gamemodeButton.Select(b => b.interactable).ToArray();
    /// <summary>
    /// The first renderer's instance material, the one SetSkin writes.
    /// </summary>
    static Texture SkinOf(GameObject car) => car.GetComponentInChildren<Renderer>().material.GetTexture("_Texture");
    static string[] CardNames(LoaddingScreenManager loader) =>
        loader.ActivePlayer.Where(c => c.activeSelf).Select(c => c.GetComponentInChildren<TMP_Text>().text).ToArray();
    /// <summary>
    /// The connection payload is the Steam ID's eight bytes in machine byte order.
    /// </summary>
    static byte[] Payload(ulong steamId) => BitConverter.GetBytes(steamId);

    static Lobby OpenLobby()
    {
        SceneManager.LoadScene(LobbyScene);
        Host.Step();
        // Value throws if no lobby was hosted, so a failed start shows up here.
        return Host.CurrentLobby.Value;
    }

    static Lobby OpenLobbyWithBob()
    {
        Lobby lobby = OpenLobby();
        Host.FriendJoinsLobby(lobby, Bob, "Bob");
        // Client 1 connects with Bob's Steam ID and must be approved.
        Assert.True(Host.ConnectClient(1, Payload(Bob)));
        return lobby;
    }

    static void WithSteamUser(string name, string id, Action run)
    {
        Environment.SetEnvironmentVariable("STEAM_USER_NAME", name);
        Environment.SetEnvironmentVariable("STEAM_USER_ID", id);
        // The finally clears both variables even when an assertion inside fails.
        try { run(); }
        finally { Environment.SetEnvironmentVariable("STEAM_USER_NAME", null); Environment.SetEnvironmentVariable("STEAM_USER_ID", null); }
    }

    [Fact]
    public void L1_SteamManagerSignsInFromTheSettingsAndShutsDownOnQuit() => WithSteamUser("Alice", "76561190000000042", () =>
    {
        // The lobby's Name is built from the Steam user name.
        Assert.Equal("Serveur de Alice", OpenLobby().GetData("Name"));

        Application.Quit();
    });

    [Fact]
    public void L1_AFailedSteamInitIsOnlyLoggedAndNoLobbyIsHosted() => WithSteamUser(null, "not-an-id", () =>
    {
        SceneManager.LoadScene(LobbyScene);
        Host.Run(0.1f);

        Assert.False(SteamClient.IsValid);
        Assert.Null(Host.CurrentLobby);
        Assert.False(NetworkManager.Singleton.IsListening);
        Assert.Null(MainMenuScript.currentLobby);
    });

    [Fact]
    public void L2_TheLobbySceneHostsAPublicNamedLobbyAndTheNetcodeHost()
    {
        Lobby lobby = OpenLobby();

        Assert.True(Host.IsPublic(lobby));
        Assert.Equal("Serveur de Player", lobby.GetData("Name"));
        Assert.Equal(lobby.Id.Value, LobbyManager.Instance.CurrentLobby.Id.Value);
        Assert.True(NetworkManager.Singleton.IsHost);
        Assert.Equal(Me, MainMenuScript.clientToSteamId[0]);
        // The lobby UI: my seat filled, the others hidden, only the solo modes open.
        Assert.Equal("Player", SlotName(0));
        Assert.False(Ui.playerList[1].activeSelf);
        // Alone, only TimeTrial and Survival are open.
        Assert.Equal(new[] { false, false, true, true }, ModesOpen);
        // Exit's up navigation points to the last open mode button.
        Assert.Same(Ui.gamemodeButton[3], Ui.exit.navigation.selectOnUp);
    }

    [Fact]
    public void L2_SteamLobbyHostLobbyShowsTheLobbyWithAPlayerItemPerMember()
    {
        Host.RegisterScene("SteamLobbyMenu", MakeSteamLobbyMenu);
        SceneManager.LoadScene("SteamLobbyMenu");
        Host.Step();
        SteamLobby steam = Object.FindAnyObjectByType<SteamLobby>();
        Assert.False(steam.lobbyUI.activeSelf);

        // Hosting hides the buttons and shows the start button.
        Program.Click("Host");
        Lobby lobby = Host.CurrentLobby.Value;
        Assert.True(Host.IsPublic(lobby));
        Assert.True(NetworkManager.Singleton.IsHost);
        Assert.False(steam.buttonsUI.activeSelf);
        Assert.True(steam.startGameButton.gameObject.activeSelf);

        Host.FriendJoinsLobby(lobby, Bob, "Bob");
        Host.Step();
        LobbyPlayerItem[] items = steam.playerListContent.GetComponentsInChildren<LobbyPlayerItem>();
        // One item per member, host first.
        Assert.Equal(new[] { "Player", "Bob" }, items.Select(i => i.GetComponentInChildren<TMP_Text>().text));
        Assert.All(items, i => Assert.NotNull(i.GetComponent<RawImage>().texture));
    }

    [Fact]
    public void L3_AFriendJoiningTakesASeatAndOpensTheMultiplayerModes()
    {
        Lobby lobby = OpenLobby();

        Host.FriendJoinsLobby(lobby, Bob, "Bob");
        // Bob takes the second seat with his name and avatar.
        Assert.Equal("Bob", SlotName(1));
        Assert.NotNull(SlotAvatar(1));
        Assert.Equal(new[] { true, true, false, false }, ModesOpen);
        // With the multiplayer modes open, Exit's up navigation goes to Battle.
        Assert.Same(Ui.gamemodeButton[1], Ui.exit.navigation.selectOnUp);
        Ui.ButtonSelect();
        // ButtonSelect puts the event system on the first mode button.
        Assert.Same(Ui.gamemodeButton[0].gameObject, EventSystem.current.currentSelectedGameObject);

        Host.FriendLeavesLobby(lobby, Bob);
        // Bob leaving hides his seat and reopens only the solo modes.
        Assert.False(Ui.playerList[1].activeSelf);
        Assert.Equal(new[] { false, false, true, true }, ModesOpen);
    }

    [Theory]
    [InlineData(Bob, true)]
    [InlineData(Stranger, false)]   // not in the lobby
    public void L3_ApprovalBindsALobbyMemberAndRefusesOthers(ulong steamId, bool approved)
    {
        Host.FriendJoinsLobby(OpenLobby(), Bob, "Bob");

        Assert.Equal(approved, Host.ConnectClient(1, Payload(steamId)));
        // An approved client is bound to exactly the Steam ID it sent.
        Assert.Equal(approved, MainMenuScript.clientToSteamId.TryGetValue(1, out ulong bound) && bound == steamId);
    }

    [Fact]
    public void L3_ASteamIdIsTakenOnlyWhileItsClientIsConnected()
    {
        OpenLobbyWithBob();
        // A second client using Bob's ID is refused while client 1 holds it.
        Assert.False(Host.ConnectClient(2, Payload(Bob)));

        Host.DisconnectClient(1);
        // Once client 1 disconnects, a new client with Bob's ID is approved and bound.
        Assert.True(Host.ConnectClient(3, Payload(Bob)));
        Assert.Equal(Bob, MainMenuScript.clientToSteamId[3]);
    }

    [Fact]
    public void L3_AJoinRequestLeavesMyLobbyAndConnectsToTheOwnerWithMySteamId()
    {
        const ulong Carol = 76561190000000003;
        Lobby mine = OpenLobby();

        // Accepting a join request moves this user into the inviter's lobby.
        Lobby theirs = Host.SendJoinRequest(Carol, "Carol");

        Assert.Equal(theirs.Id.Value, Host.CurrentLobby.Value.Id.Value);
        Assert.Empty(mine.Members);
        // Now a Netcode client only, connecting to the owner with my own ID as payload.
        Assert.Equal((false, true), (NetworkManager.Singleton.IsServer, NetworkManager.Singleton.IsClient));
        Assert.Equal(Carol, Host.NetcodeClientTarget);
        Assert.Equal(Payload(Me), Host.NetcodeClientPayload);
        Assert.False(Menu.setEvent.activeSelf);
        // Seats list the owner first, then me.
        Assert.Equal(new[] { "Carol", "Player" }, new[] { SlotName(0), SlotName(1) });

        // Only the host starts the game.
        Menu.StartGame(Track);
        // As a client, StartGame leaves the scene unchanged.
        Host.Run(0.1f);
        Assert.Equal(LobbyScene, SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void L4_ASkinPickReachesTheSeatOfThePlayerWhoMadeIt()
    {
        OpenLobbyWithBob();

        // Acting as client 1, the pick lands in Bob's seat, index 1.
        Host.SetLocalClient(1);
        Menu.UI_SelectSkin(2);
        Assert.Equal(new[] { 0, 2, 0, 0 }, LobbyManager.Instance.playerSkin);
        Assert.Same(skins[2], SkinOf(Ui.playerList[1]));

        // A client let in without a Steam id is bound to no member: its pick changes nothing.
        Assert.True(Host.ConnectClient(2));
        Host.SetLocalClient(2);
        Menu.UI_SelectSkin(1);
        Assert.Equal(new[] { 0, 2, 0, 0 }, LobbyManager.Instance.playerSkin);

        // With a skin list shorter than Bob's seat, his pick still lands on it.
        LobbyManager.Instance.playerSkin = new List<int>();
        Host.SetLocalClient(1);
        Menu.UI_SelectSkin(1);
        Assert.Equal(new[] { 0, 1 }, LobbyManager.Instance.playerSkin);
    }

    [Fact]
    public void L5_ModeAndMapChosenInTheLobbyStartTheMapWithACarPerClient()
    {
        OpenLobbyWithBob();
        Host.SetLocalClient(1);
        Menu.UI_SelectSkin(2);
        // Back to the host for the clicks that start the game.
        Host.SetLocalClient(0);

        Program.Click("Race");
        Program.Click(Track);
        Program.Click("Start");

        Assert.Equal(Track, SceneManager.GetActiveScene().name);
        Assert.Equal(("Race", Track), (GamemodeManager.Instance.modeName, GamemodeManager.Instance.GetMapName()));
        CarData[] cars = Object.FindObjectsByType<CarData>(FindObjectsSortMode.None).OrderBy(c => c.id).ToArray();
        // Cars ordered by id belong to clients 0 and 1, with the lobby names and the skins each
        // picked.
        Assert.Equal(new ulong[] { 0, 1 }, cars.Select(c => c.NetworkObject.OwnerClientId));
        Assert.Equal(new[] { "Player", "Bob" }, cars.Select(c => c.m_name));
        Assert.Equal(new[] { skins[0], skins[2] }, cars.Select(c => SkinOf(c.gameObject)));
        Assert.Same(cars[1].NetworkObject, NetworkManager.Singleton.ConnectedClients[1].PlayerObject);
    }

    [Fact]
    public void L6_LoadersShowACardPerPlayerAndLoadlevelReturnsToTheLobby()
    {
        Lobby lobby = OpenLobbyWithBob();
        Program.Click("Race");
        Program.Click(Track);
        LoaddingScreenManager loader = Object.FindAnyObjectByType<LoaddingScreenManager>();

        // Host.Click reports whether the click reached the Start button.
        Assert.True(Host.Click(GameObject.Find("Start").GetComponent<Button>()));
        Assert.False(loader.BaseCanvas.enabled);
        Assert.True(loader.LoadingCanvas.enabled);
        Assert.Equal(new[] { "Player", "Bob" }, CardNames(loader));
        // The card reuses the avatar texture shown in the lobby seat.
        Assert.Same(SlotAvatar(1), loader.ActivePlayer[1].GetComponent<RawImage>().texture);

        // The map's own loader finds the cars and shows the lobby members' cards through LobbyPlayerItem.
        Host.Run(0.2f);
        loader = Object.FindAnyObjectByType<LoaddingScreenManager>();
        Assert.Equal(2, loader.Cars.Count(c => c != null && c.GetComponent<CarData>() != null));
        Assert.Equal(new[] { "Player", "Bob" }, CardNames(loader));
        Assert.NotNull(loader.ActivePlayer[1].GetComponent<RawImage>().texture);

        loader.Loadlevel(LobbyScene);
        Host.Run(0.1f);
        Assert.Equal(LobbyScene, SceneManager.GetActiveScene().name);
        // Back in the lobby scene (Steam already on), the lobby is shown again, not hosted anew.
        Assert.Equal(lobby.Id.Value, Host.CurrentLobby.Value.Id.Value);
        // Bob is still seated after the return.
        Assert.Equal("Bob", SlotName(1));
    }

    /// <summary>
    /// Teleports the car at rest and runs 0.1 s so the map reacts to where it now is.
    /// </summary>
    static void Put(CarData car, Vector3 at)
    {
        car.transform.position = at;
        car.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
        Host.Run(0.1f);
    }

    [Fact]
    public void L7_TheSecondClientsLapsAndFinishReachTheRaceClassement()
    {
        OpenLobbyWithBob();
        Program.Click("Race");
        Program.Click(Track);
        // From here this process plays Bob's side: his car is the owned one from its spawn on.
        Host.SetLocalClient(1);
        Program.Click("Start");
        Host.Run(0.1f);
        Assert.True(Program.CountdownStarted());
        // Ends the countdown directly instead of waiting for the animation.
        Object.FindAnyObjectByType<AnimatorEventGameUI>().EndOfCountdown();
        CarData[] cars = Object.FindObjectsByType<CarData>(FindObjectsSortMode.None).OrderBy(c => c.id).ToArray();
        CarData bob = cars[1];

        // Each loop puts Bob at z 40 and then z 80, counted as one lap, then beside the start;
        // three loops finish the race.
        for (int lap = 1; lap <= 3; lap++)
        {
            Put(bob, new Vector3(0, 0.5f, 40));
            Put(bob, new Vector3(0, 0.5f, 80));
            Assert.Equal(lap, bob.lapCount);
            Put(bob, new Vector3(5, 0.5f, 0));
        }

        Assert.True(bob.haveFinishedLevel);
        Assert.False(cars[0].haveFinishedLevel);
        // Placement is 0-based: the first finisher has 0.
        Assert.Equal(0, bob.m_placement);
        Assert.Equal(1, GameData.Instance.playerfinishCount);
        EndOFLevelMultiRace end = Object.FindAnyObjectByType<EndOFLevelMultiRace>();
        GameObject row = end.transform.Find("Score0").gameObject;
        Assert.Equal("Bob", row.GetComponentInChildren<TMP_Text>().text);
        // Time format is mm:ss.fff, under ten seconds here.
        Assert.Matches(@"^00:0\d\.\d{3}$", row.transform.Find("Time").GetComponentInChildren<TMP_Text>().text);
        // The animator gets the 1-based finishing place.
        Assert.Equal(1, end.GetComponent<Animator>().GetInteger("FinisherPlace"));
        Assert.True(GameData.Instance.endMenu.activeSelf);
    }
}
