/*
 * Writes the speed of one car as a whole number into a text field each frame. While no car is set,
 * Update searches for one and skips drawing for that frame. Once the car is found, its Rigidbody
 * is cached.
 */
using UnityEngine;
using TMPro;
using Unity.Netcode;

public class Speedometer : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private TextMeshProUGUI speedText;
    
    [Header("Target (Optional)")]
    [Tooltip("You can leave this field empty! The script will automatically find the local player.")]
    [SerializeField] private CarController targetCar; 

    private Rigidbody carRb;

    private void Update()
    {
        if (targetCar == null)
        {
            FindLocalPlayerCar();
            return;
        }

        if (carRb == null)
        {
            carRb = targetCar.GetComponent<Rigidbody>();
            if (carRb == null) return;
        }

        Vector3 localVelocity = targetCar.transform.InverseTransformDirection(carRb.linearVelocity);
        float currentSpeed;

        // On the ground only forward velocity counts, so sideways sliding adds nothing; in the air
        // the full speed is used.
        if (targetCar.IsGrounded())
        {
            currentSpeed = localVelocity.z;
        }
        else
        {
            currentSpeed = localVelocity.magnitude;
        }

        // For example, a local speed of -12.3 while reversing gives round(24.6) = 25.
        int displaySpeed = Mathf.RoundToInt(Mathf.Abs(currentSpeed * 2.0f));
        if (speedText != null)
        {
            speedText.text = displaySpeed.ToString();
        }
    }

    private void FindLocalPlayerCar()
    {
        CarController[] allCars = FindObjectsByType<CarController>(FindObjectsSortMode.None);
        
        foreach (CarController car in allCars)
        {
            // Without a listening network session, the first car returned is taken, in no set
            // order; otherwise only the car this client owns is taken.
            if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsListening || car.IsOwner)
            {
                targetCar = car;
                carRb = car.GetComponent<Rigidbody>();
                break;
            }
        }
    }
}
