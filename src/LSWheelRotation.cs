/*
 * Spins this object around its local Z axis at rotatespeed degrees per second.
 */
using UnityEngine;

public class LSWheelRotation : MonoBehaviour
{
    [SerializeField]
    private int rotatespeed = 20;


    void Update()
    {
        transform.Rotate(0, 0, rotatespeed * Time.deltaTime);
    }
}
