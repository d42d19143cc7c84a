/*
 * Menu helpers for UI events: local, non-networked scene loads by name or build index, quitting,
 * and destroying a given object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuScriptUtility : MonoBehaviour
{
    public void Start()
    {
        // Restores normal time and a free, visible cursor whenever the menu starts.
        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    //Les fonctions a appeler dans le script
    public void LoadScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }

    public void LoadScene(int sceneBuildIndex)
    {
        SceneManager.LoadScene(sceneBuildIndex);
    }

    public void QuitApplication()
    {
        Application.Quit();
    }

    public void DestroyGameObject(GameObject gameObject)
    {
        Destroy(gameObject);
    }
}
