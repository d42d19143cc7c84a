/*
 * Shows a loading canvas with player cards and moves everyone into the selected map. StartLoading
 * on the server first tells every client, through UILoaderClientRpc, to run UiLoader, then starts
 * the networked scene load when this peer is the host, then runs UiLoader locally. UiLoader swaps
 * the canvases and copies lobby card images and names. When isInGame is set, Start shows the
 * canvas and Update collects the scene's cars, then keeps refilling the cards from the lobby
 * members. Loadlevel offers a local, non-networked load that drives the slider.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoaddingScreenManager : NetworkBehaviour
{
    public Slider slider;
    public Canvas BaseCanvas, LoadingCanvas;

    /// <summary>
    /// Lobby car entries; UiLoader counts the active ones, and in game the entries are filled from
    /// the scene's CarData objects.
    /// </summary>
    public GameObject[] Cars;
    public GameObject multi;
    /// <summary>
    /// Player cards on the loading screen, filled in the order of Cars or of the lobby members.
    /// </summary>
    public GameObject[] ActivePlayer;

    public TextMeshProUGUI TextTips;
    public string[] Tips;

    public SceneEventProgressStatus state;
    [SerializeField] public ShaderVariantCollection shaders;

    [SerializeField]
    private bool isInGame = false;

    private void Start()
    {
        if (isInGame)
        {
            LoadingCanvas.enabled = true;
        }
    }
    private void Update()
    {
        if (isInGame)
        {
            
            // Searches for cars on every frame until entry 0 is filled; after that, UiLoaderInGame
            // runs every frame.
            if (Cars[0] == null)
            {

                int index = 0;
                // Entries are filled in the unsorted order FindObjectsByType returns.
                foreach (CarData carData in FindObjectsByType<CarData>(FindObjectsSortMode.None))
                {
                    Cars[index] = carData.gameObject;
                    Debug.Log("load car : " + carData.ownerFriend.Name);
                    index++;
                }
            }
            else
            {
                UiLoaderInGame();
            }
        }
    }
    public void StartLoading()
    {
        // Only the server may send the ClientRpc that shows the loading UI on clients.
        if (NetworkManager.Singleton.IsServer)
        {
            UILoaderClientRpc();
        }
        GamemodeManager gameMode = GamemodeManager.Instance;

        // Only a host starts the networked load of the map the game mode names; connected clients
        // are moved by Netcode's scene management.
        if (NetworkManager.Singleton.IsHost)
        {
            // Subscribing before LoadScene ensures the completion event is received; OnSceneLoaded
            // removes the handler, so it fires once per call.
            NetworkManager.Singleton.SceneManager.OnLoadEventCompleted += OnSceneLoaded; //Subscribe when loading start
            NetworkManager.Singleton.SceneManager.LoadScene(gameMode.GetMapName(), LoadSceneMode.Single);
            NetworkManager.Singleton.SceneManager.ActiveSceneSynchronizationEnabled = true;
        }

        UiLoader();

    }

    public void Loadlevel(string sceneName)
    {
        StartCoroutine(LoadAsync(sceneName));
    }

    void OnSceneLoaded(string sceneName, LoadSceneMode loadSceneMode, List<ulong> clientsCompleted, List<ulong> clientsTimedOut)
    {

        NetworkManager.Singleton.SceneManager.OnLoadEventCompleted -= OnSceneLoaded;
    }

    private void UiLoader()
    {
        BaseCanvas.enabled = false;
        LoadingCanvas.enabled = true;
        int count = 0;
        // Counts the Cars entries that are active in the hierarchy; every entry has to be
        // assigned.
        for (int i = 0; i < Cars.Length; i++)
        {
            if (Cars[i].activeInHierarchy)
            {
                count++;
            }
        }
        // Cards appear only when there are at least two players; card i copies the avatar texture
        // and name text of Cars[i], so the first count entries are used.
        if (count > 1)
        {
            multi.SetActive(true);
            for (int i = 0; i < count; i++)
            {
                ActivePlayer[i].SetActive(true);
                Debug.Log("QUABETRA TEST est il actif ? : " + Cars[i].activeInHierarchy.ToString());
                Debug.Log("QUABETRA TEST le nom des joeuur ? : " + Cars[i].transform.Find("Text (TMP)").GetComponent<TextMeshProUGUI>().text);
                ActivePlayer[i].GetComponent<RawImage>().texture = Cars[i].transform.Find("RawImage").GetComponent<RawImage>().texture;
                ActivePlayer[i].GetComponentInChildren<TextMeshProUGUI>().text = Cars[i].transform.Find("Text (TMP)").GetComponent<TextMeshProUGUI>().text;
            }
        }
    }

    private void UiLoaderInGame()
    {
        int count = 0;
        for (int i = 0; i < Cars.Length; i++)
        {
            if (Cars[i] != null)
            {
                count++;
            }
        }

        int j = 0;
        multi.SetActive(true);
        // One card per lobby member, in lobby order; the LobbyPlayerItem on this object is pointed
        // at card j's text and image before SetPlayerInfo fills them.
        foreach(Steamworks.Friend friend in LobbyManager.Instance.CurrentLobby.Members)
        {
            ActivePlayer[j].SetActive(true);

            transform.GetComponent<LobbyPlayerItem>().SetTextAndAvatarObjects(ActivePlayer[j].GetComponentInChildren<TextMeshProUGUI>(), ActivePlayer[j].GetComponent<RawImage>());
            transform.GetComponent<LobbyPlayerItem>().SetPlayerInfo(friend);

            j++;
        }
    }

    IEnumerator LoadAsync(string sceneName)
    {
        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);
        while (!(operation.isDone))
        {
            // Unity holds progress at 0.9 once loading is done and before activation, so dividing
            // by 0.9 maps it to 0..1: 0.45 shows as 0.5.
            float progress = Mathf.Clamp01(operation.progress / .9f);
            slider.value = progress;
            yield return null;
        }
    }

    void getProgress(SceneEvent sceneEvent)
    {
        Debug.Log(sceneEvent.AsyncOperation.progress);
        Debug.Log("test");
        // Writes the raw progress, without the 0.9 rescale used in LoadAsync.
        slider.value = sceneEvent.AsyncOperation.progress;
    }

    /// <summary>
    /// Runs UiLoader on each client when the server calls it.
    /// </summary>
    [ClientRpc]
    private void UILoaderClientRpc()
    {
        UiLoader();
    }
    
    public void DisableLoadingScreen()
    {
        // Only hides the loading canvas; BaseCanvas stays disabled.
        LoadingCanvas.enabled = false;
    }
}
