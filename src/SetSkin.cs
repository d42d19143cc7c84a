/*
 * Applies the texture at skinID in skinTex to every child renderer, both at Start and whenever
 * SetSkinId is called.
 */
using FMODUnity;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;
using Steamworks.Data;

public class SetSkin : MonoBehaviour
{
    [SerializeField]
    private int skinID;
    [SerializeField]
    private Texture2D[] skinTex;
    void Start()
    {
        SetSkinId(skinID);
    }

    public void SetSkinId(int skinID)
    {
        this.skinID = skinID;
        foreach (var mesh in GetComponentsInChildren<Renderer>())
        {
            // Renderer.material gives each renderer its own material instance, and skinID must be
            // a valid index into skinTex.
            mesh.material.SetTexture("_Texture", skinTex[skinID]);
        }
    }
}
