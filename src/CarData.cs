/*
 * Holds the per-car networked race state (timer, lap count, map progress, placement, HP) and
 * drives it each frame. Update does owner-only lookups, handles the reset input, counts the cars
 * ahead to set the placement, and runs the timer upward or, in Survival, downward to zero. When
 * the owned car crosses the finish trigger, it sends an RPC so that every client increments
 * lapCount and asks GamemodeManager whether the car has finished. Start subscribes to active-scene
 * changes and OnDestroy unsubscribes; on a scene change the server despawns the car.
 */
using Unity.Netcode;
using UnityEngine;
using Steamworks;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System.Linq;
using UnityEngine.InputSystem;

public class CarData : NetworkBehaviour
{
    public float timer;
    public bool haveFinishedLevel;
    public int lapCount;
    /// <summary>
    /// Progress along the track, compared against the other cars in Update to rank them; written
    /// only through SetMapAdvencement.
    /// </summary>
    public float m_mapAdvencementPercentage;
    /// <summary>
    /// Zero-based count of the cars ahead of this one, so 0 means first place.
    /// </summary>
    public int m_placement;
    [SerializeField] public int hpMax;
    [SerializeField] public int hp;
    [SerializeField] private float invicibilityTimeAmount = 2f;
    /// <summary>
    /// Seconds of wall-damage immunity left; OnCollisionEnter sets it and Update counts it down to
    /// 0.
    /// </summary>
    private float invicibilityTime;
    public int id;
    public PlayerHP playerHP;
    InputAction resetAction;

    public Friend ownerFriend;
    public string m_name;
    TriggerFinishLine[] triggerFinishLine;

    void Start()
    {
        
        // The handler is removed in OnDestroy, so a destroyed car stops receiving scene events.
        SceneManager.activeSceneChanged += HandleActiveSceneChanged;
        hp = hpMax;
        resetAction = InputSystem.actions.FindAction("Reset");

        if (IsOwner)
        {
            GetComponent<CarAudio>().enabled = true;
            // Only the owner collects the finish-line triggers, because only the owner resets them
            // in OnTriggerEnter.
            triggerFinishLine = FindObjectsByType<TriggerFinishLine>(FindObjectsSortMode.None);
        }

        m_mapAdvencementPercentage = 0;
    }

    public override void OnDestroy()
    {
        SceneManager.activeSceneChanged -= HandleActiveSceneChanged;
        base.OnDestroy();
    }

    void HandleActiveSceneChanged(Scene current, Scene next)
    {
        // Only the server may despawn, and the spawned check skips objects that are already
        // despawned.
        if (IsServer && NetworkObject != null && NetworkObject.IsSpawned)
        {
            NetworkObject.Despawn(true); // 'true' entraîne la destruction de l'objet
        }
    }

    void GetSteamFriendProfile()
    {
       
    }

    public void RemoveHP(int _amount)
    {
        hp -= _amount;
        // Clamped to 0..hpMax, so hp 1 minus 3 gives 0, not -2.
        hp = Mathf.Clamp(hp, 0, hpMax);
        if (IsOwner)
        {
            playerHP.RemoveHP();
        }

        if (ScreenDamageTest.Instance != null)
        {
            ScreenDamageTest.Instance.TriggerHurt();
        }
    }
    void Update()
    {
        
        if(IsOwner)
        {
            // Searches again if no finish-line trigger existed when Start ran.
            if(triggerFinishLine.Count() == 0)
            {
                triggerFinishLine = FindObjectsByType<TriggerFinishLine>(FindObjectsSortMode.None);
            }
            if (resetAction.WasPressedThisFrame())
            {
                // Despawns the network objects first, then reloads the scene for everyone.
                ClearMapOfNetworkObjects();
                RestartMap();
            }
            
            // The HP UI is bound lazily and given a back-reference to this car.
            if(playerHP == null)
            {
                playerHP = FindAnyObjectByType<PlayerHP>();
                playerHP.carData = this;
            }
        }

        if (!haveFinishedLevel) //ont FindAnyObjectByType une liste de player et si on est 1e on est 1 si on est 2e on est 2
        {
            // Counts every other car that is further along or already finished. For example, with
            // progress 0.2 for this car, 0.5 for another and a third car finished, the placement
            // is 2.
            m_placement = 0;

            foreach(CarData _carData in FindObjectsByType<CarData>(FindObjectsSortMode.None))
            {
                if (_carData != this)
                {
                    if (_carData.m_mapAdvencementPercentage > m_mapAdvencementPercentage || _carData.haveFinishedLevel)
                    {
                        m_placement += 1;
                    }
                }
            }
          

            // Copies not owned here derive their finish state from lapCount; the owner sets it
            // through SendInfoClientRpc instead.
            if (!IsOwner)
            {
                if (lapCount >= GameData.Instance.totalLapCount)
                {
                    haveFinishedLevel = true;
                }
            }
        }

        if (FindAnyObjectByType<Timer>() != null && IsOwner)
        {
            // Gives the Timer a reference to the owned car only if it has none yet.
            if (FindAnyObjectByType<Timer>().carData == null)
            {
                FindAnyObjectByType<Timer>().carData = this;
            }
        }

        if (GamemodeManager.Instance.modeName != "Survival")
        {
            // The chronometer runs until this car has finished, once all players are connected or
            // when playing alone.
            if ((GameData.Instance.allPlayersIsConnected || GameData.IsPlayingAlone) && !haveFinishedLevel) // chronometer
            {
                timer += Time.deltaTime;
            }
        }
        else
        {
            if (GamemodeManager.Instance.modeName == "Survival")
            {
                // Survival counts down, floored at 0. At 0 the run ends: the car is marked
                // finished, counted, the end menu opens, the controller is disabled and the car is
                // stopped.
                timer = Mathf.Max(timer - Time.deltaTime, 0);

                if (timer <= 0 && !haveFinishedLevel)
                {
                    haveFinishedLevel = true;
                    GameData.Instance.playerfinishCount++;
                    GamemodeManager.Instance.TriggerEndMenu(this);
                    GetComponent<CarController>().enabled = false;
                    GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
                }
            }
        }


        // Decrements toward 0 and snaps to exactly 0 once it reaches or passes it.
        if (invicibilityTime > 0)
        {
            invicibilityTime -= Time.deltaTime;
        }
        else
        {
            invicibilityTime = 0;
        }
        

    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Arrival") && !haveFinishedLevel && other.GetComponent<FinishLevel>().GetCanPassFinalLine() && IsOwner)
        {
            Debug.Log("uyoyoyo");
           

            foreach (var _triggerFinishLine in triggerFinishLine)
            {
                Debug.Log("Reset des trigger finish line");
                _triggerFinishLine.alreadyPassed = false; // pour éviter que le chrono s'arrête d'un coup quand on est en retard sur un tour
            }

            // Informs FinishLevel that the line can no longer be passed, passing this car along.
            other.GetComponent<FinishLevel>().SetCanPassFinalLine(false,this);
            // The server calls the ClientRpc directly, while a client goes through the ServerRpc,
            // which relays it. Either way, all clients run the lap increment.
            if (IsServer)
            {
                SendInfoClientRpc();
            }
            else
            {
                SendInfoServerRpc();
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Falling out of the map triggers death handling and zeroes the velocity; in Survival it
        // also costs 1 HP, with no invincibility check.
        if(collision.gameObject.tag == "OutMap" && IsOwner)
        {
            FindAnyObjectByType<DeathCondition>().TriggerDeath();
            GetComponent<CarController>().rb.linearVelocity = Vector3.zero;
            if(GamemodeManager.Instance.modeName == "Survival")
            {
                RemoveHP(1);
            }
        }
        // A wall hit costs the owner's car 1 HP, then walls deal no damage for
        // invicibilityTimeAmount seconds (2 by default).
        if (collision.gameObject.tag == "Wall" && GamemodeManager.Instance.modeName == "Survival" && invicibilityTime<= 0 && IsOwner)
        {
            RemoveHP(1);
            invicibilityTime = invicibilityTimeAmount;
        }
    }

    public void RestartMap()
    {
        string currentSceneName = SceneManager.GetActiveScene().name;
        // Reloads the active scene by name through Netcode's scene manager, and Single mode
        // replaces every loaded scene.
        NetworkManager.Singleton.SceneManager.LoadScene(currentSceneName, LoadSceneMode.Single);
    }

    public void ClearMapOfNetworkObjects()
    {
        if (NetworkManager.Singleton.IsServer)
        {
            // On parcourt TOUS les objets du réseau
            var allNetworkObjects = FindObjectsByType<NetworkObject>(FindObjectsSortMode.None);

            foreach (var netObj in allNetworkObjects)
            {
                // Every network object except the one carrying GamemodeManager is despawned and
                // destroyed.
                if(netObj.GetComponent<GamemodeManager>() == null)
                {
                    netObj.Despawn(true);
                }
            }
        }
    }


    #region Pos
    [ClientRpc]
    public void SetCarDataFriendClientRpc(ulong steamId)
    {
        // Builds the Steam Friend from the ID received and takes the display name from it.
        Friend _friend = new Friend(steamId);
        ownerFriend = _friend;
        m_name = _friend.Name;
    }

    [ClientRpc]
    public void SetCarDataNameClientRpc(string name)
    {
        m_name = name;
    }
    #endregion

    public void SetMapAdvencement(float _value)
    {
        // Accepts a new value when it rises by less than 0.3 (any decrease included) or by more
        // than 1. From 0.5, a value of 0.6 is accepted, 0.9 is rejected and 1.6 is accepted.
        if(_value - m_mapAdvencementPercentage < 0.3f || _value - m_mapAdvencementPercentage >1)
        {
            m_mapAdvencementPercentage = _value;
        }
    }

    [ServerRpc]
    void SendInfoServerRpc()
    {
        // Runs on the server and relays the lap event to all clients.
        SendInfoClientRpc();
    }

    [ClientRpc]
    void SendInfoClientRpc()
    {
        lapCount += 1;
        // FinishLineBehavior receives the owner flag and decides whether this lap completes the
        // race.
        if (GamemodeManager.Instance.FinishLineBehavior(IsOwner,this))
        {
            haveFinishedLevel = true;
            GameData.Instance.playerfinishCount++;
        }
        
    }
}
