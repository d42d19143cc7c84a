/*
 * Handles the mode and map menu buttons. A mode button sends the mode name through
 * GamemodeManager's client RPC, records whether the mode is multiplayer, and swaps the mode panel
 * for the map panel. A map button stores the map name, which is also the scene to load. StartGame
 * then either hosts and starts locally, or for Race destroys the NetworkStartUI object and loads
 * the "MainMenuSteam" scene. So a mode button has to come before StartGame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuSelectionButtons : MonoBehaviour
{
    NetworkStartUI m_NetworkStartUI;

    bool isModeMultiplayer;

    public GameObject modeSelection;
    public GameObject mapSelection;

    void Start()
    {
        m_NetworkStartUI = FindFirstObjectByType<NetworkStartUI>();
    
        // Panels are swapped only when modeSelection is assigned, and mapSelection must then be
        // assigned too.
        if(modeSelection != null)
        {
            modeSelection.SetActive(true);
            mapSelection.SetActive(false);
        }
       
    }

    // Solo Modes
    public void LoadCourseContreLaMontre()
    {
        GamemodeManager.Instance.SetModeNameClientRpc("TimeTrial");
        isModeMultiplayer = false;
       
        if(modeSelection != null)
            {
            modeSelection.SetActive(false);
            mapSelection.SetActive(true);
        }
        
    }
    public void LoadSurvivantSolo()
    {
            GamemodeManager.Instance.SetModeNameClientRpc("Survival");
        isModeMultiplayer = false;

         if(modeSelection != null)
            {
            modeSelection.SetActive(false);
            mapSelection.SetActive(true);
        }
    }

    // Multiplayer Modes
    public void LoadRaceVersus()
    {
        GamemodeManager.Instance.SetModeNameClientRpc("Race");
        isModeMultiplayer = true;

        if(modeSelection != null)
            {
            modeSelection.SetActive(false);
            mapSelection.SetActive(true);
        }
    }

    public void StartGame()
    {
        // Only Race sets this flag.
        if(isModeMultiplayer)
        {
            transform.GetComponent<MainMenuScriptUtility>().DestroyGameObject(m_NetworkStartUI.gameObject);
            transform.GetComponent<MainMenuScriptUtility>().LoadScene("MainMenuSteam");
            
        }
        else
        {
            // Solo modes start a host before starting the game.
            m_NetworkStartUI.Host();
            m_NetworkStartUI.StartGame();
        }
    }

    public void SetMapName(string mapName)
    {
        GamemodeManager.Instance.SetMapName(mapName);
        if(m_NetworkStartUI != null)
        {
            // The map name doubles as the game scene name, so a button's string must match both a
            // scene and the names checked in AddMiniMap.
            m_NetworkStartUI.gameSceneName = mapName;
        }
        
    }
}
