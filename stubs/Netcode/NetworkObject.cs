// Stand-in for Unity Netcode for GameObjects (NetworkObject, NetworkBehaviour, RPCs, NetworkVariable): spawn state, ids and ownership kept here; RPC methods are ordinary methods, so a call runs its body in this one process.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public sealed class NetworkObject : MonoBehaviour
    {
        [NonSerialized] bool spawned;
        [NonSerialized] ulong id;
        [NonSerialized] ulong owner;
        [NonSerialized] internal bool IsSceneObject;
        [NonSerialized] internal bool DestroyWithScene;
        [NonSerialized] internal bool SpawnedDynamically;
        [NonSerialized] NetworkManager manager;
        [NonSerialized] List<NetworkBehaviour> behaviours;

        public bool IsSpawned => spawned;
        public ulong NetworkObjectId => id;
        public ulong OwnerClientId => owner;
        public bool IsOwner => spawned && NetworkManager.Singleton != null && owner == NetworkManager.Singleton.LocalClientId;

        public void Spawn(bool destroyWithScene = false) => SpawnInternal(NetworkManager.ServerClientId, false, destroyWithScene);

        public void SpawnAsPlayerObject(ulong clientId)
        {
            if (!SpawnInternal(clientId, false, false)) return;
            if (manager.Clients.TryGetValue(clientId, out var client)) client.PlayerObject = this;
        }

        internal bool SpawnInternal(ulong ownerId, bool sceneObject, bool destroyWithScene)
        {
            var nm = NetworkManager.Singleton;
            // A spawn from a non-server, or of an object already spawned, only logs here and
            // returns false, where Netcode throws NotServerException or SpawnStateException.
            if (nm == null || !nm.IsListening || !nm.IsServer && !sceneObject)
            {
                Debug.LogError($"[Netcode] {name}: only a listening server can spawn.");
                return false;
            }
            if (spawned)
            {
                Debug.LogWarning($"[Netcode] {name} is already spawned.");
                return false;
            }
            manager = nm;
            id = nm.SpawnManager.NextId++;
            owner = ownerId;
            IsSceneObject = sceneObject;
            SpawnedDynamically |= !sceneObject;
            DestroyWithScene = sceneObject || destroyWithScene;
            spawned = true;
            nm.SpawnManager.SpawnedObjects[id] = this;
            // The NetworkBehaviours this object spawns (not those under a nested NetworkObject), kept for despawn.
            behaviours = new List<NetworkBehaviour>();
            foreach (var b in GetComponentsInChildren<NetworkBehaviour>(true))
                if (b.NetworkObject == this) behaviours.Add(b);
            foreach (var b in behaviours) b.OnNetworkSpawn();
            return true;
        }

        public void Despawn(bool destroy = true)
        {
            if (!spawned)
            {
                Debug.LogWarning($"[Netcode] {name}: not spawned: cannot despawn.");
                return;
            }
            if (!manager.IsServer) throw new NotServerException("Only server can despawn objects");
            DespawnInternal(destroy);
        }

        internal void DespawnInternal(bool destroy)
        {
            spawned = false;
            manager.SpawnManager.SpawnedObjects.Remove(id);
            foreach (var c in manager.Clients.Values)
                if (ReferenceEquals(c.PlayerObject, this)) c.PlayerObject = null;
            foreach (var b in behaviours) b.OnNetworkDespawn();
            if (destroy) Destroy(gameObject);
        }

        // A spawned object that is destroyed is despawned.
        void OnDestroy()
        {
            if (spawned) DespawnInternal(false);
        }
    }

    public struct NetworkObjectReference
    {
        ulong id;

        /// <summary>
        /// A null or unspawned object gives id 0 here, which TryGet never finds because ids start
        /// at 1; Netcode throws on either.
        /// </summary>
        public static implicit operator NetworkObjectReference(NetworkObject no) =>
            new NetworkObjectReference { id = no != null && no.IsSpawned ? no.NetworkObjectId : 0 };

        public bool TryGet(out NetworkObject networkObject)
        {
            networkObject = null;
            var nm = NetworkManager.Singleton;
            return nm != null && nm.SpawnManager.SpawnedObjects.TryGetValue(id, out networkObject) && networkObject != null;
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized] NetworkObject networkObject;

        // The nearest NetworkObject on this object or a parent.
        public NetworkObject NetworkObject
        {
            get
            {
                if (networkObject == null)
                    for (var t = transform; t != null && networkObject == null; t = t.parent)
                        networkObject = t.GetComponent<NetworkObject>();
                return networkObject;
            }
        }

        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public ulong NetworkObjectId => NetworkObject != null ? NetworkObject.NetworkObjectId : 0;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
        public virtual void OnDestroy() { }
    }

    /// <summary>
    /// RequireOwnership is not checked here, so the method runs for any caller; Netcode drops a
    /// call from a non-owner when it is true.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute { public bool RequireOwnership = true; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public struct ServerRpcParams { public ServerRpcReceiveParams Receive; }

    // A call made here comes from this process, so by default the sender is the local client.
    public struct ServerRpcReceiveParams
    {
        public ulong SenderClientId => NetworkManager.Singleton != null ? NetworkManager.Singleton.LocalClientId : 0;
    }

    public enum NetworkVariableReadPermission { Everyone }
    public enum NetworkVariableWritePermission { Server, Owner }

    [Serializable]
    public class NetworkVariable<T>
    {
        [SerializeField] T value;

        /// <summary>
        /// Both permissions are ignored: any caller can set Value here, while Netcode refuses a
        /// write its write permission does not allow, and nothing is sent to other clients.
        /// </summary>
        public NetworkVariable(T value, NetworkVariableReadPermission readPerm, NetworkVariableWritePermission writePerm) { this.value = value; }

        public T Value { get => value; set => this.value = value; }
    }
}
