using UnityEngine;
using UnityEngine.VFX;

/// <summary>
/// Plays the VFX, particles and sound, then deactivates the object rather than destroying it, so it
/// can be played again.
/// </summary>
public class ExplosionEffectController : MonoBehaviour
{
    [Tooltip("Temps avant que l'objet ne se désactive (en secondes)")]
    public float duration = 2f;

    private VisualEffect vfx;
    private ParticleSystem[] particles;

    public FMODUnity.EventReference explosionSound;

    void Awake()
    {
        // Recherche du composant dans l’objet ou ses enfants
        vfx = GetComponent<VisualEffect>();
        particles = GetComponentsInChildren<ParticleSystem>();
    }

    public void PlayEffect()
    {
        // Joue le VFX s’il existe
        if (vfx != null)
        {
            vfx.Play();
        }

        // Joue les particules si elles existent
        if (particles != null && particles.Length > 0)
        {
            foreach (var ps in particles)
            {
                // Stopping first makes systems that are still playing restart from the beginning.
                ps.Stop(); // Reset propre au cas où elles étaient déjà lancées
                ps.Play();
            }
        }
        AudioManager.instance.PlayOneShot(explosionSound, transform.position);

        // Annule un ancien timer si on re-spawn
        StopAllCoroutines();

        // Lance le timer de désactivation
        StartCoroutine(DeactivateAfterTime());
    }

    private System.Collections.IEnumerator DeactivateAfterTime()
    {
        yield return new WaitForSeconds(duration);
        gameObject.SetActive(false);
    }
}
