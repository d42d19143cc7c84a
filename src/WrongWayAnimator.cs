/*
 * Plays a wrong-way animation while the owned car's map advancement keeps dropping. Each frame
 * where the advancement is lower than the frame before adds time, and after reverseDuration
 * seconds, unless the animator is in WrongWayIdle, it fires Start and restarts the count. Any
 * frame without a drop resets the count and, while WrongWayIdle shows, fires Quit.
 */
using UnityEngine;
public class WrongWayAnimator : MonoBehaviour
{
    public float reverseDuration = 2f; // Durée pendant laquelle la voiture doit reculer

    private CarData car;
    private float previousPercentage;
    private float reverseTime = 0f;

    void Start()
    {
        CarData[] all = FindObjectsByType<CarData>(FindObjectsSortMode.None);
        foreach (CarData c in all)
        {
            // Tracks the last CarData found with IsOwner set.
            if (c.IsOwner)
            {
                car = c;
                previousPercentage = car.m_mapAdvencementPercentage;
            }
        }
    }

    void Update()
    {
        if (car != null)
        {
            float currentPercentage = car.m_mapAdvencementPercentage;

            if (currentPercentage < previousPercentage)
            {
                reverseTime += Time.deltaTime;

                AnimatorStateInfo stateInfo = GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
                // The count keeps growing while WrongWayIdle shows, so if the reversing continues
                // Start fires on the first frame the animator leaves that state.
                if (!stateInfo.IsName("WrongWayIdle") && reverseTime >= reverseDuration)
                {
                    OnCarReverseTooLong();
                    reverseTime = 0f; // Réinitialiser le compteur
                }
            }
            else
            {
                reverseTime = 0f; // Réinitialiser si la voiture avance

                if (GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("WrongWayIdle"))
                {
                    GetComponent<Animator>().SetTrigger("Quit");
                }
            }

            previousPercentage = currentPercentage;
        }
    }

    void OnCarReverseTooLong()
    {
        GetComponent<Animator>().SetTrigger("Start");
    }
}
