/*
 * Shows the survival score every frame as six zero-padded digits in monospaced TMP text; e.g.
 * 4321.6 rounds to 4322 and prints 004322.
 */
using UnityEngine;
using TMPro;
public class ScoreText : MonoBehaviour
{
    TMP_Text scoreText;
    public CarData carData;
    SurvivalScoreCalculator scoreCalc;

    void Start()
    {
        scoreText = GetComponent<TMP_Text>();
        scoreCalc = FindAnyObjectByType<SurvivalScoreCalculator>();

        CarData[] all = FindObjectsByType<CarData>(FindObjectsSortMode.None);

        // Keeps the last CarData found with IsOwner set.
        foreach (CarData c in all)
        {
            if (c.IsOwner)
            {
                carData = c;
            }
        }
    }

    void Update()
    {
        int scoreValue = Mathf.RoundToInt(scoreCalc.scoreAmount);

        scoreText.SetText("<mspace=0.91em>" + scoreValue.ToString("D6"));
    }
}
