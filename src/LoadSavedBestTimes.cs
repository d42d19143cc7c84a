/*
 * Reads the saved best times and survival scores once at Start and then, every frame, shows them
 * on the lobby's mode previews according to the mode name last given to SetModeNameSelected.
 * TimeTrial shows formatted times, Survival shows six-digit scores, and Race hides every preview.
 * Missing or negative values show placeholders.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;

/// <summary>
/// Load saved best times / score and place it under each mode button in the lobby
/// </summary>
public class LoadSavedBestTimes : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> bestTimesPreview = new List<GameObject>(); // List containing all the preview of best times of a map.

    /// <summary>
    /// Stays null until LoadSave finds a file, which is why both display methods check it first.
    /// </summary>
    private GameData.SaveData save;

    /// <summary>
    /// Empty until SetModeNameSelected is called; any name other than the three checked in Update
    /// leaves the previews as they are.
    /// </summary>
    private string ModeNameSelected = "";

    // Start is called before the first frame update
    void Start()
    {
        LoadSave();
    }

    // Update is called once per frame
    void Update()
    {
        // Runs every frame, so the text follows the selection without any extra call.
        if (ModeNameSelected == "TimeTrial")
        {
            SetTimeText();
        }
        else if (ModeNameSelected == "Survival")
        {
            SetScoreText();
        }
        else if (ModeNameSelected == "Race")
        {
            foreach(GameObject preview in bestTimesPreview)
            {
                preview.SetActive(false);
            }
        }
    }

    private void SetTimeText()
    {
        foreach (GameObject preview in bestTimesPreview)
        {
            preview.SetActive(true);
        }
        int index = 0;
        if (save != null && save.levelBestTimes != null)
        {
            foreach (GameObject previewBestTime in bestTimesPreview)
            {
                TMP_Text bestTimeText = previewBestTime.transform.Find("Text (TMP)").GetComponent<TMP_Text>();
                // A negative entry, or a list shorter than the previews, shows the placeholder in
                // that slot.
                if (save.levelBestTimes.Count > index && save.levelBestTimes[index] >= 0)
                {
                    // Minutes, seconds and milliseconds: 83.4567 seconds gives Floor(1.39)=1,
                    // 23.4567 floored to 23, and 83456.7 mod 1000 floored to 456, so the text
                    // reads 01:23.456.
                    string formattedBestTime = string.Format("{0:00}:{1:00}.{2:000}", Mathf.Floor(save.levelBestTimes[index] / 60), Mathf.FloorToInt(save.levelBestTimes[index] % 60), Mathf.FloorToInt(save.levelBestTimes[index] * 1000 % 1000));
                    bestTimeText.text = formattedBestTime;
                }
                else
                {
                    bestTimeText.text = "--.---.---";
                }
                index++;
            }
        }
        else
        {
            foreach (GameObject previewBestTime in bestTimesPreview)
            {
                previewBestTime.transform.Find("Text (TMP)").GetComponent<TMP_Text>().text = "--.---.---";
            }
        }
    }

    private void SetScoreText()
    {
        foreach (GameObject preview in bestTimesPreview)
        {
            preview.SetActive(true);
        }
        int index = 0;

        if (save != null && save.survivalModeBestScores != null)
        {
            foreach (GameObject previewBestTime in bestTimesPreview)
            {
                TMP_Text bestScoreText = previewBestTime.transform.Find("Text (TMP)").GetComponent<TMP_Text>();
                
                if (save.survivalModeBestScores.Count > index && save.survivalModeBestScores[index] >= 0)
                {
                    // Rounded, then zero padded to at least six digits: 1234.6 becomes 1235 and
                    // shows as 001235.
                    int roundedBestScore = Mathf.RoundToInt(save.survivalModeBestScores[index]);
                    bestScoreText.text = roundedBestScore.ToString("D6");
                }
                else
                {
                    bestScoreText.text = "000000";
                }
                index++;
            }
        }
        else
        {
            foreach (GameObject previewBestScore in bestTimesPreview)
            {
                previewBestScore.transform.Find("Text (TMP)").GetComponent<TMP_Text>().text = "000000";
            }
        }
    }

    void LoadSave()
    {
        // The file is persistentDataPath/Save/Save.json; if the folder or the file is missing,
        // save keeps its current value.
        string savePath = Path.Combine(Application.persistentDataPath, "Save");
        string destination = Path.Combine(savePath, "Save.json");


        if (Directory.Exists(savePath) && File.Exists(destination))
        {
            string saveString = File.ReadAllText(destination);

            // JsonUtility fills the GameData.SaveData fields whose names match the JSON keys.
            save = JsonUtility.FromJson<GameData.SaveData>(saveString);
        }
    }

    public void SetModeNameSelected(string name)
    {
        // Only stores the name; Update applies it on the next frame.
        ModeNameSelected = name;
    }
}
