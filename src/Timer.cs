using TMPro;
using UnityEngine;
using Unity.Netcode;

/// <summary>
/// Shows the local player's timer: mm:ss.fff in time trial and race, whole seconds in survival.
/// </summary>
public class Timer : MonoBehaviour
{
    TMP_Text timerText;

    public CarData carData;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        timerText = GetComponent<TMP_Text>();


        // Takes the CarData owned by this client. If none exists at Start, carData stays null and
        // Update does nothing.
        var carDataList = FindObjectsByType<CarData>(FindObjectsSortMode.None);

        foreach (var car in carDataList)
        {
            if (car.IsOwner)
            {
                carData = car;

            }
        }

    }

    // Update is called once per frame
    void Update()
    {
        if (carData == null)
        {
            return;
        }

        // Reset the timer if the player is not currently playing
        if (!carData.GetComponent<CarController>().isActiveAndEnabled)
        {

            if (GamemodeManager.Instance.modeName != "Survival")
            {
                timerText.SetText("00:00.000");
            }
            else
            {
                // Survival shows the starting limit, truncated to whole seconds.
                int time = (int)GamemodeManager.Instance.survivalModeTimeLimit;
                timerText.SetText("" + time);
            }

            return;
        }

        if (GameData.Instance.playersData != null && GameData.Instance.playersData.Count > 0)
        {
            float time = carData.timer;


            // Example: 75.4321 s shows as 01:15.432.
            int minutes = (int)(time / 60);
            int seconds = (int)(time % 60);
            int milliseconds = (int)((time * 1000) % 1000);


            if (GamemodeManager.Instance.modeName == "Survival")
            {
                // Human understandable time for survival mode
                int sec = (int)time;
                timerText.SetText("<mspace=0.91em>" + sec);

            }
            else
            {
                // Machine understandable time for time trial and race
                timerText.SetText(minutes.ToString("00") + ":" + seconds.ToString("00") + "." + milliseconds.ToString("000"));
            }

        }
    }
}
