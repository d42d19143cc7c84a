/*
 * Fills a UI Image from the car's map advancement each frame, using only its fractional part, and
 * holds the Image full once the survival score reaches 400000.
 */
using UnityEngine;

public class GaugeSurvival : MonoBehaviour
{
    CarData carData;
    UnityEngine.UI.Image image;
    SurvivalScoreCalculator survivalScoreCalculator;

    void Start()
    {
        carData = FindFirstObjectByType<CarData>();
        image = GetComponent<UnityEngine.UI.Image>();
        survivalScoreCalculator = FindFirstObjectByType<SurvivalScoreCalculator>();
    }

    void Update()
    {
        if (carData != null)
        {
            image = GetComponent<UnityEngine.UI.Image>();

            if (survivalScoreCalculator.scoreAmount >= 400000)
            {
                image.fillAmount = 1;
            }
            else
            {
                // The % 1 keeps only the fraction; e.g. 2.35 gives 0.35, so the gauge refills with
                // each whole unit of advancement.
                image.fillAmount = (carData.m_mapAdvencementPercentage % 1);
            }
        }
    }
}
