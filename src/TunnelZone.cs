/*
 * Trigger volume that switches a car's trail and smoke colors to the tunnel variant when a
 * Player-tagged collider enters, and back to the flower field color when it leaves. In a running
 * network session only the server reacts, broadcasting the change to every client by the car's
 * network id. When no session is listening, the change is applied directly.
 */
using Unity.Netcode;
using UnityEngine;

public class TunnelZone : NetworkBehaviour
{
    private readonly string flowerValleyColorId = "FlowerField";
    private readonly string flowerValleyTunnelColorId = "FlowerFieldTunnel";

    private void Start()
    {
        // Forces the box to be a trigger, so enter and exit callbacks fire instead of physical
        // collisions.
        BoxCollider _col = GetComponent<BoxCollider>();
        if (_col != null)
        {
            _col.isTrigger = true;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
        {
            return;
        }

        // The car's NetworkObject is found on the hit collider or one of its parents; colliders
        // without one are ignored.
        NetworkObject _carNetworkObject =
            other.GetComponentInParent<NetworkObject>();

        if (_carNetworkObject == null)
        {
            return;
        }

        if (
            NetworkManager.Singleton != null &&
            NetworkManager.Singleton.IsListening)
        {
            // Non-server peers ignore the trigger and receive the server's RPC instead, so each
            // client applies the color once.
            if (!IsServer)
            {
                return;
            }

            SetColorActiveClientRpc(
                _carNetworkObject.NetworkObjectId,
                flowerValleyTunnelColorId
            );

            return;
        }

        // Offline fallback
        SetColorLocal(
            _carNetworkObject,
            flowerValleyTunnelColorId
        );
    }

    /// <summary>
    /// Mirrors OnTriggerEnter but restores the flower field color id.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player"))
        {
            return;
        }

        NetworkObject _carNetworkObject =
            other.GetComponentInParent<NetworkObject>();

        if (_carNetworkObject == null)
        {
            return;
        }

        if (
            NetworkManager.Singleton != null &&
            NetworkManager.Singleton.IsListening)
        {
            if (!IsServer)
            {
                return;
            }

            SetColorActiveClientRpc(
                _carNetworkObject.NetworkObjectId,
                flowerValleyColorId
            );

            return;
        }

        // Offline fallback
        SetColorLocal(
            _carNetworkObject,
            flowerValleyColorId
        );
    }

    [ClientRpc]
    private void SetColorActiveClientRpc(
        ulong _carNetworkObjectId,
        string _colorId
    )
    {
        // Ids that are not spawned on this client are ignored.
        if (
            !NetworkManager.Singleton.SpawnManager
                .SpawnedObjects.TryGetValue(
                    _carNetworkObjectId,
                    out NetworkObject _carNetworkObject
                )
        )
        {
            return;
        }

        SetColorLocal(
            _carNetworkObject,
            _colorId
        );
    }

    private void SetColorLocal(
        NetworkObject _carNetworkObject,
        string _colorId
    )
    {
        // Both lookups search the car object and its parents; whichever component is missing is
        // skipped.
        ConstantTrailVFX _trailVFX =
            _carNetworkObject.GetComponentInParent<ConstantTrailVFX>();

        SmokeVFX _smokeVFX =
            _carNetworkObject.GetComponentInParent<SmokeVFX>();

        if (_trailVFX)
        {
            _trailVFX.ApplyColorFromCollection(
                _colorId
            );
        }

        if (_smokeVFX)
        {
            _smokeVFX.ApplyColorFromCollection(
                _colorId
            );
        }
    }
}
