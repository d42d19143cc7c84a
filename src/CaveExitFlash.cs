/*
 * Turns a light on at full brightness when a car enters this trigger and fades it to zero after
 * the car leaves. Entering cancels any fade held in fadeRoutine and sets maxIntensity at once.
 * Leaving starts a fade from whatever the intensity is at that moment, so leaving during a fade
 * restarts it from the current level.
 */
using UnityEngine;
using System.Collections;

public class CaveExitFlash : MonoBehaviour
{
    [Header("Flash Settings")]
    [SerializeField] private Light flashLight;
    [SerializeField] private float maxIntensity = 20000f; 
    [SerializeField] private float fadeDuration = 1.5f;

    private Coroutine fadeRoutine;

    private void Start()
    {
        if (flashLight != null) flashLight.intensity = 0f;
    }

    private void OnTriggerEnter(Collider other)
    {
        Debug.Log("Cave Flash Triggered");
        if (other.GetComponentInParent<CarController>())
        {
            if (fadeRoutine != null) StopCoroutine(fadeRoutine);
            flashLight.intensity = maxIntensity;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.GetComponentInParent<CarController>())
        {
            if (fadeRoutine != null) StopCoroutine(fadeRoutine);
            fadeRoutine = StartCoroutine(FadeOutFlash());
        }
    }

    private IEnumerator FadeOutFlash()
    {
        if (flashLight == null) yield break;

        float startIntensity = flashLight.intensity;
        float timer = 0f;
        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;
            // Lerp from the bright flash down to 0
            flashLight.intensity = Mathf.Lerp(startIntensity, 0f, timer / fadeDuration);
            yield return null;
        }
        // When fadeDuration is zero or less the loop is skipped, and only this line turns the
        // light off.
        flashLight.intensity = 0f;
    }
}
