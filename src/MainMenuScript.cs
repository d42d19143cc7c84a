/*
 * Runs the Steam lobby lifecycle and ties it to Netcode: the host creates a lobby and starts
 * hosting, and joiners enter the lobby and connect as clients to its owner over the Facepunch
 * transport. Each client sends its SteamId as connection data, and ApprovalCheck maps Netcode
 * client ids to SteamIds in clientToSteamId. Skin choices travel from client to server to all
 * clients, and the server uses the SteamId mapped to the sender. Lobby events refresh LobbyMenuUI
 * after each change.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.SceneManagement;
using Steamworks;
using Steamworks.Data;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Classe gérant principales actions du menu principal, telles que l'hébergement et la jonction de lobbies Steam.
/// </summary>
public class MainMenuScript : NetworkBehaviour {
    [Header("Game Settings")]
    public string gameSceneName = "GameScene";

    public GameObject setEvent;

    /// <summary>
    /// Static so the lobby outlives a reload of this scene; Start then refreshes the UI instead of
    /// hosting again.
    /// </summary>
    [HideInInspector] public static Lobby? currentLobby;
    [HideInInspector] public static Dictionary<ulong, ulong> clientToSteamId = new Dictionary<ulong, ulong>();
    private void Start() {
        SteamMatchmaking.OnLobbyCreated += OnLobbyCreated;
        SteamMatchmaking.OnLobbyEntered += OnLobbyEntered;

        SteamFriends.OnGameLobbyJoinRequested += OnGameLobbyJoinRequested;
        SteamMatchmaking.OnLobbyMemberJoined += OnLobbyMemberJoined;
        SteamMatchmaking.OnLobbyMemberLeave += OnLobbyMemberLeave;

        if (!currentLobby.HasValue) {
            HostLobby();
        }
        else {
            LobbyMenuUI ui = FindAnyObjectByType<LobbyMenuUI>();
            ui.UpdateLobbyUI(currentLobby);
        }
    }

    /// <summary>
    /// Removes the same handlers Start added, so a reloaded scene leaves no handlers on a destroyed
    /// object.
    /// </summary>
    public override void OnDestroy() {
        SteamMatchmaking.OnLobbyCreated -= OnLobbyCreated;
        SteamMatchmaking.OnLobbyEntered -= OnLobbyEntered;

        SteamFriends.OnGameLobbyJoinRequested -= OnGameLobbyJoinRequested;
        SteamMatchmaking.OnLobbyMemberJoined -= OnLobbyMemberJoined;
        SteamMatchmaking.OnLobbyMemberLeave -= OnLobbyMemberLeave;
    }

    public async void HostLobby() {
        if (!SteamClient.IsValid) return;
        // Set before the lobby exists, so the approval callback is in place when OnLobbyCreated
        // starts the host.
        NetworkManager.Singleton.ConnectionApprovalCallback = ApprovalCheck;
        try {
            Debug.Log("Création du lobby...");

            Lobby? newLobby = await SteamMatchmaking.CreateLobbyAsync(4);

            if (!newLobby.HasValue) {
                Debug.LogError("Erreur création lobby.");
                return;
            }

            Lobby myLobby = newLobby.Value;
            myLobby.SetPublic();
            myLobby.SetJoinable(true);
            myLobby.SetData("Name", "Serveur de " + SteamClient.Name);

        }
        catch (System.Exception e) {
            Debug.LogError("Erreur HostLobby : " + e.Message);
        }
    }

    public void InviteFriends() {
        if (currentLobby.HasValue) {
            SteamFriends.OpenGameInviteOverlay(currentLobby.Value.Id);
        }
    }

    /// <summary>
    /// Lance la partie (réservé à l'hôte).
    /// </summary>
    public void StartGame(string name) {
        if (NetworkManager.Singleton.IsHost) {
            NetworkManager.Singleton.SceneManager.LoadScene(name, LoadSceneMode.Single);
        }
    }

    private void OnLobbyCreated(Result result, Lobby lobby) {

        if (result != Result.OK) return;

        // The map is cleared so ids from an earlier session do not linger, and then client id 0 is
        // tied to the host's own SteamId.
        NetworkManager.Singleton.StartHost();
        clientToSteamId.Clear();
        clientToSteamId.Add(0, SteamClient.SteamId.Value);
    }

    private void OnLobbyEntered(Lobby lobby) {

        currentLobby = lobby;
        LobbyManager.Instance.CurrentLobby = lobby;
        LobbyMenuUI ui = FindAnyObjectByType<LobbyMenuUI>();
        if (ui != null) {
            ui.UpdateLobbyUI(currentLobby);
        }

        // The owner is already hosting from OnLobbyCreated, so only other members go on to
        // connect.
        if (lobby.Owner.Id == SteamClient.SteamId) {
            return;
        }

        // Netcode reaches the lobby owner by SteamId rather than by network address.
        NetworkManager.Singleton.GetComponent<Netcode.Transports.Facepunch.FacepunchTransport>().targetSteamId = (ulong)lobby.Owner.Id;

        setEvent.SetActive(false);

        // Eight bytes, which ApprovalCheck on the host reads back with BitConverter.ToUInt64.
        byte[] mySteamIdBytes = System.BitConverter.GetBytes(SteamClient.SteamId.Value);
        NetworkManager.Singleton.NetworkConfig.ConnectionData = mySteamIdBytes;

        NetworkManager.Singleton.StartClient();
    }

    private void OnLobbyMemberJoined(Lobby lobby, Friend friend) {
        Debug.Log($"{friend.Name} a rejoint le lobby.");

        LobbyMenuUI ui = FindAnyObjectByType<LobbyMenuUI>();
        ui.UpdateLobbyUI(currentLobby);
    }

    private void OnLobbyMemberLeave(Lobby lobby, Friend friend) {
        Debug.Log($"{friend.Name} a quitté le lobby.");

        LobbyMenuUI ui = FindAnyObjectByType<LobbyMenuUI>();
        ui.UpdateLobbyUI(currentLobby);
    }

    private void OnGameLobbyJoinRequested(Lobby lobby, SteamId id) {
        // Leaves the current lobby and stops any running host or client before joining, so the
        // OnLobbyEntered that follows starts a fresh client connection.
        if (currentLobby.HasValue) {
            currentLobby.Value.Leave();
        }

        if (NetworkManager.Singleton != null) {
            if (NetworkManager.Singleton.IsHost || NetworkManager.Singleton.IsClient) {
                NetworkManager.Singleton.Shutdown();
            }
        }

        lobby.Join();
    }

    void ApprovalCheck(NetworkManager.ConnectionApprovalRequest request, NetworkManager.ConnectionApprovalResponse response) {
        // Approval defaults to true; only an 8-byte payload is checked and mapped, so a request
        // without one is approved with no entry in clientToSteamId.
        response.Approved = true;
        response.CreatePlayerObject = false;
        if (request.Payload != null && request.Payload.Length == 8) {
            ulong steamId = System.BitConverter.ToUInt64(request.Payload, 0);

            // A SteamId is refused if it is not in the current lobby or is already held by another
            // live client.
            if (!IsLobbyMember(steamId) || IsSteamIdBoundToOtherClient(steamId, request.ClientNetworkId)) {
                Debug.LogWarning($"SteamId {steamId} refusé pour le ClientId {request.ClientNetworkId}");
                response.Approved = false;
                return;
            }

            clientToSteamId[request.ClientNetworkId] = steamId;
            Debug.Log($"Connexion Netcode approuvée : ClientId {request.ClientNetworkId} lié au SteamId {steamId}");
        }
    }

    private static bool IsLobbyMember(ulong steamId) {
        if (!currentLobby.HasValue) return false;
        foreach (Friend member in currentLobby.Value.Members) {
            if (member.Id.Value == steamId) return true;
        }
        return false;
    }

    private static bool IsSteamIdBoundToOtherClient(ulong steamId, ulong clientId) {
        foreach (KeyValuePair<ulong, ulong> entry in clientToSteamId) {
            // A match counts only if its client is the server or still connected; for example,
            // SteamId X left on disconnected client 3 does not block X joining as client 5.
            if (entry.Value != steamId || entry.Key == clientId) continue;
            if (entry.Key == NetworkManager.ServerClientId || NetworkManager.Singleton.ConnectedClients.ContainsKey(entry.Key)) return true;
        }
        return false;
    }

    [ClientRpc]
    public void ChangeSceneClientRpc(string name) {
        // Only updates the local field on each client and does not load a scene.
        gameSceneName = name;
    }

    public void UI_SelectSkin(int skinId) {
        if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsConnectedClient) {
            // The ServerRpc needs this object spawned as a NetworkObject; otherwise only a warning
            // is logged.
            if (IsSpawned) {
                ChangeSkinServerRpc(skinId);
            }
            else {
                Debug.LogWarning("UI_SelectSkin : Le MainMenuScript n'est pas encore spawn sur le réseau ou n'a pas de NetworkObject !");
            }
        }
    }
    /// <summary>
    /// Any client may call this; the skin goes to the SteamId looked up from the sender's client id
    /// rather than one the caller sends, and unknown senders are only logged.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void ChangeSkinServerRpc(int skinId, ServerRpcParams rpcParams = default) {
        ulong senderClientId = rpcParams.Receive.SenderClientId;

        if (clientToSteamId.TryGetValue(senderClientId, out ulong verifiedSteamId)) {
            Debug.Log($"Le serveur autorise le changement de skin {skinId} pour le SteamId {verifiedSteamId}");

            ChangeSkinClientRpc(skinId, verifiedSteamId);
        }
        else {
            Debug.LogError($"Joueur inconnu dans l'annuaire ! ClientId: {senderClientId}");
        }
    }

    [ClientRpc]
    public void ChangeSkinClientRpc(int skinId, ulong steamId) {
        if (!currentLobby.HasValue) return;

        // memberIndex is the member's position in the lobby list, the same index LobbyMenuUI reads
        // from playerSkin; for example, the third member (index 2) with an empty list gets 0, 0,
        // then skinId.
        int memberIndex = 0;
        Lobby lobby = currentLobby.Value;
        foreach (Friend member in lobby.Members) {
            if (member.Id.Value == steamId) {
                if (memberIndex < LobbyManager.Instance.playerSkin.Count) {
                    LobbyManager.Instance.playerSkin[memberIndex] = skinId;
                }
                else {
                    // Members before this one without an entry keep the default skin 0.
                    while (LobbyManager.Instance.playerSkin.Count < memberIndex) LobbyManager.Instance.playerSkin.Add(0);
                    LobbyManager.Instance.playerSkin.Add(skinId);
                }
                break;
            }
            memberIndex++;
        }

        LobbyMenuUI ui = FindAnyObjectByType<LobbyMenuUI>();
        ui.UpdateLobbyUI(currentLobby);

    }
}
