/*
 * Fades a sun light to a cave level while a car is inside this trigger, and back to its outdoor
 * level when the car leaves. Start stores the light's initial intensity as the outdoor level. Each
 * enter or exit stops the fade in fadeRoutine and starts a new one from the current intensity, so
 * turning back halfway fades on from wherever the light is.
 */
using UnityEngine;
using System.Collections;

public class CaveSunDimmer : MonoBehaviour
{
    [Header("Light Settings")]
    [SerializeField] private Light sunLight;
    [Range(-5f,5f)]
    [SerializeField] private float insideIntensity;
    [SerializeField] private float fadeDuration = 1.5f;

    private float outsideIntensity;
    private Coroutine fadeRoutine;

    private void Start()
    {
        if (sunLight != null)
            outsideIntensity = sunLight.intensity;
    }

    private void OnTriggerEnter(Collider other)
    {

        if (other.GetComponentInParent<CarController>())
        {
            if (fadeRoutine != null) StopCoroutine(fadeRoutine);
            Debug.Log("Car enter a cave");
            fadeRoutine = StartCoroutine(FadeLight(insideIntensity));
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.GetComponentInParent<CarController>())
        {
            if (fadeRoutine != null) StopCoroutine(fadeRoutine);
            Debug.Log("Car exit a cave");
            fadeRoutine = StartCoroutine(FadeLight(outsideIntensity));
        }
    }

    private IEnumerator FadeLight(float targetIntensity)
    {
        if (sunLight == null) yield break;

        float startIntensity = sunLight.intensity;
        float timer = 0f;

        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;
            sunLight.intensity = Mathf.Lerp(startIntensity, targetIntensity, timer / fadeDuration);
            yield return null;
        }
        // Sets the exact target even when fadeDuration is zero or less and the loop never runs.
        sunLight.intensity = targetIntensity;
    }
}
