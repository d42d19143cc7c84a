/*
 * Counts the checkpoints crossed by the local player's car and unlocks the finish line once all
 * have been crossed. Each instance adds itself to a static total at Start, marks itself passed on
 * its first entry, and briefly speeds up its visual effect.
 */
using UnityEngine;
using UnityEngine.VFX;

public class TriggerFinishLine : MonoBehaviour
{
    [SerializeField] private GameObject finishLine;
    [SerializeField] private VisualEffect checkpointEffect;
    /// <summary>
    /// Shared by all instances: how many checkpoints have started and how many the local car has
    /// crossed.
    /// </summary>
    private static float nbOfTrigger;
    private static float activeTrigger;
    public bool alreadyPassed;

    private void Start()
    {
        nbOfTrigger += 1;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only the locally owned car counts; its collider must also carry a CarController, and a
        // CarData for the finish-line call.
        if (other.CompareTag("Player") && other.GetComponent<CarController>().IsOwner)
        {
            if (!alreadyPassed)
            {
                alreadyPassed = true;
                activeTrigger += 1;
                // Once every checkpoint has been crossed, the finish line is allowed and the
                // shared count restarts at 0.
                if (activeTrigger >= nbOfTrigger)
                {
                    finishLine.GetComponent<FinishLevel>().SetCanPassFinalLine(true, other.GetComponent<CarData>());
                    activeTrigger = 0;
                }
                checkpointEffect.playRate = 40;
                // The effect plays at rate 40 for one second, then ResetSpeedEffect sets it back
                // to 1.
                Invoke("ResetSpeedEffect", 1);
            }
        }
    }

    private void ResetSpeedEffect()
    {
        checkpointEffect.playRate = 1;
    }


    private void OnDestroy()
    {
        // Destroying any one instance zeroes the shared counters for all of them.
        nbOfTrigger = 0;
        activeTrigger = 0;
    }
}
