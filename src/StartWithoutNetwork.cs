using Unity.Netcode;
using UnityEngine;

public class StartWithoutNetwork : MonoBehaviour
{
    void Start()
    {
        if (GameData.IsPlayingAlone) // si on a lancé qu'avec un seul joueur la partie sur le réseau ou pas du tout
        {
            FindFirstObjectByType<Speedometer>().GetComponent<Animator>().SetTrigger("CountdownStart");
            FindFirstObjectByType<LoaddingScreenManager>().DisableLoadingScreen();
        }

    }

}
