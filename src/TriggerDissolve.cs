/*
 * The server calls Trigger to set a replicated flag. Every peer then disables the collider and
 * ramps the renderer's "_DissolveAmount" from 0 toward 1 over about one second. When its timer
 * reaches 1, the server despawns the object.
 */
using Unity.Netcode;
using UnityEngine;

public class TriggerDissolve : NetworkBehaviour
{
    public NetworkVariable<bool> isTriggered = new NetworkVariable<bool>(
        false,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server
    );

    private Renderer rend;
    private MaterialPropertyBlock block;
    private Collider _collider;
    private float timer;

    void Awake()
    {
        _collider = GetComponent<Collider>();
        rend = GetComponent<Renderer>();
        block = new MaterialPropertyBlock();
    }

    void Update()
    {
        if (isTriggered.Value)
        {
            if (_collider.enabled) { _collider.enabled = false; }

            // Each peer counts its own timer, and the last value set can pass 1, for example 0.98
            // + 0.05 = 1.03.
            if (timer < 1)
            {
                timer += Time.deltaTime;
                SetDissolve(timer);
            }
            else if (IsServer)
            {
                GetComponent<NetworkObject>().Despawn();
            }
        }
    }

    public void Trigger()
    {
        if (!IsServer) return;

        isTriggered.Value = true;
    }

    private void SetDissolve(float value)
    {
        if (rend == null) return;

        // Reading the current block first keeps any other per-renderer overrides.
        rend.GetPropertyBlock(block);
        block.SetFloat("_DissolveAmount", value);
        rend.SetPropertyBlock(block);
    }
}
