using UnityEngine;

public class SpeedDistortionEffect : MonoBehaviour
{
    [SerializeField] private Material uiMaterial;
    [Range(0,2)] public float strength;
    // Update is called once per frame
    void Update()
    {
        // Written every frame, so changes to strength from the Inspector or an animation show
        // immediately.
        uiMaterial.SetFloat("_Strength",strength);
    }
}
