/*
 * Keeps one lobby holder alive across scene loads: the first instance registers itself and
 * survives loads, and later instances destroy themselves. It carries the current Steam lobby and
 * per-player skin ids, indexed by player position.
 */
using Steamworks;
using System.Collections.Generic;
using Steamworks.Data;
using Unity.Netcode;
using UnityEngine;
using Unity.Netcode.Transports.UTP;
using UnityEngine.SceneManagement;

public class LobbyManager : MonoBehaviour
{
    public static LobbyManager Instance { get; private set; }
    public List<int> playerSkin  = new List<int>();
    public Lobby CurrentLobby;

    private void Start()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        
    }

    private void OnDestroy()
    {
        Debug.Log("LobbyManager destroyed");
    }
}
