/*
 * Wraps a VisualEffect as an FX_Instance and hands it back through OnFinished after a delay. The
 * delay runs in a single tracked coroutine: PlayOneShot and Stop schedule it, and
 * StartReleaseRoutine cancels any earlier one first. StopImmediate and ResetState cancel it
 * without firing.
 */
using UnityEngine;
using UnityEngine.VFX;
using System.Collections;

public class VisualEffectInstance : FX_Instance
{
    [SerializeField] private VisualEffect visualEffect;

    // When it is an OneShot, we need to desactivate after some times
    private Coroutine _releaseRoutine;

    private void Awake()
    {
        // Falls back to a VisualEffect on the same object when none is assigned.
        if (visualEffect == null) visualEffect = GetComponent<VisualEffect>();

        if (visualEffect == null) Debug.LogError("No VisualEffect found on " + name + ".", this);
    }

    /// <summary>
    /// OneShot mode : play again from the start event if it already playing
    /// </summary>
    public void PlayOneShot(float _lifeTime)
    {
        if (visualEffect == null) return;

        Play();
        // Calling this again restarts the lifetime countdown.
        StartReleaseRoutine(_lifeTime);
    }

    /// <summary>
    /// Gestion of the lifetime before desactivation
    /// </summary>
    private IEnumerator AutoReleaseRoutine(float _lifeTime)
    {
        yield return new WaitForSeconds(_lifeTime);
        OnFinished?.Invoke(this);
        // Clearing the handle here stops StopCurrentRoutine from acting on a coroutine that has
        // already finished.
        _releaseRoutine = null;
    }

    public override void Play()
    {
        if (visualEffect == null) return;
        visualEffect.Play();
    }

    public override void Stop()
    {
        if (visualEffect == null) return;
        visualEffect.Stop();

        // Stopping leaves live particles one second before OnFinished fires.
        StartReleaseRoutine(1f);
    }

    private void StartReleaseRoutine(float _delay)
    {
        StopCurrentRoutine();
        _releaseRoutine = StartCoroutine(AutoReleaseRoutine(_delay));
    }

    private void StopCurrentRoutine()
    {
        if (_releaseRoutine != null)
        {
            StopCoroutine(_releaseRoutine);
            _releaseRoutine = null;
        }
    }

    public override void StopImmediate()
    {
        if (visualEffect == null) return;

        StopCurrentRoutine();
        // Reinit clears the live particles at once. Since the routine is cancelled, no OnFinished
        // comes from this path.
        visualEffect.Reinit();
        visualEffect.Stop();
    }

    /// <summary>
    /// Clean the state when it is desactivating
    /// </summary>
    public override void ResetState()
    {
        // This runs before the null check, so a pending release is dropped even without a
        // VisualEffect.
        StopCurrentRoutine();

        if (visualEffect == null) return;

        visualEffect.Stop();
        visualEffect.Reinit();
    }

    // Method to control parameters in VFX Graph
    public void SetFloat(string _propertyName, float _value) => visualEffect.SetFloat(_propertyName, _value);

    public void SetVector2(string _propertyName, Vector2 _value) => visualEffect.SetVector2(_propertyName, _value);

    public void SetVector3(string _propertyName, Vector3 _value) => visualEffect.SetVector3(_propertyName, _value);

    /// <summary>
    /// The Color converts implicitly to a Vector4.
    /// </summary>
    public void SetColor(string _propertyName, Color _value) => visualEffect.SetVector4(_propertyName, _value);

    public void SetBool(string _propertyName, bool _value) => visualEffect.SetBool(_propertyName, _value);

    public void SendEvent(string _propertyName) => visualEffect.SendEvent(_propertyName);

}
