/*
 * Empty ScriptableObject asset whose identity serves as the dictionary key for an effect.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "FX/FX_Key")]
public class FX_Key : ScriptableObject
{

}
