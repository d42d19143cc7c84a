/*
 * Fades a post-processing Volume in as a car inside this trigger gets close to an exit point.
 * Entering stores the car, Update sets the weight from the car's xz distance to exitTarget, and
 * leaving clears the car and zeroes the weight. Only the car that entered last is tracked.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class VolumeAsymmetricBlend : MonoBehaviour
{
    [Header("Volume Settings")]
    [SerializeField] private Volume flashVolume;

    [Header("Exit Settings")]
    [SerializeField] private Transform exitTarget;
    [SerializeField] private float maxDistance = 50f;

    private Transform activeCar;

    void Start()
    {
        if (flashVolume == null)
            flashVolume = GetComponent<Volume>();

        if (flashVolume != null)
            flashVolume.weight = 0f;
    }

    void Update()
    {
        if (activeCar != null && exitTarget != null && flashVolume != null)
        {
            Vector2 carPos2D = new Vector2(activeCar.position.x, activeCar.position.z);
            Vector2 exitPos2D = new Vector2(exitTarget.position.x, exitTarget.position.z);

            float dist = Vector2.Distance(carPos2D, exitPos2D);

            // For example, maxDistance 50 and a distance of 20 give weight 0.6, and a distance of
            // 50 or more gives 0.
            flashVolume.weight = 1f - Mathf.Clamp01(dist / maxDistance);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        CarController car = other.GetComponentInParent<CarController>();

        if (car != null)
        {
            activeCar = car.transform;
        }
        Debug.Log("CAR TRIGGER");
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.GetComponentInParent<CarController>() != null)
        {
            activeCar = null;
            flashVolume.weight = 0f;
        }
    }
}
