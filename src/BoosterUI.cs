/*
 * Drives the boost HUD from how long the car's drift has been held, read each frame from the
 * controller passed to SendCarControllerToUI. Awake binds widgets by GameObject name under the UI
 * object and saves the rest position of each widget that shakes. While drift time is above zero,
 * Charge jitters those widgets and spins the boost wheel. Above 1.3 s it starts OverCharge, a
 * coroutine that blinks the success images against the base ones. UpdateDisplay sets the gauge
 * fill from the same time.
 */
using FMODUnity;
using System.Collections;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class BoosterUI : MonoBehaviour
{
    [SerializeField] private Image hpGaugeBD;
    [SerializeField] private Image hpGauge;
    [SerializeField] private Image speedoBase;
    [SerializeField] private Image boostGauge;
    [SerializeField] private Image boostWheele;
    [SerializeField] private Image boostText;
    [SerializeField] private Image boostTextSuccess;
    [SerializeField] private Image boostTextFailure;
    [SerializeField] private TMP_Text speed;
    [SerializeField] private Image speedoSuccess;
    [SerializeField] private Image speedoFailure;

    // Les shakes
    [SerializeField] private float shakeStrength = 12f;
    [SerializeField] private float rotationSpeed = 200f;
    [SerializeField] private float blinkSpeed = 0.3f;
    [SerializeField] private GameObject UI;


    /// <summary>
    /// Stays null until SendCarControllerToUI is called, and Update and UpdateDisplay do nothing
    /// until then.
    /// </summary>
    private CarController carController; // Référence au CarController du joueur
    /// <summary>
    /// Paired with isOverCharging: both are set when the blink coroutine starts, and both are
    /// cleared when it ends itself or Charge stops it.
    /// </summary>
    private Coroutine overChargeRoutine;
    private bool isOverCharging = false;
    private Coroutine releaseRoutine;
    private bool isReleasePlaying = false;

    /// <summary>
    /// True gives a stepped fill from ConvertToSegmentCount; false gives a smooth fill from the raw
    /// time.
    /// </summary>
    [SerializeField] private bool perSegment = false;
    /// <summary>
    /// Copied from the controller every Update; the overcharge coroutine reads it for its loop
    /// condition.
    /// </summary>
    [SerializeField] private float driftTime;

    private RectTransform[] shakesTargets;
    private Vector2[] basePos;

    private void Awake()
    {
        RebindUI();
        UpdateDisplay();

        speedoBase.gameObject.SetActive(true);
        speedoSuccess.gameObject.SetActive(false);
        speedoFailure.gameObject.SetActive(false);
        boostText.gameObject.SetActive(true);
        boostTextSuccess.gameObject.SetActive(false);
        boostTextFailure.gameObject.SetActive(false);
    }
    void Update()
    {
        if (!carController)
        {
            return;
        }
        driftTime = carController.GetDriftPressTime();

        Charge();
        UpdateDisplay();
    }
    /// <summary>
    /// Steps of 0.2 s starting at 0.5 s, strict except at the top: 0.5 gives 0, 0.6 gives 1, 1.4
    /// gives 5, and 1.5 or more gives 6.
    /// </summary>
    private int ConvertToSegmentCount(float _driftPressTime)
    {
        if(_driftPressTime >= 1.5f)
        {
            return 6;
        }
        else if (_driftPressTime > 1.3f)
        {
            return 5;
        }
        else if(_driftPressTime > 1.1f)
        {
            return 4;
        }
        else if(_driftPressTime > 0.9f)
        {
            return 3;
        }
        else if (_driftPressTime > 0.7f)
        {
            return 2;
        }else if (_driftPressTime > 0.5f)
        {
            return 1;
        }
        return 0;
    }
    void UpdateDisplay()
    {
        if (!carController)
            return;


        float value = 0f;

        int segmentCount = ConvertToSegmentCount(driftTime);
        if(perSegment)
        {
            // Four segments give 4 / 6 = 0.667, so the gauge fills to 0.5.
            value = segmentCount / 6f; // par segment
        }
        else
        {
            // Full at 1.5 s and held there, so the unused quarter of the gauge stays empty.
            value = Mathf.Clamp01(driftTime / 1.5f); // constant
        }

        // In smooth mode at 0.75 s: 0.75 / 1.5 = 0.5, giving a fill of 0.375.
        boostGauge.fillAmount = value * 0.75f;
    }

    private void RebindUI()
    {
        // GameObject.Find only finds an active object named UI, and it is only used when none was
        // assigned.
        if (!UI) UI = GameObject.Find("UI");

        // Inactive children are included so hidden success and failure images still bind. Names
        // not in the switch are ignored, and a later image with the same name replaces an earlier
        // one.
        var images = UI.GetComponentsInChildren<Image>(true);
        foreach (var img in images)
        {
            switch (img.gameObject.name)
            {
                case "HP_Gauge_BG": hpGaugeBD = img; 
                    break;
                case "HP_Gauge": hpGauge = img; 
                    break;
                case "Speedo_Base" :  speedoBase = img; 
                    break;
                case "Boost_Gauge": boostGauge = img; 
                    break;
                case "Boost_Wheel": boostWheele = img; 
                    break;
                case "Boost_Text": boostText = img; 
                    break;
                case "Boost_Text_Success": boostTextSuccess = img; 
                    break;
                case "Boost_Text_Failure": boostTextFailure = img; 
                    break;
                // The wheel's success and failure images are stored as speedoSuccess and
                // speedoFailure, the fields the blink and reset steps toggle.
                case "Boost_Wheel_Success": speedoSuccess = img; 
                    break;
                case "Boost_Wheel_Failure": speedoFailure = img; 
                    break;
            }
        }

        var texts = UI.GetComponentsInChildren<TMP_Text>(true);
        foreach (var txt in texts)
        {
            if(txt.gameObject.name == "Speed")
            {
                speed = txt;
                break;
            }
        }
        // Runs after binding because it reads the fields just set and records their positions as
        // rest positions.
        CacheShakeTargets();
    }

    public void SendCarControllerToUI(CarController _controller)
    {
        carController = _controller;
        Debug.Log($"BoosterUI liée à : {_controller.name} | ID: {_controller.GetInstanceID()}");
    }

    private IEnumerator OverCharge(float _intervalle)
    {
        // The toggles start opposite, so the first tick shows the success images and hides the
        // base ones. They swap every interval of scaled time while drift stays above 1.3 s.
        bool toggleBase = false;
        bool toggleSuccess = true;
        while (driftTime > 1.3f)
        {
            speedoSuccess.gameObject.SetActive(toggleSuccess);
            boostWheele.gameObject.SetActive(toggleBase);
            boostText.gameObject.SetActive(toggleBase);
            boostTextSuccess.gameObject.SetActive(toggleSuccess);
            toggleBase = !toggleBase;
            toggleSuccess = !toggleSuccess;

            yield return new WaitForSeconds(_intervalle);
        }
        // Leaving the loop restores the base look and clears both flags, so Charge can start a new
        // blink later.
        speedoSuccess.gameObject.SetActive(false);
        boostWheele.gameObject.SetActive(true);
        boostText.gameObject.SetActive(true);
        boostTextSuccess.gameObject.SetActive(false);
        isOverCharging = false;
        overChargeRoutine = null;
    }


    /// <summary>
    /// Only bound widgets are added. The positions saved here are what every shake offsets from, so
    /// this must run while the HUD is unshaken.
    /// </summary>
    private void CacheShakeTargets()
    {
        var list = new System.Collections.Generic.List<RectTransform>();

        if (hpGaugeBD) list.Add(hpGaugeBD.rectTransform);
        if (hpGauge) list.Add(hpGauge.rectTransform);

        // BOOST WHEEL/ BOOST TEXT/ BOOST GAUGE
        if (speedoBase) list.Add(speedoBase.rectTransform);
        if (boostGauge) list.Add(boostGauge.rectTransform);
        if (boostWheele) list.Add(boostWheele.rectTransform);

        // Speedometer
        if (speedoBase) list.Add(speedoBase.rectTransform);
        if (boostGauge) list.Add(boostGauge.rectTransform);
        if (boostWheele) list.Add(boostWheele.rectTransform);

        //Overcharge/Perfectcharge BOOST WHEEL/WHEEL TEXT/WHEEL GAUGE //
        if (speedoSuccess) list.Add(speedoSuccess.rectTransform);
        if (speedoFailure) list.Add(speedoFailure.rectTransform);

        if (boostText) list.Add(boostText.rectTransform);
        if (boostTextSuccess) list.Add(boostTextSuccess.rectTransform);
        if (boostTextFailure) list.Add(boostTextFailure.rectTransform);

        if (speed) list.Add(speed.rectTransform);


        shakesTargets = list.ToArray();

        // Memorisation de la position initiale 
        basePos = new Vector2[shakesTargets.Length];
        for (int i = 0; i < shakesTargets.Length; i++)
            basePos[i] = shakesTargets[i].anchoredPosition;
    }

    private void Charge()
    {
        if (shakesTargets == null || shakesTargets.Length == 0)
            return;

        if (driftTime > 0f)
        {
            // One random offset within shakeStrength of zero is shared by all targets, so the HUD
            // moves as a block. A new offset each frame makes the jitter, always measured from the
            // rest positions so it never drifts.
            Vector2 offset = Random.insideUnitCircle * shakeStrength;
            for (int i = 0; i < shakesTargets.Length; i++)
            {
                shakesTargets[i].anchoredPosition = basePos[i] + offset;
            }



            if (boostWheele != null)
            {
                // Adds rotationSpeed degrees per second clockwise: at 200 and 60 frames per
                // second, about 3.3 degrees a frame.
                boostWheele.rectTransform.rotation *= Quaternion.Euler(0f, 0f, -rotationSpeed * Time.deltaTime);

            }

            // OverChargeing
            if (driftTime > 1.3f)
            {
                // The flag starts the blink only once per overcharge, and the return keeps the
                // code below from undoing the sprites the coroutine is toggling.
                if (!isOverCharging)
                {
                    isOverCharging = true;
                    overChargeRoutine = StartCoroutine(OverCharge(blinkSpeed));
                }
                return;
            }
            // Si on sort du over-charge
            if (isOverCharging && overChargeRoutine != null)
            {
                // Dropping back under 1.3 s stops the blink mid-cycle, so the base sprites are
                // forced below rather than left to the coroutine's own exit.
                StopCoroutine(overChargeRoutine);
                overChargeRoutine = null;
                isOverCharging = false;
            }
            speedoSuccess.gameObject.SetActive(false);
            boostWheele.gameObject.SetActive(true);
            boostText.gameObject.SetActive(true);
            boostTextSuccess.gameObject.SetActive(false);
        }

        else
        {
            // En cas de RAZ complets
            if (isOverCharging && overChargeRoutine != null)
            {
                StopCoroutine(overChargeRoutine);
                overChargeRoutine = null;
                isOverCharging = false;
            }

            // With drift at zero, any blink is stopped, the base sprites come back and every
            // target returns to rest.
            speedoSuccess.gameObject.SetActive(false);
            boostWheele.gameObject.SetActive(true);
            boostText.gameObject.SetActive(true);
            boostTextSuccess.gameObject.SetActive(false);

            ResetShake();
        }
    }

    private void ResetShake()
    {
        for (int i = 0; i < shakesTargets.Length; i++)
            shakesTargets[i].anchoredPosition = basePos[i];
    }

    private void ReleaseOverCharge()
    {
        for (int i = 0; i < shakesTargets.Length; i++)
        {
            if (shakesTargets[i].gameObject.name == "Boost_Text_Success" || shakesTargets[i].gameObject.name == "Boost_Wheel_Success")
            {
                continue;
            }
        }
    }

    private void Shock()
    {
        if (shakesTargets == null || shakesTargets.Length == 0)
        {
            return;
        }
    }
    /// <summary>
    /// Shakes from wherever the targets are now, with strength decaying as (1 - t/d)²: halfway
    /// through, a strength of 20 gives offsets up to 5. Unscaled time keeps it running while
    /// timeScale is 0.
    /// </summary>
    private IEnumerator ShakeCoroutine(float duration, float strength)
    {
        var startPosition = new Vector2[shakesTargets.Length];
        for (int i = 0; i < shakesTargets.Length; i++)
        {
            startPosition[i] = shakesTargets[i].anchoredPosition;
        }
        float time = 0f;

        while (time < duration)
        {
            float factor = 1 - (time / duration);
            factor *= factor;
            Vector2 offset = Random.insideUnitCircle * strength * factor;
            for (int i = 0; i < shakesTargets.Length; i++)
            {
                shakesTargets[i].anchoredPosition = startPosition[i] + offset;
            }
            time += Time.unscaledDeltaTime;
            yield return null;
        }
    }
}
