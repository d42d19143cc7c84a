using TMPro;
using UnityEngine;
using Unity.Netcode;


/// <summary>
/// Shows the local player's lap as current/total.
/// </summary>
public class LapCountUI : MonoBehaviour
{
    CarData m_carData;

    TMP_Text lapCountText;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        lapCountText = transform.Find("LapText").GetComponent<TMP_Text>();
    }

    // Update is called once per frame
    void Update()
    {
        // if m_cardata is null, then try to find the player's car
        if (m_carData == null)
        {
            // Retried every frame until this client's car exists.
            var carDataList = FindObjectsByType<CarData>(FindObjectsSortMode.None);
            foreach (CarData car in carDataList)
            {
                if (car.IsOwner)
                {
                    m_carData = car;
                }
            }
        }
        // if m_carData is not null, then update the lap count text
        else
        {
            // lapCount counts completed laps, so one is added: 0 completed of 3 shows 1/3.
            lapCountText.text = (m_carData.lapCount + 1) + "/" + GameData.Instance.totalLapCount;
        }
    }
}
