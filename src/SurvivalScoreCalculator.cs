/*
 * Converts the car's map advancement into a score every frame and fires animator triggers as the
 * score passes the rank thresholds from C up to S. currentScoreIncrement counts the triggers fired
 * and gates each band, whose trigger fires only while the count is at most that band's index, 0
 * for C up to 3 for S. Passing through the bands in order therefore fires each trigger once, and a
 * falling score fires nothing. Start shows only the first of the five score UI objects, so the
 * list needs at least five.
 */
using System.Collections.Generic;
using UnityEngine;

public class SurvivalScoreCalculator : MonoBehaviour
{
    CarData carData;

    [SerializeField] List<GameObject> scoreUI;

    [SerializeField] float scoreToC = 100000;
    [SerializeField] float scoreToB = 200000;
    [SerializeField] float scoreToA = 300000;
    [SerializeField] float scoreToS = 400000;

    public float scoreAmount;

    [SerializeField] Animator scoreAnimator;

    int currentScoreIncrement;

    void Start()
    {
        carData = FindFirstObjectByType<CarData>();
        scoreUI[0].SetActive(true);
        scoreUI[1].SetActive(false);
        scoreUI[2].SetActive(false);
        scoreUI[3].SetActive(false);
        scoreUI[4].SetActive(false);
    }

    void Update()
    {
        if (carData != null)
        {
            // For example, an advancement of 2.5 gives 250000, inside the band between B and A.
            scoreAmount = carData.m_mapAdvencementPercentage * 100000;
            if (scoreAmount >= scoreToC)
            {
                // The strict > leaves scores exactly on a threshold without a trigger; e.g.
                // exactly 200000 fails every band and is below scoreToS in the last branch.
                if (scoreAmount < scoreToB && scoreAmount > scoreToC)
                {
                    // Jumping from below C straight into the A band fires FromBToA on three
                    // consecutive frames, at counts 0, 1 and 2, and never fires FromDToC.
                    if (currentScoreIncrement <= 0)
                    {
                        scoreAnimator.SetTrigger("FromDToC");
                        currentScoreIncrement += 1;
                    }
                }
                else if (scoreAmount < scoreToA && scoreAmount > scoreToB)
                {
                    if (currentScoreIncrement <= 1)
                    {
                        scoreAnimator.SetTrigger("FromCToB");
                        currentScoreIncrement += 1;
                    }
                }
                else if (scoreAmount < scoreToS && scoreAmount > scoreToA)
                {
                    if (currentScoreIncrement <= 2)
                    {
                        scoreAnimator.SetTrigger("FromBToA");
                        currentScoreIncrement += 1;
                    }
                }
                else
                {
                    if (scoreAmount >= scoreToS && scoreAmount > scoreToB)
                    {
                        if (currentScoreIncrement <= 3)
                        {
                            scoreAnimator.SetTrigger("FromAToS");
                            currentScoreIncrement += 1;
                        }
                    }
                }
            }
        }
    }
}
