/*
 * Base class for pooled effects: FX_Manager sets key and points OnFinished at ReleaseFX, so an
 * instance can return itself to its pool.
 */
using System;
using UnityEngine;

public abstract class FX_Instance : MonoBehaviour
{
    public FX_Key key { get; set; }
    public Action<FX_Instance> OnFinished { get; set; }
    public abstract void Play();
    public abstract void Stop();        
    public abstract void StopImmediate();  
    public abstract void ResetState(); 
}
