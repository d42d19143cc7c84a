/*
 * Makes this box volume a flower zone and toggles the flower trail on cars tagged Player as they
 * enter or leave it. With networking running, only the server reacts to trigger events and
 * broadcasts a ClientRpc carrying the car's NetworkObjectId. Each client resolves that id and
 * switches its local FlowerTrailVFX. Offline, the trigger calls the local switch directly.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Netcode;

public class FlowerZones : NetworkBehaviour
{
    private void Start()
    {
        // Forces the collider into trigger mode so cars pass through and OnTriggerEnter/Exit fire.
        BoxCollider boxCollider = GetComponent<BoxCollider>();

        if (boxCollider != null)
        {
            boxCollider.isTrigger = true;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        // The hit collider may sit on a child of the car, so the NetworkObject is searched upward.
        NetworkObject _carNetwork =
            other.GetComponentInParent<NetworkObject>();

        if (_carNetwork == null)
            return;

        if (
            NetworkManager.Singleton != null &&
            NetworkManager.Singleton.IsListening
        )
        {
            // Non-server peers ignore the contact and rely on the RPC instead.
            if (!IsServer)
                return;

            SetFlowerTrailActiveClientRpc(
                _carNetwork.NetworkObjectId,
                true
            );

            return;
        }

        SetFlowerTrailLocal(_carNetwork, true);
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        NetworkObject _carNetwork =
            other.GetComponentInParent<NetworkObject>();

        if (_carNetwork == null)
            return;

        if (
            NetworkManager.Singleton != null &&
            NetworkManager.Singleton.IsListening
        )
        {
            if (!IsServer)
                return;

            SetFlowerTrailActiveClientRpc(
                _carNetwork.NetworkObjectId,
                false
            );

            return;
        }

        SetFlowerTrailLocal(_carNetwork, false);
    }

    [ClientRpc]
    private void SetFlowerTrailActiveClientRpc(
        ulong _carNetworkObjectId,
        bool _active
    )
    {
        // Ids not spawned on this client, such as a car already despawned, are ignored.
        if (
            !NetworkManager.Singleton.SpawnManager.SpawnedObjects
                .TryGetValue(
                    _carNetworkObjectId,
                    out NetworkObject _carNetworkObject
                )
        )
        {
            return;
        }

        SetFlowerTrailLocal(
            _carNetworkObject,
            _active
        );
    }

    private void SetFlowerTrailLocal(
        NetworkObject _carNetworkObject,
        bool _active
    )
    {
        // Searches the car object and its parents; if no FlowerTrailVFX is found, nothing happens.
        FlowerTrailVFX flowerTrailVFX =
            _carNetworkObject.GetComponentInParent<
                FlowerTrailVFX>();

        if (flowerTrailVFX != null)
        {
            flowerTrailVFX.SetLeafTrailActive(_active);
        }
    }
}
