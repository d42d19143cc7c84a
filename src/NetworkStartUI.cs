/*
 * Buttons that start Netcode directly as host or client; only the host can load the game scene for
 * all.
 */
using UnityEngine;
using Unity.Netcode;
using UnityEngine.SceneManagement;

public class NetworkStartUI : MonoBehaviour {
    public string gameSceneName = "GameScene";

    public GameObject clientDisconnectHandler;

    public void Host() {
        NetworkManager.Singleton.StartHost();
    }
    public void Client() {
        NetworkManager.Singleton.StartClient();

        // Each Client() call adds another disconnect handler instance.
        Instantiate(clientDisconnectHandler);
    }

    public void StartGame() {
        if (NetworkManager.Singleton.IsHost) {
            NetworkManager.Singleton.SceneManager.LoadScene(gameSceneName, LoadSceneMode.Single);
        }
    }
}
