/*
 * Shows the results of a networked race. When a car finishes, ActualisClassement passes it to
 * addFinisher, which gives it a zero-based place equal to the number of cars already flagged as
 * finished. On a peer that owns one of the finishers, addFinisher then fills one Score row per
 * finisher and moves the animator to the new car's place. Restart and LoadTitleScene move peers to
 * another scene through Netcode's scene manager, and the server despawns player objects before a
 * restart.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EndOFLevelMultiRace : NetworkBehaviour
{
    /// <summary>
    /// Results rows indexed by a car's zero-based m_placement, so there must be at least as many
    /// rows as cars that can finish.
    /// </summary>
    [SerializeField] private GameObject[] Score;

    [SerializeField] private int nBMaxPlayer;

    [SerializeField] private Animator m_animator;

    [SerializeField] private GameObject achievementPreviewPrefab;
    [SerializeField] private Transform achievementPos;

    void Start()
    {
        if (m_animator == null) m_animator = gameObject.GetComponent<Animator>();
        m_animator.enabled = true;
    }

    /// <summary>
    /// ActualisZation du classement lors de la disparition d'un joueur (voiture non networkObject et spawn en tant que Joueur)
    /// </summary>
    public void ActualisClassement(CarData _cardata)
    {
        // Ranks the given car first, against the cars already flagged as finished.
        addFinisher(0, _cardata);
        List<CarData> _list = FindObjectsByType<CarData>(FindObjectsSortMode.None).ToList();
        foreach (CarData car in _list)
        {
            if (!car.haveFinishedLevel)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Only _cardata gets a new place here; earlier finishers keep the m_placement they were given
    /// when they finished. Example: with two cars already flagged, _cardata gets place 2, fills
    /// Score[2], and the animator receives 3.
    /// </summary>
    private void addFinisher(int nbfinish, CarData _cardata)
    {
        List<CarData> finisher = new List<CarData>();
        bool isOwner = false;
        List<CarData> _list = FindObjectsByType<CarData>(FindObjectsSortMode.None).ToList();
        foreach (CarData car in _list)
        {
            Debug.Log(car.m_name + " Placement :" + car.m_placement + " MapAdvencement :" + car.m_mapAdvencementPercentage + " HaveFinished :" + car.haveFinishedLevel);
            if (car.haveFinishedLevel)
            {
                finisher.Add(car);
                // Lets the rows fill on a peer whose own car finished earlier, not only on the
                // peer whose car is finishing now.
                if (car.IsOwner) isOwner = true;
            }
        }
        _cardata.m_placement = finisher.Count;
        finisher.Add(_cardata);
        //UI Winner si owner
        if (_cardata.IsOwner)
        {
            isOwner = true;
            // The achievement preview and the Continue focus appear only on the peer that owns the
            // finishing car.
            AchievementManager.Instance.ShowAchievements(achievementPreviewPrefab, achievementPos);
            AchievementManager.Instance.EndOfLevelReset();
            transform.Find("Buttons").Find("Continue").GetComponent<Button>().Select();
        }
        if (isOwner)
        {
            foreach (CarData endedPlayer in finisher)
            {
                Score[endedPlayer.m_placement].GetComponent<LobbyPlayerItem>().SetPlayerInfo(endedPlayer.ownerFriend);
                Debug.Log("PlayerInfoLoaded");
                Debug.Log("Timer : " + endedPlayer.timer);
                // Formats seconds as mm:ss.mmm; for example, 75.25 becomes 01:15.250.
                Score[endedPlayer.m_placement].transform.Find("Time").GetComponentInChildren<TMPro.TMP_Text>().text =
                    string.Format("{0:00}:{1:00}.{2:000}", Mathf.Floor(endedPlayer.timer / 60), Mathf.FloorToInt(endedPlayer.timer % 60), Mathf.FloorToInt(endedPlayer.timer * 1000f % 1000f));
            }
            int finalColumn = _cardata.m_placement + 1;
            m_animator.SetInteger("FinisherPlace", finalColumn);
        }
    }


    public void Restart()
    {
        //detruire toute les voitures instanciés via le scriptPlayerManager géré par network object Spawn
        if (NetworkManager.Singleton.IsServer)
        {
            foreach (var client in NetworkManager.Singleton.ConnectedClientsList)
            {
                if (client.PlayerObject != null)
                {
                    client.PlayerObject.Despawn();
                }
            }
        }

        //restart the gamemod as client and server
        string currentSceneName = SceneManager.GetActiveScene().name;
        // Runs on every peer, after the server has despawned the player objects.
        NetworkManager.Singleton.SceneManager.LoadScene(currentSceneName, LoadSceneMode.Single);
    }

    //Load the name Scene
    public void LoadTitleScene(string sceneName)
    {
        // Sets the time scale back to 1 on every peer, including clients that do not load the
        // scene themselves.
        Time.timeScale = 1f;
        if (NetworkManager.Singleton.IsServer)
        {
            NetworkManager.Singleton.SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
        }
    }
}
