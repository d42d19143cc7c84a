using TMPro;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shows the placement graphic for the local car and plays an animation when the placement changes.
/// </summary>
public class UI_PrintPlayerClassement : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private List<GameObject> placementUI = new List<GameObject>();

    CarData m_car;
    int prevPlace;
    float timer;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {


    }

    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;
        if (m_car == null)
        {

            var carDataList = FindObjectsByType<CarData>(FindObjectsSortMode.None);

            foreach (var car in carDataList)
            {
                if (car.IsOwner)
                {
                    m_car = car;
                }
            }
            // The local car may not be spawned yet.
            if (m_car == null)
                return;
        }

        // m_placement indexes placementUI: placement 0 shows placementUI[0].
        int curPlace = m_car.m_placement;


        for (int i = 0; i < placementUI.Count; i++)
        {
            if (curPlace == i)
            {
                placementUI[i].SetActive(true);
            }
            else
            {
                placementUI[i].SetActive(false);
            }
        }

        // No animation during the first 3 seconds after this component starts updating.
        if (prevPlace != curPlace && timer > 3f)
        {
            animator.SetTrigger("RacePositionChange");

        }

        // Updated every frame, so a change during those first 3 seconds is never animated later.
        prevPlace = curPlace;

    }
}
