/*
 * Spawns copies of the ramp prefab under this object at Start. Their placement comes either from
 * scene Transforms or from paired position and rotation lists. Both paths take 90 degrees off the
 * yaw.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadRamp : MonoBehaviour
{
    /// <summary>
    /// Read in pairs by index with rampsRotation, so rampsRotation needs at least as many entries.
    /// </summary>
    public List<Vector3> rampsPosition = new List<Vector3>();
    public List<Vector3> rampsRotation = new List<Vector3>();
    public List<Transform> rampsTransform = new List<Transform>();

    public bool UseTransformInstead;
    [SerializeField] private GameObject rampPrefab;


    void Start()
    {
        if (UseTransformInstead)
        {
            foreach (var posToSpawn in rampsTransform)
            {
                var RampSpawn = Instantiate(rampPrefab, posToSpawn.position, posToSpawn.rotation, transform);
                // The same 90-degree yaw offset as the list branch, so both sources give ramps the
                // same facing.
                RampSpawn.transform.localEulerAngles -= new Vector3(0, 90, 0);
            }

        }
        else
        {
            for (int i = 0; i < rampsPosition.Count; i++)
            {
                var RampSpawn = Instantiate(rampPrefab, rampsPosition[i], Quaternion.identity, transform);
                // Example: a rotation of (0, 90, 0) becomes local angles (0, 0, 0).
                RampSpawn.transform.localEulerAngles = rampsRotation[i] - new Vector3(0, 90, 0);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
