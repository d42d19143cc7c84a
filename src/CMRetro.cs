/*
 * Each LateUpdate while target is null, sets this object's Cinemachine camera to follow the car
 * transform held by the parent CMSwapCameraBase.
 */
using Unity.Cinemachine;
using UnityEngine;

public class CMRetro : MonoBehaviour
{
    [SerializeField]
    public Transform target;

    private void Awake()
    {
        
    }

    private void LateUpdate()
    {
        if(target == null)
        {
            GetComponent<CinemachineCamera>().Follow = GetComponentInParent<CMSwapCameraBase>().carTransform;
            return;
        }
    }
}
