/*
 * Asset holding the FX_Entry list that FX_Manager indexes when it wakes.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "VFXLibrary", menuName = "Scriptable Objects/VFX Library")]
public class FX_Library : ScriptableObject
{
    public List<FX_Entry> entries = new List<FX_Entry>();
}
