/*
 * Shows a full-screen damage vignette when TriggerHurt is called. It enables a renderer feature
 * and sets the material's _VignetteRadius to the start amount, holds that for hurtDisplayTime,
 * eases the radius to 1 over fadeOutTime, and then disables the feature. A new hit restarts the
 * sequence, and disabling or destroying the component restores radius 1 and hides the feature.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
public class ScreenDamageTest : MonoBehaviour
{
    [Header("Reference")]
    [SerializeField] private ScriptableRendererFeature fullScreenDamage;
    [SerializeField] private float hurtDisplayTime = 1;
    [SerializeField] private float fadeOutTime = 1;

    [Header("Intensity")]
    [SerializeField] private float VIGNETTE_INTENSITY_START_AMOUNT = .5f;

    private int vignetteRadius = Shader.PropertyToID("VignetteRadius");
    private int vignetteDarkness = Shader.PropertyToID("VignetteDarking");
    private int vignetteSmoothness = Shader.PropertyToID("VignetteSmoothness");

    [SerializeField] private Material material;

    private Coroutine hurtCoroutine;

    /// <summary>
    /// Holds the last instance to run Awake; OnDestroy clears it only if it still points at this
    /// one.
    /// </summary>
    public static ScreenDamageTest Instance;

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        fullScreenDamage.SetActive(false);
    }

    private void OnDisable()
    {
        ResetDamageEffect();
    }

    private void OnDestroy()
    {
        ResetDamageEffect();

        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void ResetDamageEffect()
    {
        if (hurtCoroutine != null)
        {
            StopCoroutine(hurtCoroutine);
            hurtCoroutine = null;
        }

        if (material != null)
        {
            material.SetFloat("_VignetteRadius", 1f);
        }

        if (fullScreenDamage != null)
        {
            fullScreenDamage.SetActive(false);
        }
    }

    void Update()
    {
    }

    public void TriggerHurt()
    {
        if (hurtCoroutine != null)
        {
            // The running sequence is stopped, so only one coroutine writes to the material, and
            // the new one starts again from the start amount.
            StopCoroutine(hurtCoroutine);
        }

        hurtCoroutine = StartCoroutine(Hurt());
    }

    public System.Collections.IEnumerator Hurt()
    {
        fullScreenDamage.SetActive(true);

        material.SetFloat("_VignetteRadius", VIGNETTE_INTENSITY_START_AMOUNT);

        // A display time of zero or less skips the wait and fades at once.
        if (hurtDisplayTime > 0)
        {
            yield return new WaitForSeconds(hurtDisplayTime);
        }

        float elapsedTime = 0f;
        // Lerp reaches 1 when elapsedTime passes fadeOutTime; e.g. a start of 0.5 with fadeOutTime
        // 1 gives 0.75 after half a second.
        while (elapsedTime < fadeOutTime)
        {
            elapsedTime += Time.deltaTime;

            float radius = Mathf.Lerp(VIGNETTE_INTENSITY_START_AMOUNT, 1f, elapsedTime / fadeOutTime);
            material.SetFloat("_VignetteRadius", radius);

            yield return null;
        }

        // Sets exactly 1, which also covers a fadeOutTime of zero or less, when the loop never
        // runs.
        material.SetFloat("_VignetteRadius", 1f);

        fullScreenDamage.SetActive(false);

        hurtCoroutine = null;
    }
    /// <summary>
    /// Maps _value from one range onto another and clamps it; e.g. 5 from 0..10 onto 0..1 gives
    /// 0.5.
    /// </summary>
    float Remap(float _value, float _fromMin, float _fromMax, float _toMin, float _toMax)
    {
        return Mathf.Lerp(_toMin, _toMax, Mathf.InverseLerp(_fromMin, _fromMax, _value));
    }
}
