/*
 * Toggles a pause menu on the Pause input action. Pausing plays the menu's Pause animation,
 * selects the pause button and hides other active canvases; resuming plays Exit and shows them
 * again. It also reloads the current scene and loads other scenes through Netcode's scene manager.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem.UI;
using Unity.Mathematics;
    
/// <summary>
/// Pauses the game. Time freezes only when playing alone (GameData.IsPlayingAlone), so a multiplayer
/// session keeps running.
/// </summary>
public class PauseMenu : NetworkBehaviour
{
    public Animator pauseMenuUI;
    public Button pauseButton;
    bool isPaused;
    InputAction pauseAction;

    [SerializeField] private List<Canvas> anotherCanvas;

    void Start()
    {
        pauseAction = InputSystem.actions.FindAction("Pause");
        // Unscaled time lets the menu animate while timeScale is 0.
        pauseMenuUI.updateMode = AnimatorUpdateMode.UnscaledTime;
        if (IsServer)
        {
            // The server spawns this object on the network itself.
            GetComponent<NetworkObject>().Spawn();
        }
    }

    private void Update()
    {
        if (pauseAction.WasPressedThisFrame())
        {
            isPaused = !isPaused;
            if (isPaused)
            {
                // UI navigation input is turned on for the menu here and turned off again in
                // Resume.
                FindAnyObjectByType<InputSystemUIInputModule>().enabled = true;
                Pause();
            }
            else
            {
                Resume();
            }   
        }
    }

    public void Resume()
    {
        // The menu's resume button ends the pause as the pause key does.
        isPaused = false;
        FindAnyObjectByType<InputSystemUIInputModule>().enabled = false;
        pauseMenuUI.SetTrigger("Exit");
        if (GameData.IsPlayingAlone)
        {
            Time.timeScale = 1;
        }

        for (int i = 0; i < anotherCanvas.Count; i++)
        {
            if (anotherCanvas[i] != null)
            {
                anotherCanvas[i].gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Restores time without closing the menu or changing isPaused.
    /// </summary>
    public void UnpauseTimeOnly()
    {
        Time.timeScale = 1;
    }

    public void Pause()
    {
        pauseButton.Select();
        pauseMenuUI.SetTrigger("Pause");

        for (int i = 0; i < anotherCanvas.Count; i++)
        {
            // Null and already-hidden canvases are skipped here; Resume reactivates every entry
            // but the null ones.
            if (anotherCanvas[i] != null && anotherCanvas[i].isActiveAndEnabled)
            {
                anotherCanvas[i].gameObject.SetActive(false);
            }
        }

        if (GameData.IsPlayingAlone)
        {
            Time.timeScale = 0f;
        }
    }

    public void ReloadTheScene()
    {
        var networkManager = NetworkManager.Singleton;

        if (networkManager.IsServer)
        {
            // On the server, every network object found is despawned unless it carries a
            // GamemodeManager, and only then is the active scene reloaded.
            var allObjects = FindObjectsByType<NetworkObject>(FindObjectsSortMode.None);
            foreach (var obj in allObjects)
            {
                var manager = obj.GetComponent<GamemodeManager>();
                if(manager == null)
                {
                    obj.Despawn();
                }
            }
        }

        string sceneName = SceneManager.GetActiveScene().name;
        networkManager.SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
    }

    public void LoadTargetScene(string sceneName)
    {
        // Time is restored on every caller, but only the server starts the load.
        Time.timeScale = 1;

        if (NetworkManager.Singleton.IsServer)
        {
            NetworkManager.Singleton.SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
        }
    }
}
