// Stand-in host calls for Netcode for GameObjects: remote clients connecting (through approval) and leaving, acting as another client id, and what this process connected toward when it started as a client.
using Unity.Netcode;
using UnityEngine;

namespace Stubs
{
    public static partial class Host
    {
        // A remote client connects with its approval payload; returns whether it was approved.
        public static bool ConnectClient(ulong clientId, byte[] payload = null)
        {
            var nm = NetworkManager.Singleton;
            if (nm == null || !nm.IsServer || nm.Clients.ContainsKey(clientId))
            {
                Debug.LogWarning($"[Netcode] Client {clientId} cannot connect: no listening server, or id taken.");
                return false;
            }
            if (nm.NetworkConfig.ConnectionApproval)
            {
                var response = new NetworkManager.ConnectionApprovalResponse { Reason = "no approval callback" };
                var request = new NetworkManager.ConnectionApprovalRequest { ClientNetworkId = clientId, Payload = payload ?? new byte[0] };
                nm.ConnectionApprovalCallback?.Invoke(request, response);
                if (!response.Approved)
                {
                    Debug.Log($"[Netcode] Client {clientId} refused: {response.Reason}");
                    return false;
                }
            }
            nm.AddClient(clientId);
            return true;
        }

        // A remote client leaves: the objects it owns are despawned and destroyed.
        public static void DisconnectClient(ulong clientId)
        {
            var nm = NetworkManager.Singleton;
            if (nm == null || clientId == NetworkManager.ServerClientId || !nm.Clients.ContainsKey(clientId)) return;
            foreach (var no in new System.Collections.Generic.List<NetworkObject>(nm.SpawnManager.SpawnedObjects.Values))
                if (no != null && no.OwnerClientId == clientId) no.DespawnInternal(true);
            nm.RemoveClient(clientId);
        }

        // Makes this process act as the given client (IsOwner and RPC senders follow it); with server false, as that
        // client's own process, which is not the server, on the same objects.
        public static void SetLocalClient(ulong clientId, bool server = true)
        {
            NetworkManager.Singleton.LocalClientId = clientId;
            NetworkManager.Singleton.IsServer = server;
        }

        public static ulong NetcodeClientTarget => NetworkManager.Singleton.ClientTarget;
        public static byte[] NetcodeClientPayload => NetworkManager.Singleton.ClientPayload;
    }
}
