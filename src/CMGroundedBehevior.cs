/*
 * Gives this object's Cinemachine camera a follow target: when Follow is empty, it copies the car
 * transform from the parent CMSwapCameraBaseV3.
 */
using Unity.Cinemachine;
using UnityEngine;

public class CMGroundedBehevior : MonoBehaviour
{
    private bool needEnable = false;

    private void Start()
    {
        GetComponent<CinemachineOrbitalFollow>();
    }

    private void Update()
    {
        if(needEnable)
        {
            GetComponent<CinemachineCamera>().enabled = true;
            needEnable = false;
        }

        if(GetComponent<CinemachineCamera>().Follow == null)
        {
            GetComponent<CinemachineCamera>().Follow = GetComponentInParent<CMSwapCameraBaseV3>().carTransform;
            // The camera stays off for this frame; needEnable turns it back on at the start of the
            // next Update.
            GetComponent<CinemachineCamera>().enabled = false;
            needEnable = true;
            return;
        }
    }
}
