using Unity.Netcode;
using UnityEngine;


public class CarEffect : NetworkBehaviour
{
    [SerializeField]
    private float wheelRotationSpeed;

    CarController carController;
    [SerializeField]
    private Transform[] wheelMesh;
    Rigidbody rb;
    void Start()
    {
        carController = GetComponent<CarController>();
        rb = GetComponent<Rigidbody>();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        for (int i = 0; i < wheelMesh.Length; i++)
        {
            // Each frame adds speed × deltaTime × wheelRotationSpeed degrees around the
            // wheel's local X, using only the speed magnitude.
            wheelMesh[i].rotation *= Quaternion.Euler(Time.deltaTime * rb.linearVelocity.magnitude * wheelRotationSpeed, 0, 0);
        }
    }
}
