/*
 * Serializable library entry that pairs an FX_Key with its pooled prefab and settings.
 */
using System;

[Serializable]
public class FX_Entry 
{
    public FX_Key key;
    public FX_Instance prefab;
    public FX_PlayMode playMode;
    public int preWarmCount = 5;
    public float fallBackLifeTime = 2f;
}
