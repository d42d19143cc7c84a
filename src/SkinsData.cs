/*
 * Shows a skin reward's texture and name by index, and returns everyone to the main menu after an
 * achievement screen.
 */
using TMPro;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;

[System.Serializable]
public class SkinNameAndTexture
{
    public string m_name;
    public Texture m_texture;
}

public class SkinsData : MonoBehaviour
{
    [SerializeField] private List<SkinNameAndTexture> skinData = new List<SkinNameAndTexture>();

    public void LoadRewardPreview(int skinIndex)
    {
        // Indices at or beyond the list's count are ignored.
        if (skinData.Count > skinIndex)
        {
            transform.Find("SkinPreview").Find("RawImage").GetComponent<RawImage>().texture = skinData[skinIndex].m_texture;
            transform.Find("RewardName").GetComponent<TMP_Text>().text = skinData[skinIndex].m_name;

        }
    }

    public void LoadMainMenuAfterAchievement()
    {


        // The server despawns every network object except those named NetworkManager and
        // GamemodeManager, so the persistent mode manager is kept. The networked scene manager
        // then loads the menu scene in Single mode.
        if (NetworkManager.Singleton.IsServer)
        {
            var allNetObj = FindObjectsByType<NetworkObject>(FindObjectsSortMode.None);

            foreach (var obj in allNetObj)
            {
                if (obj != null && obj.gameObject.name != "NetworkManager" && obj.gameObject.name != "GamemodeManager")
                {
                    obj.Despawn();
                }
            }
        }

        NetworkManager.Singleton.SceneManager.LoadScene("V3 Main Menu", LoadSceneMode.Single);
    }
}
