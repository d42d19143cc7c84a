/*
 * Fills fixed lobby player slots from the Steam lobby's member list and switches which game-mode
 * buttons can be used, based on how many members there are. MainMenuScript's lobby events call
 * UpdateLobbyUI, which stores the member count that ButtonSelect later reads to focus the first
 * enabled button. The two ClientRpcs pass mode and map names from the server to GamemodeManager on
 * each client.
 */
using System.Collections.Generic;
using Steamworks;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class LobbyMenuUI : NetworkBehaviour {
    [Header("UI References")]
    public Button[] gamemodeButton;
    public Button exit;
    public List<GameObject> playerList;
    /// <summary>
    /// Member count from the last UpdateLobbyUI; it stays 0 until that first runs, so ButtonSelect
    /// then picks button 2.
    /// </summary>
    private float nbPlayer;
    public bool accesAllMode;

    public async void UpdateLobbyUI(Steamworks.Data.Lobby? currentLobby) {
        if (!currentLobby.HasValue) return;

        int index = 0;
        foreach (Friend member in currentLobby.Value.Members) {
            // Members beyond the number of slots are not shown; with 4 slots and 5 members the
            // loop breaks with index at 4.
            if (index >= playerList.Count) break;

            GameObject playerObj = playerList[index];
            if (playerObj != null) {
                playerObj.SetActive(true);

                TMP_Text nameText = playerObj.GetComponentInChildren<TMP_Text>();
                if (nameText != null) nameText.text = member.Name;

                RawImage profileImage = playerObj.GetComponentInChildren<RawImage>();
                if (profileImage != null) {
                    // Each avatar is awaited in turn, so later slots get their names only after
                    // earlier avatars load; the raw Steam pixels are copied into an RGBA32 texture
                    // of the same size.
                    Steamworks.Data.Image? avatar = await SteamFriends.GetLargeAvatarAsync(member.Id);
                    if (avatar.HasValue) {
                        Steamworks.Data.Image image = avatar.Value;
                        Texture2D texture = new Texture2D((int)image.Width, (int)image.Height, TextureFormat.RGBA32, false);
                        texture.LoadRawTextureData(image.Data);
                        texture.Apply();
                        profileImage.texture = texture;
                    }
                }

                // Skins are matched by member position, the same order ChangeSkinClientRpc uses
                // when it writes playerSkin.
                if (LobbyManager.Instance != null && index < LobbyManager.Instance.playerSkin.Count) {
                    SetSkin setSkin = playerObj.GetComponentInChildren<SetSkin>();
                    if (setSkin != null) setSkin.SetSkinId(LobbyManager.Instance.playerSkin[index]);
                }
            }
            index++;
        }

        for (int i = index; i < playerList.Count; i++) {
            if (playerList[i] != null) playerList[i].SetActive(false);
        }

        nbPlayer = index;

        if (!accesAllMode) {
            Navigation navigation = exit.navigation;
            // Two or more players enable buttons 0 and 1, and a single player enables 2 and 3;
            // exit's up navigation points at the last enabled button, so moving up from exit
            // reaches a usable one.
            if (nbPlayer > 1f) {
                gamemodeButton[0].interactable = true;
                gamemodeButton[1].interactable = true;
                gamemodeButton[2].interactable = false;
                gamemodeButton[3].interactable = false;
                navigation.selectOnUp = gamemodeButton[1];
                exit.navigation = navigation;
            }
            else {
                gamemodeButton[0].interactable = false;
                gamemodeButton[1].interactable = false;
                gamemodeButton[2].interactable = true;
                gamemodeButton[3].interactable = true;
                navigation.selectOnUp = gamemodeButton[3];
                exit.navigation = navigation;
            }
        }
    }

    public void ButtonSelect() {
        if (nbPlayer > 1f) {
            gamemodeButton[0].Select();
            return;
        }
        gamemodeButton[2].Select();
    }

    [ClientRpc]
    public void SetModeNameClientRpc(string _modeName) {
        Debug.Log("Setting mode name on clients: " + _modeName);
        GamemodeManager.Instance.modeName = _modeName;
    }

    [ClientRpc]
    public void SetMapNameClientRpc(string _mapName) {
        Debug.Log("Setting map name on clients: " + _mapName);
        GamemodeManager.Instance.SetMapName(_mapName);
    }
}
