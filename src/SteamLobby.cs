/*
 * Sets up Steam lobbies and links them to Netcode. HostLobby creates a four-member lobby; when
 * Steam reports it created, OnLobbyCreated starts the host. OnLobbyEntered runs for every member:
 * it stores the lobby, shows the lobby UI and, on non-hosts, points the Facepunch transport at the
 * lobby owner before starting the client. Join requests from the Steam overlay enter through
 * OnGameLobbyJoinRequested, and member changes rebuild the player list.
 */
using UnityEngine;
using UnityEngine.UI;
using Unity.Netcode;
using Steamworks;
using Steamworks.Data;
using UnityEngine.SceneManagement;

public class SteamLobby : MonoBehaviour
{
    [Header("UI References")]
    public GameObject lobbyUI;
    public GameObject buttonsUI;
    public Transform playerListContent;
    public GameObject playerItemPrefab;
    public Button startGameButton;

    [Header("Game Settings")]
    public string gameSceneName = "GameScene";

    /// <summary>
    /// Static, so it is shared by every instance and is set only when a lobby is entered.
    /// </summary>
    [HideInInspector] public static Lobby? currentLobby;

    void Start()
    {
        // Handlers are attached to static Steam events, so OnDestroy must detach them, or the
        // events keep calling this destroyed component.
        SteamMatchmaking.OnLobbyCreated += OnLobbyCreated;
        SteamMatchmaking.OnLobbyEntered += OnLobbyEntered;
        SteamFriends.OnGameLobbyJoinRequested += OnGameLobbyJoinRequested;
        SteamMatchmaking.OnLobbyMemberJoined += OnLobbyMemberJoined;
        SteamMatchmaking.OnLobbyMemberLeave += OnLobbyMemberLeave;

        if (lobbyUI) lobbyUI.SetActive(false);
        if (startGameButton) startGameButton.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        SteamMatchmaking.OnLobbyCreated -= OnLobbyCreated;
        SteamMatchmaking.OnLobbyEntered -= OnLobbyEntered;
        SteamFriends.OnGameLobbyJoinRequested -= OnGameLobbyJoinRequested;
        SteamMatchmaking.OnLobbyMemberJoined -= OnLobbyMemberJoined;
        SteamMatchmaking.OnLobbyMemberLeave -= OnLobbyMemberLeave;
    }

    public async void HostLobby()
    {
        if (!SteamClient.IsValid) return;

        // Setup Approval Callback
        NetworkManager.Singleton.ConnectionApprovalCallback = ApprovalCheck;

        try
        {
            Debug.Log("Création du lobby...");
            Lobby? lobby = await SteamMatchmaking.CreateLobbyAsync(4);

            if (lobby == null)
            {
                Debug.LogError("Erreur création lobby.");
                return;
            }

            // The lobby is not stored here; currentLobby is set when OnLobbyEntered fires.
            Lobby myLobby = lobby.Value;
            myLobby.SetPublic();
            myLobby.SetJoinable(true);
            myLobby.SetData("Name", "Serveur de " + SteamClient.Name);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Erreur HostLobby : " + e.Message);
        }
    }

    public void InviteFriends()
    {
        if (currentLobby.HasValue)
        {
            SteamFriends.OpenGameInviteOverlay(currentLobby.Value.Id);
        }
    }

    public void StartGame()
    {
        if (NetworkManager.Singleton.IsHost)
        {
            // Only the host loads the scene; Netcode's scene manager brings connected clients
            // along.
            NetworkManager.Singleton.SceneManager.LoadScene(gameSceneName, LoadSceneMode.Single);
        }
    }

    void UpdateLobbyUI()
    {
        if (currentLobby == null || playerListContent == null || playerItemPrefab == null) return;

        // Destroy takes effect at the end of the frame, so the old items are still children while
        // the new ones are added.
        foreach (Transform child in playerListContent) Destroy(child.gameObject);

        foreach (Friend friend in currentLobby.Value.Members)
        {
            GameObject newItem = Instantiate(playerItemPrefab, playerListContent);
            LobbyPlayerItem itemScript = newItem.GetComponent<LobbyPlayerItem>();
            
            if (itemScript != null)
            {
                itemScript.SetPlayerInfo(friend);
            }
        }

        if (startGameButton != null)
        {
            // Compares raw SteamId values so that only the lobby owner sees the start button.
            bool amIHost = currentLobby.Value.Owner.Id.Value == SteamClient.SteamId.Value;
            startGameButton.gameObject.SetActive(amIHost);
        }
    }

    private void OnLobbyCreated(Result result, Lobby lobby)
    {
        if (result != Result.OK) return;
        // A failed creation starts nothing, and the player stays on the buttons UI.
        NetworkManager.Singleton.StartHost();
    }

    private void OnLobbyEntered(Lobby lobby)
    {
        currentLobby = lobby;
        // Update the lobby manager so other scripts can find it
        LobbyManager.Instance.CurrentLobby = lobby;

        if (buttonsUI) buttonsUI.SetActive(false);
        if (lobbyUI) lobbyUI.SetActive(true);

        UpdateLobbyUI();

        // The host already started in OnLobbyCreated, so only joining members start as clients.
        if (NetworkManager.Singleton.IsHost) return;

        // Get Facepunch Transport and set target SteamID
        NetworkManager.Singleton.GetComponent<Netcode.Transports.Facepunch.FacepunchTransport>().targetSteamId = (ulong)lobby.Owner.Id;
        NetworkManager.Singleton.StartClient();
    }

    private void OnLobbyMemberJoined(Lobby lobby, Friend friend)
    {
        Debug.Log(friend.Name + " a rejoint le lobby.");
        UpdateLobbyUI();
    }

    private void OnLobbyMemberLeave(Lobby lobby, Friend friend)
    {
        Debug.Log(friend.Name + " a quitté le lobby.");
        UpdateLobbyUI();
    }

    private void OnGameLobbyJoinRequested(Lobby lobby, SteamId id)
    {
        // Joining triggers OnLobbyEntered, which starts the client.
        lobby.Join();
    }

    /// <summary>
    /// Used only by the host, since HostLobby assigns it before StartHost.
    /// </summary>
    private void ApprovalCheck(NetworkManager.ConnectionApprovalRequest request, NetworkManager.ConnectionApprovalResponse response)
    {
        // Approve every connection
        response.Approved = true; 
        
        // Disable default player creation; the player object is spawned elsewhere.
        response.CreatePlayerObject = false; 
    }
}
