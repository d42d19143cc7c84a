/*
 * Handles the survival end screen, where a higher score is better. ActualiseEndScore picks a rank
 * sprite from descending score thresholds and shows the score as six digits. It then compares the
 * score with the level's saved best in survivalModeBestScores, saves, and clears playersData so
 * this work happens once per run. Restart reloads the active scene for all peers, and
 * LoadTitleScene shows any pending reward before the server despawns network objects and the scene
 * changes.
 */
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EndOfLevelSurvival : NetworkBehaviour
{
    [SerializeField] private GameObject playerRankVisual;

    [SerializeField] private GameObject achievementPreviewPrefab;
    [SerializeField] private Transform achievementPos;

    /// <summary>
    /// Descending score thresholds, best rank first. rankImages needs one more entry than this
    /// list, for scores below every threshold.
    /// </summary>
    [SerializeField] private List<float> scoreRankStoZ = new List<float>();
    [SerializeField] private List<Sprite> rankImages = new List<Sprite>();

    [SerializeField] private GameObject scoreView;
    [SerializeField] private GameObject buttons;

    private List<GameObject> achievementPreview = new List<GameObject>();

    void Start()
    {
        // Caches Text_Score when no view was assigned, then leaves Wait inactive until a score is
        // shown.
        if (scoreView == null && transform.Find("Wait"))
        {
            transform.Find("Wait").gameObject.SetActive(true);
            scoreView = transform.Find("Wait").Find("Text_Score").gameObject;
            transform.Find("Wait").gameObject.SetActive(false);
        }
    }

    void Update()
    {
        
    }

    public void ActualiseEndScore(float score)
    {
        Debug.Log("pts : " + score);
        gameObject.SetActive(true);

        transform.Find("Wait").Find("Buttons").Find("Continue").GetComponent<Button>().Select();
        // Unless playersData has entries, the call only shows and focuses the screen; the list is
        // cleared at the end of the block.
        if (GameData.Instance.playersData != null && GameData.Instance.playersData.Count > 0)
        {
            int rankIndex = 0;
            // Counts the thresholds the score falls short of. Example: thresholds [5000, 3000,
            // 1000] and a score of 3500 advance past 5000 and stop at 3000, giving rankIndex 1.
            while (rankIndex < scoreRankStoZ.Count && score < scoreRankStoZ[rankIndex])
                rankIndex++;
            if (scoreView != null)
            {
                scoreView.SetActive(true);
                // Rounds and zero-pads to six digits; for example, 3499.6 shows as 003500.
                int numberScore = Mathf.RoundToInt(score);
                scoreView.GetComponent<TMP_Text>().text = numberScore.ToString("D6");
            }
            else
            {
                if (transform.Find("Wait"))
                {
                    transform.Find("Wait").gameObject.SetActive(true);
                    scoreView = transform.Find("Wait").Find("Text_Score").gameObject;
                    int numberScore = Mathf.RoundToInt(score);
                    scoreView.GetComponent<TMP_Text>().text = numberScore.ToString("D6");
                }
            }
            // Reloads the saved data before the best score is read and replaced.
            GameData.Instance.Load();
            if (GameData.Instance.saveData.survivalModeBestScores.Count > GameData.Instance.currentLevelIndex - 1)
            {
                // Scores are stored per level at currentLevelIndex - 1. A negative value means no
                // score yet, and only a strictly higher score replaces the stored one.
                if (GameData.Instance.saveData.survivalModeBestScores[GameData.Instance.currentLevelIndex - 1] < 0f || score > GameData.Instance.saveData.survivalModeBestScores[GameData.Instance.currentLevelIndex - 1])
                {
                    scoreView.transform.Find("New_Record").gameObject.SetActive(true);
                    GameData.Instance.saveData.survivalModeBestScores[GameData.Instance.currentLevelIndex - 1] = score;
                }
                else
                {
                    scoreView.transform.Find("New_Record").gameObject.SetActive(false);
                }
            }
            else
            {
                // Pads missing levels with -1 until the current level's index exists. Example:
                // with an empty list and currentLevelIndex 2, two entries are added and index 1
                // gets the score.
                do
                {
                    GameData.Instance.saveData.survivalModeBestScores.Add(-1f);
                }
                while (GameData.Instance.saveData.survivalModeBestScores.Count <= GameData.Instance.currentLevelIndex - 1);
                scoreView.transform.Find("New_Record").gameObject.SetActive(true);
                GameData.Instance.saveData.survivalModeBestScores[GameData.Instance.currentLevelIndex - 1] = score;
            }
            playerRankVisual.GetComponent<Image>().sprite = rankImages[rankIndex];
            AchievementManager.Instance.ShowAchievements(achievementPreviewPrefab, achievementPos);
            AchievementManager.Instance.EndOfLevelReset();
            GameData.Instance.playersData.Clear();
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
                // The two managers are matched by GameObject name and kept; every other network
                // object is despawned by the server.
                if(networkObject != null && networkObject.gameObject.name != "NetworkManager" && networkObject.gameObject.name != "GamemodeManager")
                    networkObject.Despawn();
            }
        }

        NetworkManager.Singleton.SceneManager.LoadScene(name, LoadSceneMode.Single);
    }
}
