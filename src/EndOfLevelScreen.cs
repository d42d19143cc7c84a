/*
 * Handles the time-trial end screen. ActualiseEndTimer takes the finishing time, picks a rank
 * sprite from ascending time limits, and shows the time. It then compares the time with the
 * level's saved best, updates achievements and saves, clearing playersData so this work happens
 * once per run. Restart reloads the active scene for all peers. LoadTitleScene first shows any
 * pending reward; otherwise the server despawns the network objects and the scene changes.
 */
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EndOfLevelScreen : NetworkBehaviour
{
    [SerializeField] private GameObject playerRankVisual;

    [SerializeField] private GameObject achievementPreviewPrefab;
    [SerializeField] private Transform achievementPos;

    /// <summary>
    /// Ascending time limits, best rank first. Index 0 is the top-rank limit that the
    /// TimeAttackNewMapS achievement checks. rankImages needs one more entry than this list, for
    /// times above every limit.
    /// </summary>
    [SerializeField] private List<float> timeRankSToZ = new List<float>();
    [SerializeField] private List<Sprite> rankImages = new List<Sprite>();

    [SerializeField] private GameObject timeView;
    [SerializeField] private GameObject buttons;

    private List<GameObject> achievementPreview = new List<GameObject>();

    void Start()
    {
        // Caches Text_Time when no view was assigned, then leaves Wait inactive until a time is
        // shown.
        if (timeView == null && transform.Find("Wait"))
        {
            transform.Find("Wait").gameObject.SetActive(true);
            timeView = transform.Find("Wait").Find("Text_Time").gameObject;
            transform.Find("Wait").gameObject.SetActive(false);
        }
    }

    void Update()
    {
        
    }

    public void ActualiseEndTimer(float time)
    {
        Debug.Log("time : " + time);
        gameObject.SetActive(true);

        transform.Find("Wait").Find("Buttons").Find("Continue").GetComponent<Button>().Select();
        // Unless playersData has entries, the call only shows and focuses the screen. The list is
        // cleared at the end, so a repeated call for the same run skips the rank and the save.
        if (GameData.Instance.playersData != null && GameData.Instance.playersData.Count > 0)
        {
            int rankIndex = 0;
            // Counts the limits the time exceeds. Example: limits [60, 90, 120] and a time of 95
            // pass 60 and 90 and stop at 120, giving rankIndex 2.
            while (rankIndex < timeRankSToZ.Count && time > timeRankSToZ[rankIndex])
                rankIndex++;
            if (timeView != null)
            {
                timeView.SetActive(true);
                timeView.GetComponent<TMP_Text>().text = string.Format("{0:00}:{1:00}.{2:000}", Mathf.Floor(time / 60), Mathf.FloorToInt(time % 60), Mathf.FloorToInt(time * 1000f % 1000f));
            }
            else
            {
                if (transform.Find("Wait"))
                {
                    transform.Find("Wait").gameObject.SetActive(true);
                    timeView = transform.Find("Wait").Find("Text_Time").gameObject;
                    timeView.GetComponent<TMP_Text>().text = string.Format("{0:00}:{1:00}.{2:000}", Mathf.Floor(time / 60), Mathf.FloorToInt(time % 60), Mathf.FloorToInt(time * 1000f % 1000f));
                }
            }
            // Reloads the saved data before the best time is read and replaced.
            GameData.Instance.Load();
            if (time > 180f)
            {
                AchievementManager.Instance.IncrementAchievementObjective("FinishTimeTrialMore3Minutes");
            }
            // Best times are stored per level at currentLevelIndex - 1; a stored value below zero
            // means no time is recorded yet.
            if (GameData.Instance.saveData.levelBestTimes.Count > GameData.Instance.currentLevelIndex - 1)
            {
                if (GameData.Instance.saveData.levelBestTimes[GameData.Instance.currentLevelIndex - 1] < 0f || time < GameData.Instance.saveData.levelBestTimes[GameData.Instance.currentLevelIndex - 1])
                {
                    // The achievement counts only when this record first brings the level under
                    // the top-rank limit: the old time was absent or above the limit, and the new
                    // one is below it.
                    if ((GameData.Instance.saveData.levelBestTimes[GameData.Instance.currentLevelIndex - 1] > timeRankSToZ[0] || GameData.Instance.saveData.levelBestTimes[GameData.Instance.currentLevelIndex - 1] < 0f)
                        && time < timeRankSToZ[0])
                    {
                        AchievementManager.Instance.IncrementAchievementObjective("TimeAttackNewMapS");
                    }
                    timeView.transform.Find("New_Record").gameObject.SetActive(true);
                    GameData.Instance.saveData.levelBestTimes[GameData.Instance.currentLevelIndex - 1] = time;
                }
                else
                {
                    timeView.transform.Find("New_Record").gameObject.SetActive(false);
                }
            }
            else
            {
                // Pads missing levels with -1 until the current level's index exists. Example:
                // with 1 entry and currentLevelIndex 3, two entries are added and index 2 gets the
                // time.
                do
                {
                    GameData.Instance.saveData.levelBestTimes.Add(-1f);
                }
                while (GameData.Instance.saveData.levelBestTimes.Count <= GameData.Instance.currentLevelIndex - 1);
                timeView.transform.Find("New_Record").gameObject.SetActive(true);
                GameData.Instance.saveData.levelBestTimes[GameData.Instance.currentLevelIndex - 1] = time;
                if (time < timeRankSToZ[0])
                {
                    AchievementManager.Instance.IncrementAchievementObjective("TimeAttackNewMapS");
                }
            }
            playerRankVisual.GetComponent<Image>().sprite = rankImages[rankIndex];
            AchievementManager.Instance.ShowAchievements(achievementPreviewPrefab, achievementPos);
            AchievementManager.Instance.EndOfLevelReset();
            GameData.Instance.playersData.Clear();
            // Persists the new best time after playersData has been cleared.
            GameData.Save();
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
        NetworkManager.Singleton.SceneManager.LoadScene(currentSceneName, LoadSceneMode.Single);
    }

    //Load the name Scene
    public void LoadTitleScene(string name)
    {
        // A pending reward takes the first press; the scene changes on a later call, once
        // needToShowReward is false.
        if(AchievementManager.Instance != null && AchievementManager.Instance.needToShowReward)
        {
            AchievementManager.Instance.ShowReward();
            return;
        }
        if (NetworkManager.Singleton.IsServer)
        {
            //Despawn Everythings
            foreach (NetworkObject networkObject in FindObjectsByType<NetworkObject>(FindObjectsSortMode.None))
            {
                // Objects are kept by GameObject name, so both managers survive the scene change;
                // every other network object is despawned by the server.
                if(networkObject != null && networkObject.gameObject.name != "NetworkManager" && networkObject.gameObject.name != "GamemodeManager")
                    networkObject.Despawn();
            }
        }

        NetworkManager.Singleton.SceneManager.LoadScene(name, LoadSceneMode.Single);
    }
}
