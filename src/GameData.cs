/*
 * Holds per-match state and saved state behind a static Instance: the coin and best-time save
 * data, the count of finished players, UI references, and a flag set once every player is
 * connected. Awake sets up the singleton and loads the save, except in Battle mode. On the server,
 * Start hooks scene-load completion so that all clients get the countdown RPC once loading ends.
 * Update shows the end menu when every player has finished, and ActiveAllPlayerClientRpc turns on
 * the cars' physics, suspension, attack and control scripts when the race begins. Save and Load
 * use the same file under persistentDataPath, written as JSON of SaveData.
 */
using System.IO;
using TMPro;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Netcode;
using UnityEngine;
using Unity.Cinemachine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class GameData : NetworkBehaviour
{
    public SaveData saveData = new SaveData();
    /// <summary>
    /// Set by Load from the active scene name. For scenes that Load does not map, it keeps its
    /// earlier value, starting at 1.
    /// </summary>
    public int currentLevelIndex = 1;
    public List<PlayerScore> playersData = new();
    public int totalLapCount = 1;
    /// <summary>
    /// Update compares this with the player count and opens the end menu once the two match.
    /// </summary>
    public int playerfinishCount;
    public bool allPlayersIsConnected;

    public static GameData Instance;

    /// <summary>
    /// Alone: no NetworkManager or session, or a server with exactly one client. A client of
    /// someone else is never alone, and only a server may read the connected-client list.
    /// </summary>
    public static bool IsPlayingAlone => NetworkManager.Singleton == null || !NetworkManager.Singleton.IsListening || NetworkManager.Singleton.IsServer && NetworkManager.Singleton.ConnectedClientsList.Count == 1;

    public int currentPlayerIndex;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // GamemodeManager.Instance must already exist when this Awake runs. A duplicate is
            // destroyed before it loads anything.
            if(GamemodeManager.Instance.modeName != "Battle")
                Load();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    void Start()
    {
        if (IsServer && NetworkManager.SceneManager != null)
        {
            // Removed again in OnNetworkDespawn. The two calls must stay paired so the handler
            // does not outlive this object.
            NetworkManager.SceneManager.OnLoadEventCompleted += OnAllPlayersReady;
        }
    }

    void Update()
    {
        // Only the server may read the connected-client list; elsewhere the players are counted by
        // their cars, once a car has finished.
        if(GamemodeManager.Instance.modeName != "Battle")
            if(playerfinishCount > 0 && playerfinishCount == (IsServer ? NetworkManager.Singleton.ConnectedClients.Count : FindObjectsByType<CarData>(FindObjectsSortMode.None).Length))
                ShowLevelFinished();
    }

    public void ShowLevelFinished()
    {
        // endMenu and ui must already be set, either in the Inspector or by FindUI, before this
        // runs.
        endMenu.SetActive(true);
        ui.SetActive(false);
    }

    private void OnAllPlayersReady(string sceneName, LoadSceneMode loadSceneMode, List<ulong> clientsCompleted, List<ulong> clientsTimedOut)
    {
        // Server only. The event fires when the scene load ends across clients, and each client
        // then starts its own countdown.
        StartCountdownClientRpc();
    }

    [ClientRpc]//---------------------------------------------------------------------------------------------------------ClientRpc[1]
    void StartCountdownClientRpc()
    {
        // Expects the scene to hold a Speedometer with an Animator and a LoaddingScreenManager.
        FindAnyObjectByType<Speedometer>().GetComponent<Animator>().SetTrigger("CountdownStart");
        FindFirstObjectByType<LoaddingScreenManager>().DisableLoadingScreen();
    }

    public static void GetCoin(int _quantity)
    {
        // Changes only the data in memory; nothing reaches disk until Save is called.
        Instance.saveData.coins += _quantity;
    }

    public static void Save()
    {
        //RETURN FILE PATH --> STRING
        string dirPath = Path.Combine(Application.persistentDataPath, "Save");
        if (!Directory.Exists(dirPath))
        {
            Directory.CreateDirectory(dirPath);
        }

        string filePath = Path.Combine(dirPath, "Save.json");

        string data = JsonUtility.ToJson(Instance.saveData);

        // Overwrites the whole file on every save.
        File.WriteAllText(filePath, data);
    }

    public void Load()
    {
        string dirPath = Path.Combine(Application.persistentDataPath, "Save");
        string filePath = Path.Combine(dirPath, "Save.json");

        // With no save file, saveData keeps whatever it held before.
        if(Directory.Exists(dirPath) && File.Exists(filePath))
        {
            string data = File.ReadAllText(filePath);

            // Replaces the SaveData object with a new one built from the file.
            Instance.saveData = JsonUtility.FromJson<SaveData>(data);
        }

        Scene currentScene = SceneManager.GetActiveScene();
        // Any scene not listed here leaves currentLevelIndex unchanged.
        switch(currentScene.name)
        {
            case "InGameTemp":
                currentLevelIndex = 1; 
                break;
            case "SnowMap":
                currentLevelIndex = 2;
                break;
            case "SandyMap":
                currentLevelIndex = 3;
                break;
            default:
                Debug.Log("Current map not loaded on the gameData (just used by the saves)");
                break;
        }
    }

    [System.Serializable]public class PlayerScore
    {
        public GameObject playerObject;
        public ulong clientId;
        /// <summary>
        /// Every new entry starts at 'S'.
        /// </summary>
        public char score = 'S';
    }

    [System.Serializable]public class SaveData
    {
        public int coins;
        public List<float> levelBestTimes;
        public List<float> survivalModeBestScores;
    }
    
    public GameObject endMenu;
    public GameObject ui;
    public GameObject waitMenu;
    
    public void FindUI()
    {
        // Looks the object up by name only when no reference is set, so an Inspector assignment
        // takes precedence.
        if(ui == null)        
            ui = GameObject.Find("UI");
        if(endMenu == null)
        {
            endMenu = GameObject.Find("EndMenu");
            // An end menu found by name is hidden at once; one assigned in the Inspector is left
            // as it is.
            if(endMenu != null)
                endMenu.SetActive(false);
        }
    }

    [ClientRpc]//---------------------------------------------------------------------------------------------------------ClientRpc[2]
    public void ActiveAllPlayerClientRpc()
    {
        CarController playerController;
        // Solo path, taken when playing alone: only the first CarController found is enabled.
        // Survival starts its timer at the mode's time limit; other modes start at 0.
        if (IsPlayingAlone)
        {
            playerController = FindFirstObjectByType<CarController>();
            var timer = FindFirstObjectByType<Timer>();
            playerController.GetComponent<SuspensionScript>().enabled = true;

            if(GamemodeManager.Instance.modeName == "Battle")
                playerController.GetComponent<CarAttack>().enabled = true;
                
            if(GamemodeManager.Instance.modeName == "Survival")
                playerController.GetComponent<CarData>().timer = GamemodeManager.Instance.survivalModeTimeLimit;
            else
                playerController.GetComponent<CarData>().timer = 0;
            playerController.enabled = true;
            // Clearing isKinematic lets physics move the car; until then it stays where it
            // spawned.
            playerController.GetComponent<Rigidbody>().isKinematic = false;
        }
        else
        {
            Debug.Log("All players are ready, activating player controls.");
            // Set only on this multiplayer path; the solo path does not touch it.
            allPlayersIsConnected = true;
            
            // Activate all player controls
            foreach (var player in FindObjectsByType<CarController>(FindObjectsSortMode.None))
            {
                Debug.Log($"Activating controls for player with client ID: {player.name}");
                // Every car's timer restarts at 0 here, Survival included, unlike on the solo
                // path.
                player.GetComponent<CarData>().timer = 0;
                player.GetComponent<Rigidbody>().isKinematic = false;
                player.GetComponent<SuspensionScript>().enabled = true;
                
                if(GamemodeManager.Instance.modeName == "Battle")
                    player.GetComponent<CarAttack>().enabled = true;
                player.enabled = true;
            }
        }
    }

    public override void OnNetworkDespawn()
    {
        if (IsServer && NetworkManager.SceneManager != null)
        {
            NetworkManager.SceneManager.OnLoadEventCompleted -= OnAllPlayersReady;
        }
    }
}
