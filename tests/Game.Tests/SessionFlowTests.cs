/*
 * Drives the game through the stub host from the main menu to the end of the race countdown, and
 * judges each stage only by what it leaves in the scene. Tests load scenes with SceneManager and
 * advance frames with Host.Step or Host.Run. They reach the game through the Program helpers,
 * which click menu buttons by text, start a solo session or play the countdown. Some tests hook
 * SceneManager.sceneLoaded to add objects to the map, so the hook must be in place before the map
 * is loaded.
 */
using System.IO;
using System.Linq;
using FMODUnity;
using Stubs;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Jobs S1-S4: from the menu to the end of the countdown.</summary>
public class SessionFlowTests : GameTest
{
    [Fact]
    public void S1_PersistentSingletonsKeepTheirFirstInstanceAcrossSceneLoads()
    {
        SceneManager.LoadScene(KartScenes.Menu);
        Host.Step();
        // Tuple equality compares each of the four managers, so a single replaced instance fails
        // the test. The tuple is taken after one Step on the first menu load.
        var first = (GamemodeManager.Instance, LobbyManager.Instance, SingletonSettings.Instance, AchievementManager.Instance);

        // The menu is loaded a second time and run for 0.1 s. The same four instances must remain,
        // with exactly one object of each type, so the copies from the second load neither
        // replaced nor joined the first.
        SceneManager.LoadScene(KartScenes.Menu);
        Host.Run(0.1f);

        Assert.Equal(first, (GamemodeManager.Instance, LobbyManager.Instance, SingletonSettings.Instance, AchievementManager.Instance));
        Assert.Single(Object.FindObjectsByType<GamemodeManager>(FindObjectsSortMode.None));
        Assert.Single(Object.FindObjectsByType<LobbyManager>(FindObjectsSortMode.None));
        Assert.Single(Object.FindObjectsByType<SingletonSettings>(FindObjectsSortMode.None));
        Assert.Single(Object.FindObjectsByType<AchievementManager>(FindObjectsSortMode.None));
    }

    [Fact]
    public void S2_SoloChoiceHostsAndLoadsTheMapThroughTheNetworkSceneManager()
    {
        // StartSolo reports success as a bool. A solo start must leave this process as host, the
        // map as the active scene and the chosen mode name on GamemodeManager.
        Assert.True(Program.StartSolo("Survival"));

        Assert.Equal(KartScenes.Map, SceneManager.GetActiveScene().name);
        Assert.True(NetworkManager.Singleton.IsHost);
        Assert.Equal("Survival", GamemodeManager.Instance.modeName);
        Assert.Equal(KartScenes.Map, GamemodeManager.Instance.GetMapName());
    }

    [Fact]
    public void S2_MultiplayerChoiceLoadsTheSteamMenuWithoutHosting()
    {
        // The Steam menu is registered as a scene holding one plain object, so reaching it can be
        // checked by scene name alone.
        Host.RegisterScene("MainMenuSteam", () => new GameObject("SteamMenu"));
        SceneManager.LoadScene(KartScenes.Menu);
        Host.Step();

        // Mode, map and Start are picked by button text. A multiplayer choice must change scene
        // while no network session listens and no NetworkStartUI exists.
        Program.Click("Race");
        Program.Click(KartScenes.Map);
        Program.Click("Start");

        Assert.Equal("MainMenuSteam", SceneManager.GetActiveScene().name);
        Assert.Equal("Race", GamemodeManager.Instance.modeName);
        Assert.False(NetworkManager.Singleton.IsListening);
        Assert.Null(Object.FindAnyObjectByType<NetworkStartUI>());
    }

    [Fact]
    public void S3_LevelStartsTheModeSpawnsTheOwnedCarAndLoadsTheSave()
    {
        // The save is written before starting so that the level can be seen loading it: 7 coins
        // and a best time of 12.5 at index 0.
        Directory.CreateDirectory(Path.Combine(dataPath, "Save"));
        File.WriteAllText(Path.Combine(dataPath, "Save", "Save.json"), "{\"coins\":7,\"levelBestTimes\":[12.5]}");

        Assert.True(Program.StartSolo("TimeTrial"));

        Assert.NotNull(GameObject.Find("TimeTrialMode(Clone)"));
        Assert.Equal(1, GameData.Instance.totalLapCount);
        Assert.Equal(1, GameData.Instance.currentLevelIndex);
        Assert.Equal(7, GameData.Instance.saveData.coins);
        Assert.Equal(12.5f, GameData.Instance.saveData.levelBestTimes[0]);
        Assert.Same(GameObject.Find("UI"), GameData.Instance.ui);
        Assert.False(GameData.Instance.endMenu.activeSelf);
        // Starting a time trial must complete the PlayTimeAttack achievement exactly once.
        Assert.Equal(1, AchievementManager.Instance.GetCompletedAchievements().Count(a => a.objective.objectiveID == "PlayTimeAttack"));

        // The single car must be owned by the host (client id 0), sit on the Spawn object, have a
        // texture on its material and be client 0's player object.
        CarData car = Object.FindAnyObjectByType<CarData>();
        Assert.True(car.IsOwner);
        Assert.Equal(0ul, car.NetworkObject.OwnerClientId);
        Assert.Equal(GameObject.Find("Spawn").transform.position, car.transform.position);
        Assert.NotNull(car.GetComponentInChildren<Renderer>().material.GetTexture("_Texture"));
        Assert.Same(car.NetworkObject, NetworkManager.Singleton.ConnectedClients[0].PlayerObject);
    }

    [Fact]
    public void S3_AnIntroWithoutNetworkObjectGivesWayToACarPerClientEvenWithoutALobbyManager()
    {
        GameObject intro = Host.MakePrefab("Intro");
        // The intro prefab has no NetworkObject. This hook sets it as CharacterSpawner's intro
        // whenever the map loads.
        SceneManager.sceneLoaded += (scene, _) => { if (scene.name == KartScenes.Map) Object.FindAnyObjectByType<CharacterSpawner>().cinematiqueStart = intro; };
        // A menu without a LobbyManager: none is ever the instance.
        SceneManager.LoadScene(KartScenes.Menu);
        // Disabling the menu's LobbyManager and clearing its static Instance by reflection leaves
        // the session with no lobby manager.
        Object.FindAnyObjectByType<LobbyManager>().gameObject.SetActive(false);
        typeof(LobbyManager).GetProperty("Instance").SetValue(null, null);
        Host.Step();
        Program.Click("TimeTrial");
        Program.Click(KartScenes.Map);
        Program.Click("Start");

        // After 1 s the intro shows and no car exists yet. A second client then joins, and after
        // 4.5 s more the intro is gone and there is one car for each of client ids 0 and 1.
        Host.Run(1f);
        Assert.NotNull(GameObject.Find("Intro(Clone)"));
        Assert.Null(Object.FindAnyObjectByType<CarData>());
        Assert.True(Host.ConnectClient(1));
        Host.Run(4.5f);
        Assert.Null(GameObject.Find("Intro(Clone)"));
        Assert.Equal(new ulong[] { 0, 1 }, Object.FindObjectsByType<CarData>(FindObjectsSortMode.None).Select(c => c.NetworkObject.OwnerClientId).OrderBy(id => id));
    }

    [Fact]
    public void S4_WithoutASessionStartWithoutNetworkStartsTheCountdown()
    {
        // The NetworkManager is never started, so the map loads with neither host nor client.
        SceneManager.LoadScene(KartScenes.Menu); // its NetworkManager is not started
        Host.Step();
        // The hook adds a StartWithoutNetwork object to every scene loaded after this point, which
        // here is only the map.
        SceneManager.sceneLoaded += (scene, _) => new GameObject("StartWithoutNetwork", typeof(StartWithoutNetwork));
        SceneManager.LoadScene(KartScenes.Map);
        Host.Step();

        Assert.True(Program.CountdownStarted());
        Assert.False(Object.FindAnyObjectByType<LoaddingScreenManager>().LoadingCanvas.enabled);
    }

    [Fact]
    public void S4_CountdownEndFreesTheCar()
    {
        // The hook is installed before StartSolo so that the map it loads gets the
        // StartWithoutNetwork object.
        SceneManager.sceneLoaded += (scene, _) => new GameObject("StartWithoutNetwork", typeof(StartWithoutNetwork));
        Assert.True(Program.StartSolo("TimeTrial"));
        CarData car = Object.FindAnyObjectByType<CarData>();
        // With one player, StartWithoutNetwork starts the countdown too.
        Assert.Equal(2, Host.AnimatorTriggers(Object.FindAnyObjectByType<Speedometer>().GetComponent<Animator>()).Count(t => t == "CountdownStart"));
        Assert.False(Object.FindAnyObjectByType<LoaddingScreenManager>().LoadingCanvas.enabled);
        // Until the countdown ends the car is held: its controller is off and its rigidbody is
        // kinematic.
        Assert.False(car.GetComponent<CarController>().enabled);
        Assert.True(car.GetComponent<Rigidbody>().isKinematic);

        Program.PlayCountdown();

        // A finished countdown plays three number sounds and one go sound, then frees the car with
        // its timer still at 0.
        Assert.Equal(3, RuntimeManager.Played.Count(p => p == "event:/CountdownNumber"));
        Assert.Contains("event:/CountdownGo", RuntimeManager.Played);
        Assert.True(car.GetComponent<CarController>().enabled);
        Assert.True(car.GetComponent<SuspensionScript>().enabled);
        Assert.False(car.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(0f, car.timer);
    }
}
