/*
 * Starts the Steam client with AppId unless Steam is already running, pumps Steam callbacks every
 * frame so that events such as SteamLobby's fire, and shuts Steam down on quit.
 */
using UnityEngine;
using Steamworks;

public class SteamManager : MonoBehaviour
{
    public uint AppId = 480;

    void Start()
    {
        // Check if Steam is already initialized
        if (SteamClient.IsValid)
        {
            Debug.Log("Steam était déjà initialisé ailleurs.");
            return;
        }

        try
        {
            SteamClient.Init(AppId, true);
            Debug.Log("Steam initialisé avec succès ! Nom : " + SteamClient.Name);
        }
        catch (System.Exception e)
        {
            // Only a log entry is written on failure; callers test SteamClient.IsValid before
            // using Steam.
            Debug.LogError("Erreur d'initialisation Steam : " + e.Message);
        }
    }

    void Update()
    {
        SteamClient.RunCallbacks();
    }

    void OnApplicationQuit()
    {
        SteamClient.Shutdown();
    }
}
