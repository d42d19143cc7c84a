using UnityEngine;

/// <summary>
/// The car's motion for one frame: its velocity and how far it moved since the last frame.
/// </summary>
public struct CarMotionData
{
    public Vector3 velocity;
    public Vector3 frameDelta;
}
