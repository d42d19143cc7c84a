/*
 * Asset that holds named colors, looked up by exact id.
 */
using System;
using UnityEngine;

[CreateAssetMenu(
    fileName = "TrailColorCollection",
   menuName = "FX/TrailColorCollection"
)]
public class TrailColorCollection : ScriptableObject
{
    [Serializable]
    public struct ColorEntry
    {
        public string id;
        public Color color;
    }

    [SerializeField] private ColorEntry[] colors;

    /// <summary>
    /// Linear search in which the first entry with a matching id wins; a miss yields white and
    /// false.
    /// </summary>
    public bool TryGetColor(
        string _id,
        out Color _color
    )
    {
        foreach (ColorEntry c in colors)
        {
            if (c.id == _id)
            {
                _color = c.color;
                return true;
            }
        }

        _color = Color.white;
        return false;
    }
}
