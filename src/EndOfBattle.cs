/*
 * Shows the end-of-battle scoreboard. LoadEndScreen shows the achievement preview and sorts the
 * kill counts into descending order, keeping each player's info paired with its count. It then
 * writes the logo, name and kill count into one Score row per player and tells the animator how
 * many rows to show. Restart and LoadTitleScene move peers to another scene, and the server
 * despawns player objects and the shared allUI object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EndOfBattle : MonoBehaviour
{
    [SerializeField] private GameObject[] Score;

    [SerializeField] private Animator m_animator;

    [SerializeField] private GameObject achievementPreviewPrefab;
    [SerializeField] private Transform achievementPos;
    [SerializeField] private NetworkObject allUI;
    [SerializeField] private NetworkObject endUI;

    void Start()
    {
        if (m_animator == null) m_animator = gameObject.GetComponent<Animator>();
        m_animator.enabled = true;
    }

    void Update()
    {
        
    } 

    /// <summary>
    /// kills and playerInfo are parallel lists and are sorted in place, so the caller sees the new
    /// order. playerInfo and Score need at least kills.Count entries. Each row's "Time" text holds
    /// the kill count.
    /// </summary>
    public void LoadEndScreen(List<int> kills, List<imageactualiser> playerInfo)
    {
        AchievementManager.Instance.ShowAchievements(achievementPreviewPrefab, achievementPos);
        AchievementManager.Instance.EndOfLevelReset();
        transform.Find("Buttons").Find("Continue").GetComponent<Button>().Select();
        SortKillsAndPlayers(kills, playerInfo);
        Debug.Log("KILLCOUNT : " + kills.Count + " PLAYERINFOCOUNT : " + playerInfo.Count);
        for (int i = 0; i < kills.Count; i++)
        {
            Score[i].transform.Find("PlayerLogo").GetComponent<RawImage>().texture = playerInfo[i].playerico.texture;
            Score[i].transform.Find("PlayerName").GetComponentInChildren<TMPro.TMP_Text>().text = playerInfo[i].playerPseudo;
            Score[i].transform.Find("Time").GetComponentInChildren<TMPro.TMP_Text>().text = kills[i].ToString();
        }
        m_animator.SetInteger("FinisherPlace", kills.Count);
    }

    /// <summary>
    /// Selection sort: each pass finds the largest remaining count and swaps it, together with the
    /// playerInfo entry at the same index, into position i. Example: kills [2, 5, 3] become [5, 3,
    /// 2], and the info entries follow. Among equal counts the first one found wins the pass,
    /// because only a strictly larger count moves index.
    /// </summary>
    private void SortKillsAndPlayers(List<int> kills, List<imageactualiser> playerInfo)
    {
        int finisherCount = kills.Count;
        for (int i = 0; i < finisherCount - 1; i++)
        {
            int index = i;
            for(int j = i + 1; j < finisherCount; j++)
            {
                if (kills[j] > kills[index])
                    index = j;
            }
            int temp = kills[i];
            kills[i] = kills[index];
            kills[index] = temp;

            imageactualiser tempPlayerInfo = playerInfo[i];
            playerInfo[i] = playerInfo[index];
            playerInfo[index] = tempPlayerInfo;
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
            // The shared allUI object is despawned along with the player objects before the
            // reload.
            allUI.Despawn();
        }

        //restart the gamemod as client and server
        string currentSceneName = SceneManager.GetActiveScene().name;
        NetworkManager.Singleton.SceneManager.LoadScene(currentSceneName, LoadSceneMode.Single);
    }

    //Load the name Scene
    public void LoadTitleScene(string sceneName)
    {
        Time.timeScale = 1f;
        if (NetworkManager.Singleton.IsServer)
        {
            NetworkManager.Singleton.SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
        }
        // Only the server switched scenes above and may despawn; every caller closes its screen.
        if (NetworkManager.Singleton.IsServer)
            allUI.Despawn();
        // Removes this screen on every peer, including clients that skip both server-only steps.
        Destroy(gameObject);
    }
}
