// Stand-in for Unity Netcode for GameObjects (NetworkManager): one process that is the host (server and client 0), or a client of someone else; keeps the connected clients, runs connection approval, owns the spawn and scene managers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton { get; private set; }

        static NetworkManager() { Stubs.Host.OnReset += () => Singleton = null; }

        public class ConnectionApprovalRequest { public ulong ClientNetworkId; public byte[] Payload; }
        public class ConnectionApprovalResponse { public bool Approved; public bool CreatePlayerObject; public string Reason; }

        public NetworkConfig NetworkConfig = new NetworkConfig();
        public Action<ConnectionApprovalRequest, ConnectionApprovalResponse> ConnectionApprovalCallback;

        public bool IsListening { get; private set; }
        public bool IsServer { get; internal set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsConnectedClient { get; private set; }
        public ulong LocalClientId { get; internal set; }

        internal readonly Dictionary<ulong, NetworkClient> Clients = new Dictionary<ulong, NetworkClient>();
        readonly List<NetworkClient> clientList = new List<NetworkClient>();
        // Only accessible on the server, as the library documents: elsewhere they throw NotServerException.
        public IReadOnlyDictionary<ulong, NetworkClient> ConnectedClients => IsServer ? Clients : throw new NotServerException("ConnectedClients should only be accessed on server.");
        public IReadOnlyList<NetworkClient> ConnectedClientsList => IsServer ? clientList : throw new NotServerException("ConnectedClientsList should only be accessed on server.");

        public NetworkSpawnManager SpawnManager { get; } = new NetworkSpawnManager();
        NetworkSceneManager sceneManager;
        public NetworkSceneManager SceneManager => sceneManager ??= new NetworkSceneManager(this);

        // What StartClient connected toward (the transport's target) and with which payload.
        internal ulong ClientTarget;
        internal byte[] ClientPayload;

        void Awake()
        {
            if (Singleton != null && !ReferenceEquals(Singleton, this))
            {
                Debug.LogWarning("[Netcode] Another NetworkManager already exists: destroying this one.");
                Destroy(gameObject);
                return;
            }
            Singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        void OnDestroy()
        {
            if (!ReferenceEquals(Singleton, this)) return;
            Shutdown();
            Singleton = null;
        }

        public bool StartHost() => Begin(true, true, ServerClientId);

        // Here a client is always a client of another process: the server (the transport's target) gives it id 1,
        // as a host gives its first remote client.
        public bool StartClient()
        {
            var transport = GetComponent<NetworkTransport>();
            ClientTarget = transport != null ? transport.ServerTarget : 0;
            ClientPayload = NetworkConfig.ConnectionData;
            return Begin(false, true, 1);
        }

        bool Begin(bool server, bool client, ulong localId)
        {
            if (IsListening)
            {
                Debug.LogWarning("[Netcode] Cannot start: NetworkManager is already listening.");
                return false;
            }
            IsListening = true;
            IsServer = server;
            IsClient = client;
            IsConnectedClient = client;
            LocalClientId = localId;
            SpawnManager.NextId = 1;
            if (client) AddClient(localId);
            SpawnSceneObjects();
            return true;
        }

        public void Shutdown()
        {
            if (!IsListening) return;
            foreach (var no in new List<NetworkObject>(SpawnManager.SpawnedObjects.Values))
                if (no != null && no.IsSpawned) no.DespawnInternal(!no.IsSceneObject);
            SpawnManager.SpawnedObjects.Clear();
            Clients.Clear();
            clientList.Clear();
            IsListening = IsServer = IsClient = IsConnectedClient = false;
            LocalClientId = 0;
            sceneManager?.Cancel();
        }

        internal void AddClient(ulong id)
        {
            var c = new NetworkClient { ClientId = id };
            Clients[id] = c;
            clientList.Add(c);
        }

        internal void RemoveClient(ulong id)
        {
            if (Clients.Remove(id, out var c)) clientList.Remove(c);
        }

        // Spawns the loaded scenes' NetworkObjects that are not spawned yet, owned by the server; one once spawned by Spawn or SpawnAsPlayerObject is not a scene object.
        internal void SpawnSceneObjects()
        {
            foreach (var no in FindObjectsByType<NetworkObject>(FindObjectsSortMode.None))
                if (!no.IsSpawned && !no.SpawnedDynamically) no.SpawnInternal(ServerClientId, true, false);
        }
    }

    public class NotServerException : Exception
    {
        public NotServerException(string message) : base(message) { }
    }

    public class NetworkClient
    {
        public ulong ClientId;
        public NetworkObject PlayerObject;
    }

    public class NetworkConfig
    {
        public bool ConnectionApproval;
        public byte[] ConnectionData = new byte[0];
    }

    public class NetworkSpawnManager
    {
        public readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new Dictionary<ulong, NetworkObject>();
        internal ulong NextId = 1;
    }

    public abstract class NetworkTransport : MonoBehaviour
    {
        internal virtual ulong ServerTarget => 0;
    }
}
