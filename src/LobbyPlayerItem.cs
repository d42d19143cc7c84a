using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LobbyPlayerItem : MonoBehaviour {
    [SerializeField] private TextMeshProUGUI playerNameText;
    [SerializeField] private RawImage playerAvatarImage;

    /// <summary>
    /// Charge les informations d'un joueur steam dans l'élément de la liste du lobby (nom et avatar).
    /// </summary>
    /// <param name="steamFriend">Steam friend obtenue via le lobby ou éventuellement les amis.</param>
    public async void SetPlayerInfo(Friend steamFriend) {
        // The name is set before the avatar await, so it appears even while the avatar is still
        // loading.
        if (playerNameText != null) playerNameText.text = steamFriend.Name;

        Steamworks.Data.Image? image = await SteamFriends.GetLargeAvatarAsync(steamFriend.Id);

        if (image.HasValue) playerAvatarImage.texture = GetTextureFromImage(image.Value);
    }

    /// <summary>
    /// Same avatar load, but into a caller-supplied image instead of the serialized field.
    /// </summary>
    public async void SetPlayerIconOnImage(Friend steamFriend, RawImage _image) {
        Steamworks.Data.Image? image = await SteamFriends.GetLargeAvatarAsync(steamFriend.Id);

        if (image.HasValue) _image.texture = GetTextureFromImage(image.Value);
    }

    /// <summary>
    /// Creates a new RGBA32 texture on each call, 4 bytes per pixel and no mipmaps. Apply uploads
    /// the pixels to the GPU.
    /// </summary>
    private Texture2D GetTextureFromImage(Steamworks.Data.Image image) {
        Texture2D texture = new Texture2D((int)image.Width, (int)image.Height, TextureFormat.RGBA32, false);
        texture.LoadRawTextureData(image.Data);
        texture.Apply();
        return texture;
    }

    /// <summary>
    /// For items built at runtime. Call it before SetPlayerInfo, otherwise the serialized
    /// references are used.
    /// </summary>
    public void SetTextAndAvatarObjects(TextMeshProUGUI _text, RawImage _avatar) {
        playerNameText = _text;
        playerAvatarImage = _avatar;
    }
}
