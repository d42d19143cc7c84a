/*
 * Turns drift input from CarController into nitro visuals for two exhausts each LateUpdate. Drift
 * press time becomes a tier from 0 to 6. Releasing a drift that had built at least minBoostTrigger
 * starts a boost lasting boostDuration seconds. The same values then go to both
 * NitroVFX.ApplyState calls, and the drift values are stored last so the next frame can detect a
 * release.
 */
using UnityEngine;
using UnityEngine.VFX;

public class NitroVFXController : MonoBehaviour
{
    [SerializeField] private CarController carController;
    [SerializeField] private NitroVFX leftNitro, rightNitro;

    [SerializeField] private float minBoostTrigger = 0.5f;
    [SerializeField] private float boostDuration = 1f;

    [SerializeField] private bool enableLogs;

    private bool previousAccumulating;
    private float previousAccumulatedBoost;

    private float boostTimer;
    private bool boostActive;

    private void LateUpdate()
    {
        float accumulateBoost = carController.GetDriftPressTime();

        int currentTier = ReturnTierBoost(accumulateBoost);

        bool isAccumulating = carController.IsDrifting();

        // Uses last frame's accumulated value, the last one measured while drifting; a new release
        // during an active boost restarts the timer.
        if (
            previousAccumulating &&
            !isAccumulating &&
            previousAccumulatedBoost >= minBoostTrigger
        )
        {
            boostActive = true;
            boostTimer = boostDuration;

            if (enableLogs)
            {
                Debug.Log(
                    $"[NitroVFXController] " + $"Frame {Time.frameCount} | " + $"BOOST TRIGGERED on drift release | " + $"accumulatedBoost={accumulateBoost:F2} | " + $"tier={currentTier}"
                );
            }
        }

        if (boostActive)
        {
            // The timer also ticks on the trigger frame, so the boost counts boostDuration from
            // that frame.
            boostTimer -= Time.deltaTime;

            if (boostTimer <= 0f)
            {
                boostActive = false;

                if (enableLogs)
                {
                    Debug.Log(
                        $"[NitroVFXController] " + $"Frame {Time.frameCount} | " + $"BOOST ENDED"
                    );
                }
            }
        }

        if (enableLogs)
        {
            Debug.Log(
                $"[NitroVFXController] " + $"Frame {Time.frameCount} | " + $"accumulatedBoost={accumulateBoost:F2} | " + $"isAccumalating={isAccumulating} | " + $"getBoostDrift={boostActive} | " + $"currentTier={currentTier}"
            );
        }

        // Les deux Nitros utilisent la même logique
        leftNitro.ApplyState(
            accumulateBoost,
            isAccumulating,
            boostActive,
            currentTier
        );

        rightNitro.ApplyState(
            accumulateBoost,
            isAccumulating,
            boostActive,
            currentTier
        );

        previousAccumulating = isAccumulating;

        previousAccumulatedBoost = accumulateBoost;

    }


    /// <summary>
    /// 0.6 gives tier 1, 1.2 gives tier 4, and 1.5 or more gives 6; 0.5 or less is 0, so a release
    /// at exactly minBoostTrigger boosts with tier 0.
    /// </summary>
    private int ReturnTierBoost (float _accumulateBoost)
    {
        if (_accumulateBoost >= 1.5f)
            return 6;

        if (_accumulateBoost > 1.3f)
            return 5;

        if (_accumulateBoost > 1.1f)
            return 4;

        if (_accumulateBoost > 0.9f)
            return 3;

        if (_accumulateBoost > 0.7f)
            return 2;

        if (_accumulateBoost > 0.5f)
            return 1;

        return 0;
    }

}
