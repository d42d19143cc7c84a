/*
 * Switches settings panels: SetSettingsScene hides every panel in gameList and sets every button
 * image to black, then shows the chosen panel and sets its button to white.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using FMODUnity;

public class SettingsSceneSwap : MonoBehaviour
{
    [SerializeField] private List<GameObject> gameList = new List<GameObject>();
    [SerializeField] private List<Image> bouton = new List<Image>();

    void Start()
    {
        
    }

    void Update()
    {
        
    }
    public void SetSettingsScene(int targetedScene)
    {

        // bouton is indexed in step with gameList, so it needs at least as many entries, and
        // targetedScene must be a valid index in both lists.
        for (int i = 0; i < gameList.Count; i++)
        {
            gameList[i].SetActive(false);
            bouton[i].color = Color.black;
        }

        bouton[targetedScene].color = Color.white;
        gameList[targetedScene].SetActive(true);
    }
}
