/*
 * Drives the HUD health gauge and a shake of the HUD gauges, and reacts when the car's hp reaches
 * zero. On Start and on each scene load it finds the UI object by name if needed, rebinds Image
 * and TMP_Text children by their GameObject names, and caches their anchored positions as shake
 * bases. RemoveHP refreshes the gauge and shakes it; at hp 0 or below it either ends survival mode
 * or triggers a DeathCondition. AddHP changes carData.hp itself, but RemoveHP only reads it, so hp
 * must be lowered before RemoveHP is called.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PlayerHP : MonoBehaviour
{
    /// <summary>
    /// Holds the last PlayerHP to run Awake; earlier ones are overwritten, not destroyed.
    /// </summary>
    public static PlayerHP instance;

    [Header("UI Health")]
    [SerializeField] private Image hpGaugeBD;
    [SerializeField] private Image hpGauge;
    [SerializeField] private Image speedoBase;
    [SerializeField] private Image boostGauge;
    [SerializeField] private Image boostWheele;
    [SerializeField] private Image boostText;
    [SerializeField] private TMPro.TMP_Text speed;

    [SerializeField] private GameObject UI;

    [Header("Shake force")]
    [SerializeField] private float shakeDuration = 0.15f;
    [SerializeField] private float shakeStrength = 12f;

    private Coroutine shakeRoutine;
    private RectTransform[] shakesTargets;
    private Vector2[] basePos;

    public CarData carData;

    void Awake()
    {
        instance = this;
        UpdateDisplay();
    }

    void Start()
    {
        RebindUI();
        UpdateDisplay();
    }

    void Update()
    {

    }

    private void OnEnable()
    {
        // Subscribed only while enabled, so each scene load during that time rebinds the UI
        // references.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene _scene, LoadSceneMode _mode)
    {
        RebindUI();
        UpdateDisplay();
    }

    private void RebindUI()
    {
        if (UI == null)
        {
            // A reference destroyed with its old scene compares equal to null, so it is looked up
            // again; GameObject.Find matches only active objects.
            UI = GameObject.Find("UI");
        }

        // Passing true includes inactive children, so hidden gauges are still bound.
        Image[] images = UI.GetComponentsInChildren<Image>(true);

        foreach (Image img in images)
        {
            // Only these six names bind; if several children share a name, the last one found
            // wins.
            switch (img.gameObject.name)
            {
                case "HP_Gauge_BG":
                    hpGaugeBD = img;
                    break;

                case "HP_Gauge":
                    hpGauge = img;
                    break;

                case "Speedo_Base":
                    speedoBase = img;
                    break;

                case "Boost_Gauge":
                    boostGauge = img;
                    break;

                case "Boost_Wheel":
                    boostWheele = img;
                    break;

                case "Boost_Text":
                    boostText = img;
                    break;
            }
        }

        TMPro.TMP_Text[] texts = UI.GetComponentsInChildren<TMPro.TMP_Text>(true);

        foreach (TMPro.TMP_Text t in texts)
        {
            if (t.gameObject.name == "Speed")
            {
                speed = t;
                // The first text named Speed wins, unlike the images above.
                break;
            }
        }
        // Bases are captured again after every rebind, so a shake uses the positions of the
        // current scene's UI.
        CacheShakeTargets();
    }

    private void CacheShakeTargets()
    {
        List<RectTransform> list = new List<RectTransform>();

        if (hpGaugeBD != null) list.Add(hpGaugeBD.rectTransform);
        if (hpGauge != null) list.Add(hpGauge.rectTransform);
        if (speedoBase != null) list.Add(speedoBase.rectTransform);
        if (boostGauge != null) list.Add(boostGauge.rectTransform);
        if (boostWheele != null) list.Add(boostWheele.rectTransform);
        if (boostText != null) list.Add(boostText.rectTransform);
        if (speed != null) list.Add(speed.rectTransform);

        shakesTargets = list.ToArray();
        basePos = new Vector2[shakesTargets.Length];

        for (int i = 0; i < shakesTargets.Length; i++)
        {
            basePos[i] = shakesTargets[i].anchoredPosition;
        }
    }

    void UpdateDisplay()
    {
        if (carData == null || hpGauge == null) return;

        // The float cast avoids integer division; e.g. hp 3 of hpMax 10 gives 0.3, which is drawn
        // as a fill of 0.225.
        float percent = (float)carData.hp / carData.hpMax;

        // The gauge fills at most three quarters of its image, so full health gives 0.75.
        hpGauge.fillAmount = percent * 0.75f;

    }

    void ResetShake()
    {
        for (int i = 0; i < shakesTargets.Length; i++)
        {
            shakesTargets[i].anchoredPosition = basePos[i];
        }
    }

    void Shock()
    {
        if (shakesTargets == null || shakesTargets.Length == 0) return;

        // The running shake is stopped first, so only one coroutine moves the targets.
        if (shakeRoutine != null) StopCoroutine(shakeRoutine);
        // Snapped back first: StartCoroutine runs the coroutine up to its first yield, which
        // captures the start positions.
        ResetShake();
        shakeRoutine = StartCoroutine(ShakeCoroutine(shakeDuration, shakeStrength));
    }

    IEnumerator ShakeCoroutine(float _duration, float _strength)
    {
        Vector2[] startPosition = new Vector2[shakesTargets.Length];

        for (int i = 0; i < shakesTargets.Length; i++)
            startPosition[i] = shakesTargets[i].anchoredPosition;

        float time = 0f;

        while (time < _duration)
        {
            // Squared falloff: halfway through the duration, the shake is at 0.25 of full
            // strength.
            float alpha = 1f - (time / _duration);
            alpha *= alpha;

            // One offset per frame moves every target together.
            Vector2 offset = Random.insideUnitCircle * _strength * alpha;

            for (int i = 0; i < shakesTargets.Length; i++)
                shakesTargets[i].anchoredPosition = startPosition[i] + offset;

            // Unscaled time keeps the shake running while timeScale is 0.
            time += Time.unscaledDeltaTime;
            // After the loop the targets keep the last small offset; only ResetShake in the next
            // Shock returns them to their bases.
            yield return null;
        }
    }

    public void RemoveHP()
    {
        UpdateDisplay();
        Shock();
        // In mode "Survival" the end menu opens; in any other mode a DeathCondition is searched
        // for, and nothing happens if none exists.
        if (carData.hp <= 0)
        {
            if (GamemodeManager.Instance.modeName == "Survival")
            {
                GamemodeManager.Instance.TriggerEndMenu(carData);
            }
            else
            {
                if (FindFirstObjectByType<DeathCondition>() != null)
                    FindFirstObjectByType<DeathCondition>().TriggerDeath();
            }
        }
    }
    public void AddHP(int _amount)
    {
        carData.hp += _amount;
        // Clamped to 0..hpMax; e.g. hp 8 plus 5 with hpMax 10 gives 10, and a negative amount
        // stops at 0.
        carData.hp = Mathf.Clamp(carData.hp, 0, carData.hpMax);
        UpdateDisplay();
    }

    public int GetPlayerHP()
    {
        if (carData == null)
        {
            Debug.LogError("[PlayerHP.cs]: carData is null, default value return.");
            // Returns 10 as a fallback when no car is bound.
            return 10;
        }
        else
        {
            return carData.hp;
        }
    }
}
