/*
 * Fills this object's text with the saved personal best for the current level, chosen by game
 * mode. TimeTrial shows a time as mm:ss.mmm and Survival shows a six-digit score. A placeholder is
 * shown when the list has no entry at currentLevelIndex - 1 or the stored value is negative. Start
 * also keeps the last CarData it finds with IsOwner set.
 */
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PersonalBest : MonoBehaviour
{
    private TMP_Text PBText;
    private CarData carData;

    void Start()
    {
        PBText = GetComponent<TMP_Text>();

        CarData[] allCarDatas = FindObjectsByType<CarData>(FindObjectsSortMode.None);

        foreach (CarData carData in allCarDatas)
        {
            if (carData.IsOwner)
            {
                this.carData = carData;
            }
        }

        if (GamemodeManager.Instance.modeName == "TimeTrial")
        {
            if (GameData.Instance.saveData.levelBestTimes.Count > GameData.Instance.currentLevelIndex - 1 && GameData.Instance.saveData.levelBestTimes[GameData.Instance.currentLevelIndex - 1] >= 0)
            {
                float timeValue = GameData.Instance.saveData.levelBestTimes[GameData.Instance.currentLevelIndex - 1];
                // For example, 83.456 s gives 1 minute, 23 seconds and 456 ms, shown as 01:23.456.
                int minutes = (int)(timeValue / 60);
                int seconds = (int)(timeValue % 60);
                int milliseconds = (int)((timeValue * 1000) % 1000);

                PBText.SetText(minutes.ToString("00") + ":" + seconds.ToString("00") + "." + milliseconds.ToString("000"));
            }
            else
            {
                PBText.SetText("--:--.---");
            }
        }

        else if (GamemodeManager.Instance.modeName == "Survival")
        {
            if (GameData.Instance.saveData.survivalModeBestScores.Count > GameData.Instance.currentLevelIndex - 1 && GameData.Instance.saveData.survivalModeBestScores[GameData.Instance.currentLevelIndex - 1] >= 0)
            {
                // The score is rounded, then zero-padded, so 1234.6 becomes 001235; mspace gives
                // TextMeshPro a fixed character width.
                int scoreValue = Mathf.RoundToInt(GameData.Instance.saveData.survivalModeBestScores[GameData.Instance.currentLevelIndex - 1]);
                PBText.text = "<mspace=0.91em>" + scoreValue.ToString("D6");
            }
            else
            {
                PBText.text = "<mspace=0.91em>" + "000000";
            }
        }
    }
}
