using UnityEngine;
using UnityEngine.VFX;
using Unity.Netcode;

/// <summary>
/// Start and Update are empty, so this component has no behaviour of its own.
/// </summary>
public class VFX : MonoBehaviour
{
    VisualEffect effect;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
