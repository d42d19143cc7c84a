/*
 * Plays the fxKey effect at this object's position, unrotated, on each press of the keyboard's F
 * key.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class FireWorkVFX : MonoBehaviour
{
    [SerializeField] private FX_Key fxKey;


    void Update()
    {
        if (Keyboard.current.fKey.wasPressedThisFrame)
        {
            FX_Manager.instance.PlayFX(fxKey, transform.position, Quaternion.identity);
        }
    }
}
