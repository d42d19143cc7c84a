using Unity.Cinemachine;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

public class CMSwapCameraBase : MonoBehaviour
{
    [HideInInspector]
    public InputAction downAction;
    [HideInInspector]
    public InputAction move;

    [SerializeField]
    private CinemachineCamera[] cameraList;
    [SerializeField]
    private CinemachineCamera retro;

    [SerializeField]
    private CarController targetCar;
    public Rigidbody carRb = null;
    public Transform carTransform = null;

    public float VdelocityBeforeCameraSwitch = 0.3f;

    private void Start()
    {
        // Needs an action named "move" in the project-wide input actions.
        move = InputSystem.actions.FindAction("move");    
    }

    private void Update()
    {
        // If player have no car target
        if (targetCar == null)
        {
            FindLocalPlayerCar();
            return;
        }

        // To get car's rigidbody
        if (carRb == null)
        {
            carRb = targetCar.GetComponent<Rigidbody>();
            if (carRb == null)
            {
                return;
            }
        }

        // And its transform
        if (carTransform == null)
        {
            carTransform = targetCar.GetComponent<Transform>();
            if (carTransform == null)
            {
                return;
            }
        }

        // Get the player velocity
        Vector3 carVelocity = carRb.linearVelocity;
        // If player not moving -> camera is back
        if (carVelocity.magnitude < VdelocityBeforeCameraSwitch)
        {
            // Below the threshold camera 1 wins, above it camera 0; a speed exactly at the
            // threshold leaves the choice unchanged.
            cameraList[1].Prioritize();
        }
        // If player moving -> camera in front of the car
        if (carVelocity.magnitude > VdelocityBeforeCameraSwitch)
        {
            cameraList[0].Prioritize();
        }

        // Check front direction of the car and the velocity -> to know if the player is going in reverse
        Vector3 dirFront = Vector3.Normalize(carTransform.forward);
        // A stopped car gives a zero vector, so the dot product is 0 and reverse cannot trigger.
        Vector3 dir = Vector3.Normalize(carVelocity);

        // If the player is in reverse 
        if (Vector3.Dot(dirFront,dir) < 0 && move.ReadValue<Vector2>().y < 0)
        {
            // Camera in reverse is on
            retro.Prioritize();
        }
    }

    // Do not count the local split screen players in this function, it's meant to find the player in conventional mode (or when we are in network)
    private void FindLocalPlayerCar()
    {
        // Search order is unspecified, so outside a network session any car may be taken.
        CarController[] cars = FindObjectsByType<CarController>(FindObjectsSortMode.None);

        foreach (var car in cars)
        {
            // If we aren't in network (we are playing solo) or if we are in network and YES we are the owner
            if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsListening || car.IsOwner)
            {
                targetCar = car;
                carRb = car.GetComponent<Rigidbody>();
                return;
            }
        }
    }

}
