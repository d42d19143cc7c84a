/*
 * Picks the live Cinemachine camera for the locally controlled kart by raising priorities each
 * frame. Camera 3 is live until a car is found, camera 0 is the default view, camera 1 is used
 * while airborne and moving, and camera 2 is a manual view entered and left after look-input
 * delays. One timer, cameraManualDelay, serves both delays. cameraList needs at least four
 * entries, and the view logic is skipped while the car's Animator is in the SpinAttack state.
 */
using Kart;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;

public class CMSwapCameraBaseV3 : MonoBehaviour
{
    [HideInInspector]
    public InputAction
    downAction,
    move,
    lookAction;

    [SerializeField] private CinemachineCamera[] cameraList;
    [SerializeField] private CarController targetCar; // The car that is currently being controlled in our game
    public float VdelocityBeforeCameraSwitch = 0.3f;
    public Rigidbody carRb; // reference to car's Rigidbody
    public Transform carTransform; // reference to car transform

    [SerializeField] private float switchCameraInManualDelay = 1f;
    [SerializeField] private float switchCameraOutManualDelay = 1f;
    float cameraManualDelay = 0f;

    private void Awake()
    {
        move = InputSystem.actions.FindAction("move");
        lookAction = InputSystem.actions.FindAction("look");

        cameraList[3].Prioritize();
    }

    void Update()
    {
        if (targetCar==null)
        {
            FindLocalPlayerCar();   // Fonction pour trouver le vrai joueur que l'on control
            return;
        }

        // Runs once after a car is found: setting the priority to -1 keeps this test false on
        // later frames and hands the view to camera 0.
        if (cameraList[3].Priority > 0)
        {
            cameraList[3].Priority = -1;
            cameraList[0].Prioritize();
        }

        if (carRb == null)
        {
            // Rigidbody may have been destroyed during a crash — re-grab it
            carRb = targetCar.GetComponent<Rigidbody>();
            if (carRb == null)
                return; // still missing, skip this frame
        }

        if (carTransform == null)
        {
            // Transform may be missing — re-grab it
            carTransform = targetCar.GetComponent<Transform>();
            if (carTransform == null)
                return; // still missing, skip this frame
        }

        

        // Boost events fire triggers on this camera rig's own Animator, not the car's.
        if (carTransform.GetComponent<CarController>().GetBoostDrift())
        {
            GetComponent<Animator>().SetTrigger("Zoom");
        }

        if (carTransform.GetComponent<CarController>().GetBoostAtterisage())
        {
            GetComponent<Animator>().SetTrigger("Atterisage");
        }

        if (!carTransform.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("SpinAttack"))
        {
            if (carTransform.GetComponent<CarController>().IsGrounded())
            {
                // Holding look adds frame time until switchCameraInManualDelay is reached, about
                // 60 frames at 60 fps with the default 1 s. On the frame after that, camera 2 is
                // snapped to camera 0's pose and made live, so the cut starts from the current
                // view.
                if (lookAction.IsPressed())
                {
                    if (cameraList[2].Priority.Enabled == false)
                    {
                        if (cameraManualDelay < switchCameraInManualDelay)
                        {
                            cameraManualDelay += Time.deltaTime;
                        }
                        else
                        {
                            cameraManualDelay = 0f;
                            cameraList[2].ForceCameraPosition(cameraList[0].transform.position, cameraList[0].transform.rotation);
                            cameraList[2].Prioritize();
                            // Priority.Enabled doubles as the flag that the manual camera is in
                            // use, and both branches test it.
                            cameraList[2].Priority.Enabled = true;
                        }
                    }
                }
                else
                {
                    // After release, the same timer counts up to switchCameraOutManualDelay before
                    // camera 0 returns. While the manual camera is not in use, this else branch
                    // runs every frame, resetting the timer and reasserting camera 0.
                    if (cameraList[2].Priority.Enabled == true && cameraManualDelay < switchCameraOutManualDelay)
                    {
                        cameraManualDelay += Time.deltaTime;
                    }
                    else
                    {
                        cameraManualDelay = 0f;
                        cameraList[2].Priority.Enabled = false;
                        cameraList[0].Prioritize();
                    }
                }
            }
            else
            {
                if (carTransform.GetComponent<CarController>().IsGrounded() == false && carTransform.GetComponent<CarController>().isActiveAndEnabled)
                {
                    // When airborne, faster than 0.3 and not respawning, camera 1 is used and the
                    // rest of the frame is skipped.
                    if (carTransform.GetComponent<Rigidbody>().linearVelocity.magnitude > 0.3f && carTransform.GetComponent<CarController>().isRespawning == false)
                    {
                        cameraList[1].Prioritize();
                        return;
                    }
                }


                if (carTransform.GetComponent<CarController>().isRespawning == true)
                {
                    // Clearing the brain's active blend makes the respawn switch to camera 0 a cut
                    // instead of a blend.
                    FindFirstObjectByType<CinemachineBrain>().ActiveBlend = null;
                }

                cameraList[0].Prioritize();
            }
        }
        
    }

    private void FindLocalPlayerCar()
    {
        CarController[] cars = FindObjectsByType<CarController>(FindObjectsSortMode.None);

        foreach (var c in cars)
        {
            // With no network session, or one that is not listening, the first car found is taken;
            // otherwise it is the first car this client owns. carTransform is filled in later by
            // Update.
            if (Unity.Netcode.NetworkManager.Singleton == null || !Unity.Netcode.NetworkManager.Singleton.IsListening || c.IsOwner)
            {
                targetCar = c;
                carRb = c.GetComponent<Rigidbody>();
                return;
            }
        }
    }
}
