/*
 * Keeps one persistent instance that stores the chosen mode and map, spawns the mode's prefab when
 * a level starts, and decides what crossing the finish line does. The menu sets modeName through
 * the client RPC and the map through SetMapName before the level loads. StartMode then switches on
 * that string, and FinishLineBehavior later switches on the same string. TriggerEndMenu is shared
 * by the finish handlers: it swaps the race UI for the end menu and freezes cars. The mode strings
 * must match exactly here and in Timer, which also compares against "Survival".
 */
using Unity.Netcode;
using UnityEngine;
using FMODUnity;
using UnityEngine.UI;

public class GamemodeManager : NetworkBehaviour
{
    /// <summary>
    /// Read by StartMode, FinishLineBehavior and TriggerEndMenu. An empty or unknown value reaches
    /// the warning branch in StartMode and makes FinishLineBehavior return false.
    /// </summary>
    public string modeName = "";

    [Header("Circuit Modes")]
    [Header("Solo Modes")]
    [SerializeField] private GameObject timeTrialModePrefab;
    [SerializeField] private GameObject survivalModePrefab;
    /// <summary>
    /// The survival timer's starting value, also shown by Timer while the player's car controller
    /// is inactive.
    /// </summary>
    public float survivalModeTimeLimit;
    /// <summary>
    /// This and the two increments below are applied each time the owner crosses the finish line in
    /// Survival.
    /// </summary>
    [SerializeField] private float survivalTimeIncrement;
    [SerializeField] private float survivalSpeedIncrement;
    [SerializeField] private float survivalAccelIncrement;

    [Header("Multiplayer Modes")]
    [SerializeField] private GameObject raceModePrefab;

    [Header("Arena Modes")]
    [SerializeField] private GameObject battleModePrefab;

    [Header("Minimaps")]
    [SerializeField] private Texture[] miniMapTextures;
    [SerializeField] private GameObject miniMapUI;
    public static GamemodeManager Instance { get; private set; }
    /// <summary>
    /// Set from the menu before the level loads, and matched against scene names in AddMiniMap.
    /// </summary>
    private string mapName;

    // Victory Sound
    [SerializeField] private EventReference victorySound;

    /// <summary>
    /// The first instance survives scene loads. Any later copy destroys its whole GameObject, so
    /// its serialized settings never take effect.
    /// </summary>
    private void Awake()
    {
        // Ensure only one instance exists
        if (Instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }
    
    /// <summary>
    /// GameData.FindUI runs after the switch even when the mode is unrecognized and nothing was
    /// spawned.
    /// </summary>
    public void StartMode()
    {
        Debug.Log("Starting mode: " + modeName);
        switch (modeName)
        {

            // Solo Modes
            case "TimeTrial":
                StartTimeTrialMode();
                break;
            case "Survival":
                StartSurvivalMode();
                break;

            // Multiplier Modes
            case "Race":
                StartRaceMode();
                break;

            // Arena Modes
            case "Battle":
                 StartBattleMode();
                 break;
            default:
                 Debug.LogWarning("Gamemode not recognized: " + modeName);
                 break;
         }
         
         GameData.Instance.FindUI();
    }

    void StartSurvivalMode()
    {
         Instantiate(survivalModePrefab);
         // Sets the timer on whichever CarData FindFirstObjectByType returns.
         FindFirstObjectByType<CarData>().timer = survivalModeTimeLimit;
         FindFirstObjectByType<AchievementManager>().IncrementAchievementObjective("PlaySurvival");
    }

    void StartTimeTrialMode()
    {
        Instantiate(timeTrialModePrefab);
        // One lap. LapCountUI shows lapCount + 1 over this total.
        GameData.Instance.totalLapCount = 1;
        FindFirstObjectByType<AchievementManager>().IncrementAchievementObjective("PlayTimeAttack");
    }

    void StartRaceMode()
    {
        var splineNavi = Instantiate(raceModePrefab);
        // The minimap is parented under child 0 of the spawned race prefab, so that child must be
        // a UI object.
        AddMiniMap(splineNavi.transform.GetChild(0).gameObject);
        // Three laps. RaceFinishLine ends the race once lapCount reaches this value.
        GameData.Instance.totalLapCount = 3;
        FindFirstObjectByType<AchievementManager>().IncrementAchievementObjective("PlayRace");
    }

    void StartBattleMode()
    {
        // Only the server instantiates and spawns the battle object, but the achievement below is
        // incremented on every peer that runs StartMode.
        if (IsServer)
        {
            GameObject battleMode = Instantiate(battleModePrefab);

            // Prefers a NetworkObject on the root. Otherwise it spawns the first one found in the
            // children. Spawn(false) keeps the object from being destroyed on a scene change.
            NetworkObject netObj = battleMode.GetComponent<NetworkObject>();
            if (netObj != null && !netObj.IsSpawned && IsServer)
                netObj.Spawn(false);
            else if (battleMode.GetComponentInChildren<NetworkObject>() != null && IsServer)
            {
                NetworkObject netobj = battleMode.GetComponentInChildren<NetworkObject>();
                if (!netobj.IsSpawned && IsServer)
                    netobj.Spawn(false);
            }


        }
        AchievementManager.Instance.IncrementAchievementObjective("PlayBattle");
    }


    /// <summary>
    /// Sets modeName on the clients that receive the RPC.
    /// </summary>
    [ClientRpc]
    public void SetModeNameClientRpc(string _modeName)
    {
        modeName = _modeName;
    }

    public void SetMapName(string _mapName)
    {
        mapName = _mapName;
    }

    public string GetMapName()
    {
        return mapName;
    }

    /// <summary>
    /// Maps known map names to a texture index. Any other name logs and falls back to index 0. For
    /// index 0, miniMapScale keeps the prefab's value, while indices 1 and 2 set it explicitly.
    /// </summary>
    void AddMiniMap(GameObject _targetUi)
    {
        var minimap = Instantiate(miniMapUI, _targetUi.transform);
        int mapNumber = -1;
        switch (mapName)
        {
            case "InGameTemp":
                mapNumber = 0;
                break;
            case "SnowMap":
                mapNumber = 1;
                break;
            case "SandyMap":
                mapNumber = 2;
                break;
            default:
                Debug.Log("HELLO THIS IS THE MAP, mapName = " + mapName);

                mapNumber = 0;
                break;
        }

            // The texture is assigned before SetNativeSize so the image takes that texture's pixel
            // size.
            minimap.transform.Find("MiniMapMask/MiniMapContent/MiniMapImage").GetComponent<RawImage>().texture = miniMapTextures[mapNumber];

        minimap.transform.Find("MiniMapMask/MiniMapContent/MiniMapImage").GetComponent<RawImage>().SetNativeSize();

        if (mapNumber == 0)
        {
            minimap.GetComponent<updateMiniMap>().miniMapOffsetX = -570;
            minimap.GetComponent<updateMiniMap>().miniMapOffsetY = 770;

            minimap.GetComponent<RectTransform>().position = new Vector3(150, minimap.transform.position.y, minimap.transform.position.z);
        }
        else if (mapNumber == 1)
        {
            minimap.GetComponent<updateMiniMap>().miniMapOffsetX = -355;
            minimap.GetComponent<updateMiniMap>().miniMapOffsetY = 890;
            minimap.GetComponent<updateMiniMap>().miniMapScale = 0.5f;

            minimap.GetComponent<RectTransform>().position = new Vector3(230, minimap.transform.position.y, minimap.transform.position.z);
        }
        else if (mapNumber == 2)
        {
            minimap.GetComponent<updateMiniMap>().miniMapOffsetX = 204.8f;
            minimap.GetComponent<updateMiniMap>().miniMapOffsetY = -380.2f;
            minimap.GetComponent<updateMiniMap>().miniMapScale = 0.28f;

            minimap.GetComponent<RectTransform>().position = new Vector3(230, minimap.transform.position.y, minimap.transform.position.z);
        }
    }

    /// <summary>
    /// Returns true only when the handler ended the run: the owner in TimeTrial, or a car finishing
    /// its laps in Race. Survival, Battle and unknown modes return false.
    /// </summary>
    public bool FinishLineBehavior(bool _isOwner, CarData _carData)
    {
        switch (modeName)
        {
            case "TimeTrial":
                return TimeTrialFinishLine(_isOwner, _carData);
            case "Survival":
                return SurvivalFinishLine(_isOwner, _carData);
            case "Race":
                return RaceFinishLine(_isOwner, _carData);
        }
        return false;

    }

    bool TimeTrialFinishLine(bool _isOwner, CarData _carData)
    {
        if (_isOwner)
        {
            // Passing null makes TriggerEndMenu freeze every car in the scene, not only the
            // owner's.
            TriggerEndMenu(null);
            FindAnyObjectByType<EndOfLevelScreen>().ActualiseEndTimer(_carData.timer);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Hides GameData's in-race UI and shows its end menu, then applies the mode's extras. Survival
    /// pushes the score; TimeTrial and Race stop the first "Music"-tagged emitter and start the
    /// victory sound. It then freezes the given car, or every CarData car when given null, by
    /// disabling CarController and zeroing its velocity.
    /// </summary>
    public void TriggerEndMenu(CarData _carData)
    {
     
        GameData.Instance.ui.SetActive(false);
        GameData.Instance.endMenu.SetActive(true);
        if (Instance.modeName == "Survival")
            FindAnyObjectByType<EndOfLevelSurvival>().ActualiseEndScore(FindAnyObjectByType<SurvivalScoreCalculator>().scoreAmount);
        if (Instance.modeName == "TimeTrial" || Instance.modeName == "Race")
        {
            GameObject.FindGameObjectsWithTag("Music")[0].GetComponent<StudioEventEmitter>().Stop();
            AudioManager.instance.InitializeMusic(victorySound);
        }
        
        if (_carData != null)
        {
            _carData.transform.GetComponent<CarController>().enabled = false;
            _carData.transform.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
        }
        else
        {           foreach (var car in FindObjectsByType<CarData>(FindObjectsSortMode.None))
            {
                car.transform.GetComponent<CarController>().enabled = false;
                car.transform.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
            }
        }
    }

    bool SurvivalFinishLine(bool _isOwner, CarData _carData)
    {
        // Add time to the timer
        if (_isOwner)
        {
            // Example: a timer at 30 with an increment of 10 becomes 40.
            _carData.timer += survivalTimeIncrement;
            _carData.transform.GetComponent<CarController>().IncrementSurvivalModeStats(survivalSpeedIncrement, survivalAccelIncrement);
            // Add 1 hp if the HP bar is not max
            if (_carData.playerHP.GetPlayerHP() < 6)
                _carData.playerHP.AddHP(1);

            // Survival never ends at the finish line, so both paths return false.
            return false;
        }
        return false;
    }

    bool RaceFinishLine(bool _isOwner, CarData _carData)
    {
        // End the race when player has completed all laps
       if (_carData.lapCount >= GameData.Instance.totalLapCount)
       {

             // Only the locally owned car opens the end menu and is frozen, but every finishing
             // car is passed to the ranking screen below.
             if (_carData.IsOwner)
             {
                TriggerEndMenu(_carData);
             }
           

            FindAnyObjectByType<EndOFLevelMultiRace>().ActualisClassement(_carData);
          
            return true;
        }
        return false;
    }

    public override void OnDestroy()
    {
    }
}
