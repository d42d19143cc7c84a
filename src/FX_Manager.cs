/*
 * Pools effect instances per FX_Key from an FX_Library. Awake registers a singleton, indexes the
 * valid entries, creates one empty queue per key, then fills each queue with preWarmCount inactive
 * instances. CreateInstance dequeues or instantiates an instance, positions it, activates it and
 * resets it; PlayFX then plays it according to the entry's play mode. Instances come back through
 * ReleaseFX, which each one holds as its OnFinished callback, or through StopNowFX. Entries and
 * pools are added only in BuildLibraryCache and always together, so every registered key has a
 * queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

public class FX_Manager : MonoBehaviour, ISerializationCallbackReceiver
{
    [SerializeField] private FX_Library library;

    public static FX_Manager instance { get; private set; }

    /// <summary>
    /// Maps each key to the first valid entry found for it; later duplicates are skipped.
    /// </summary>
    private readonly Dictionary<FX_Key, FX_Entry> _entriesLibrary = new Dictionary<FX_Key, FX_Entry>();

    /// <summary>
    /// One queue of inactive instances per registered key, holding prewarmed or released instances.
    /// </summary>
    private readonly Dictionary<FX_Key, Queue<FX_Instance>> _pools = new Dictionary<FX_Key, Queue<FX_Instance>>();

    [Header("Debug (Visible en mode Play)")]
    [SerializeField] private List<PoolDebugInfo> debugPoolState = new();

    [Serializable]
    public struct PoolDebugInfo
    {
        public FX_Key key;
        public int pooledCount;
    }

    /// <summary>
    /// Rebuilds debugPoolState from _pools each time Unity serializes the component, so the
    /// Inspector shows the current pooled counts.
    /// </summary>
    public void OnBeforeSerialize()
    {
        debugPoolState.Clear();

        if (_pools == null)
            return;

        foreach (var kvp in _pools)
        {
            debugPoolState.Add(new PoolDebugInfo
            {
                key = kvp.Key,
                pooledCount = kvp.Value.Count
            });
        }
    }

    public void OnAfterDeserialize() { }

    private void Awake()
    {
        // Keeps the first manager; a later one destroys its whole GameObject, including any other
        // components on it.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        if (library == null)
        {
            Debug.LogError("FX_Manager has no FX_Library assigned.", this);
            // Disabling leaves both dictionaries empty, so CreateInstance logs and returns null
            // for every key.
            enabled = false;
            return;
        }

        // The cache must exist first, because PreWarmPools walks _entriesLibrary and enqueues into
        // _pools.
        BuildLibraryCache();
        PreWarmPools();
    }

    private void BuildLibraryCache()
    {
        _entriesLibrary.Clear();
        _pools.Clear();

        foreach (FX_Entry entry in library.entries)
        {
            if (entry == null || entry.key == null || entry.prefab == null)
            {
                Debug.LogWarning("An FX entry is missing or has no key/prefab.");
                continue;
            }

            // The earlier entry wins; e.g. two entries with one key and prewarm counts 5 and 3
            // give a single pool prewarmed with 5.
            if (_entriesLibrary.ContainsKey(entry.key))
            {
                Debug.LogWarning($"Duplicate FX_Key found in the library : {entry.key}");
                continue;
            }

            _entriesLibrary.Add(entry.key, entry);
            _pools.Add(entry.key, new Queue<FX_Instance>());
        }
    }

    private void PreWarmPools()
    {
        foreach (FX_Entry entry in _entriesLibrary.Values)
        {
            if (entry == null || entry.key == null || entry.prefab == null)
                continue;

            for (int i = 0; i < entry.preWarmCount; i++)
            {
                FX_Instance newInstance = CreateNewInstance(entry);
                _pools[entry.key].Enqueue(newInstance);
            }
        }
    }

    private FX_Instance CreateNewInstance(FX_Entry _entry)
    {
        Debug.Log($"[FX_Manager] New instance created for key {_entry.key.name}");

        // Parented under the manager; ReleaseFX reparents it here again, so pooled instances sit
        // under the manager.
        FX_Instance instance = Instantiate(_entry.prefab, transform);
        instance.key = _entry.key;
        // With this callback an instance can hand itself back to the pool when it finishes.
        instance.OnFinished = ReleaseFX;
        instance.gameObject.SetActive(false);
        return instance;
    }

    public FX_Instance CreateInstance(FX_Key _key, Vector3 _position, Quaternion _angle)
    {
        // An unknown key logs a warning and returns null; a null key throws from TryGetValue.
        if (!_entriesLibrary.TryGetValue(_key, out FX_Entry request))
        {
            Debug.LogWarning("No FX found for key : " + _key.name);
            return null;
        }

        FX_Instance fx;
        // This lookup cannot miss, because every key in _entriesLibrary got a queue in
        // BuildLibraryCache.
        Queue<FX_Instance> queue = _pools[_key];
        // An empty pool grows: the new instance joins the queue on release, so each pool ends up
        // as large as the most instances in use at once.
        if (queue.Count > 0)
        {
            fx = queue.Dequeue();
            Debug.Log($"[FX_Manager] Reusing pooled instance for key {_key.name}");
        }
        else
        {
            fx = CreateNewInstance(request);
            Debug.Log($"[FX_Manager] Pool empty, creating new instance for key {_key.name}");
        }

        // Positioned while inactive, then activated before ResetState, so the reset runs on an
        // active object before the caller plays it.
        fx.gameObject.transform.SetPositionAndRotation(_position, _angle);
        fx.gameObject.SetActive(true);
        fx.ResetState();
        return fx;
    }

    public T CreateInstance<T>(FX_Key _key, Vector3 _position, Quaternion _angle) where T : FX_Instance
    {
        FX_Instance fx = CreateInstance(_key, _position, _angle);
        // Returns null both for an unknown key and when the instance is not a T.
        return fx as T;
    }

    public void ReleaseFX(FX_Instance _fxInstance)
    {
        // An instance with no key is ignored: it is neither pooled nor destroyed.
        if (_fxInstance == null || _fxInstance.key == null)
        {
            return;
        }

        Debug.Log($"[FX_Manager] Released instance for key {_fxInstance.key.name}");

        // Reset, hidden and reparented before it is enqueued, so the queue holds only inactive
        // instances under the manager.
        _fxInstance.ResetState();
        _fxInstance.gameObject.SetActive(false);
        _fxInstance.transform.SetParent(transform);

        // An instance whose key has no pool is destroyed instead of kept.
        if (!_pools.TryGetValue(_fxInstance.key, out Queue<FX_Instance> pool))
        {
            Destroy(_fxInstance.gameObject);
            return;
        }

        pool.Enqueue(_fxInstance);
    }

    public FX_Instance PlayFX(FX_Key _key, Vector3 _position, Quaternion _angle)
    {
        FX_Instance fx = CreateInstance(_key, _position, _angle);
        if (fx == null)
        {
            return null;
        }
        // This lookup cannot throw, because CreateInstance returned an instance, so the key is
        // registered.
        FX_Entry request = _entriesLibrary[_key];

        // In Final mode a VisualEffectInstance receives the entry's fallBackLifeTime through
        // PlayOneShot; other modes and other instance types just Play.
        if (request.playMode == FX_PlayMode.Final)
        {
            if (fx is VisualEffectInstance vfx)  
                vfx.PlayOneShot(request.fallBackLifeTime);   
            else
                fx.Play();                    
        }
        else
        {
            fx.Play();
        }
        return fx;
    }

    //One Shot Particules
    public void PlayOneShotFX(FX_Key _key, Vector3 _pos, Quaternion _rot)
    {
        // The returned instance is dropped, so the caller cannot stop it later.
        PlayFX(_key, _pos, _rot);
    }

    //Loop Particules
    public T StartLoopVFX<T>(FX_Key _key, Vector3 _pos, Quaternion _rot) where T : FX_Instance
    {
        FX_Instance instance = PlayFX(_key, _pos, _rot);
        // Returns null for an unknown key, or when the instance is not a T, though in that case
        // PlayFX has already started it.
        return instance as T;
    }

    public void StopFX(FX_Instance _fx)
    {
        if (_fx == null)
        {
            return;
        }
        // Stop does not call ReleaseFX; the instance returns to the pool only when something calls
        // ReleaseFX, such as its OnFinished callback.
        _fx.Stop();
    }

    public void StopLoop(FX_Instance _fx)
    {
        StopFX(_fx);
    }

    public void StopLoopImmediate(FX_Instance _fx)
    {
        StopNowFX(_fx);
    }

    public void StopNowFX(FX_Instance _fx)
    {
        if (_fx == null)
        {
            return;
        }
        // Unlike StopFX, this hands the instance back to the pool at once.
        _fx.StopImmediate();
        ReleaseFX(_fx);
    }

    /// <summary>
    /// Editor-time check: it raises a negative preWarmCount to 0 and warns about duplicate keys and
    /// missing prefabs, without touching the runtime caches.
    /// </summary>
    private void OnValidate()
    {
        if (library == null)
        {
            return;
        }

        // HashSet.Add returns false for a key already seen, so the second and every later
        // occurrence is flagged.
        HashSet<FX_Key> seenKeys = new();
        foreach (FX_Entry entry in library.entries)
        {
            if (entry == null)
            {
                Debug.Log("No entry in the library");
                continue;
            }

            if (entry.preWarmCount < 0)
            {
                entry.preWarmCount = 0;
            }

            if (entry.key != null && !seenKeys.Add(entry.key))
            {
                Debug.LogWarning($"Duplicate FX_Key detected in library: {entry.key.name}", this);
            }

            if (entry.prefab == null)
            {
                Debug.LogWarning("An FX entry has no prefab assigned.", this);
            }
        }
    }
}
