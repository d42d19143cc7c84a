/*
 * Asset holding named smoke color sets, looked up by id through TryGetColor.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "FX/SmokeColorCollection", fileName = "SmokeColorPalette")]
public class SmokeColorCollection : ScriptableObject
{
    [Serializable]
    public struct ColorEntry
    {
        public string id;
        public Color startColor;
        public Color endColor;
        public Color highlightColor;
        public Color halftoneColor;
    }

    [SerializeField] private ColorEntry[] colors;

    public bool TryGetColor(string _id, out Color _startColor, out Color _endColor, out Color _highlightColor, out Color _halftoneColor)
    {
        // Linear search with case-sensitive string equality; the first matching id wins, so later
        // duplicates are never returned.
        foreach (var c in colors)
        {
            if (c.id == _id)
            {
                _startColor = c.startColor;
                _endColor = c.endColor;
                _highlightColor = c.highlightColor;
                _halftoneColor = c.halftoneColor;
                return true;
            }
        }
        // On a miss all four outputs are white and the method returns false.
        _startColor = Color.white;
        _endColor = Color.white;
        _highlightColor = Color.white;
        _halftoneColor = Color.white;
        return false;
    }
}
