using System.Diagnostics;
using Steamworks.Data;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using Debug = UnityEngine.Debug;

public class TabMenuScript : NetworkBehaviour
{

    // Variable interne pour suivre l'état de la Tab
    private InputAction tabInput;
    
    private Lobby? currentLobby;

    [SerializeField] private GameObject playerItemPrefab; // Préfab de l'élément de la liste des joueurs.
    [SerializeField] private Transform playerListContent; // Contenu de la liste où les éléments seront ajoutés.
    void Start()
    {
        // Récupération sécurisée de l'action
        tabInput = InputSystem.actions.FindAction("Tab");

        // The lobby is read once here. SetLobbyInfo can replace it later but does not rebuild the
        // list.
        currentLobby = LobbyManager.Instance.CurrentLobby;

        // Vérifier si les éléments nécessaires sont assignés
        if (currentLobby == null || playerListContent == null || playerItemPrefab == null)
        {
            Debug.LogWarning("TabMenuScript: currentLobby, playerListContent ou playerItemPrefab n'est pas assigné !");
            return;
        }

        // Ajouter les joueurs actuellement dans le lobby
        if(currentLobby != null)
        {
            // Ajouter chaque joueur du lobby à la liste
            foreach (var member in currentLobby?.Members)
            {
                // One row per member present at Start. Members who join later are not added here.
                var item = Instantiate(playerItemPrefab, playerListContent).GetComponent<LobbyPlayerItem>();
                if (item != null)
                    item.SetPlayerInfo(member);
            }
        }
    }

    public void Update()
    {
        // Vérifier si la touche est maintenue
        if (tabInput.WasPressedThisFrame() && currentLobby != null)
        {
            playerListContent.gameObject.SetActive(true);
        }

        if (tabInput.WasReleasedThisFrame() && currentLobby != null)
        {
            playerListContent.gameObject.SetActive(false);
        }
    }

    public void SetLobbyInfo(Lobby lobby)
    {
        currentLobby = lobby;
    }
}
