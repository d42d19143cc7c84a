/*
 * Plays the configured effect at this object's position, unrotated, each time the space key is
 * pressed.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class GroundImpactVFX : MonoBehaviour
{
    [SerializeField] private FX_Key fxKey;

    private void Update()
    {
        if (Keyboard.current.spaceKey.wasPressedThisFrame)
        {
            FX_Manager.instance.PlayFX(
                fxKey,
                transform.position,
                Quaternion.identity
            );
        }
    }
}
