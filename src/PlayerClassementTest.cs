using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Splines;

/// <summary>
/// Each frame, writes each car's progress as lap count plus position along this spline.
/// </summary>
public class PlayerClassementTest : MonoBehaviour
{
    SplineContainer m_spline;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        m_spline = GetComponent<SplineContainer>();
    }

    List<CarData> carDatas = new List<CarData>();
    // Update is called once per frame
    void Update()
    {

        // The list is only fetched while empty (or once a car in it is destroyed), so cars added
        // later are not picked up.
        if (carDatas.Count <= 0)
        {
            carDatas = FindObjectsByType<CarData>(FindObjectsSortMode.None).ToList();
            Debug.Log("carDatasCount : " + carDatas.Count);

        }

        foreach (var data in carDatas)
        {
            if (data == null)
            {
                Debug.Log("carDataNULL");
                // Fetched again next frame without the destroyed car.
                carDatas.Clear();
                return;
            }

            // The second out value is the normalized t in 0..1. Example: lap 2, halfway round,
            // gives 2.5.
            SplineUtility.GetNearestPoint(m_spline.Spline, data.transform.position, out _, out var distance);

            data.SetMapAdvencement(distance + data.lapCount);
        }


    }
}
