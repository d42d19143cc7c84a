/*
 * Builds a battle scoreboard with one entry per lobby member, showing their name and Steam avatar,
 * and updates kill counts as kills are reported. UpdateKillUI takes the scorer's client id and
 * finds the car that client owns. It raises that car's count and shows the scorer's avatar as
 * every entry's last killer. At five kills it opens the end menu and passes the counts and entries
 * to the end screen.
 */
using Steamworks;
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Steamworks.Data;
using FMODUnity;

public class BattleModeClassment : NetworkBehaviour
{
    [SerializeField] private GameObject playerPrefab;
    public Animator animator;
    [SerializeField] private List<int> kill = new List<int>();

    [SerializeField] private List<imageactualiser> playerInfo = new List<imageactualiser>();
    [SerializeField] private EventReference killSound;

    async void Start()
    {
        Lobby? targetLobby = LobbyManager.Instance.CurrentLobby;

        // kill and playerInfo get one entry per member in lobby order. UpdateKillUI indexes them
        // by the scorer's car id, its place in the server's ConnectedClientsList when the cars
        // were spawned, so both orders are assumed to match.
        foreach (var member in targetLobby.Value.Members)
        {
            GameObject playerEntry = Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
            playerEntry.transform.parent = transform;

            playerEntry.transform.Find("PlayerName").GetComponent<TMP_Text>().text = member.Name;
            playerInfo.Add(playerEntry.GetComponent<imageactualiser>());
            kill.Add(0);

            // The entry and its kill slot are added before this await, so indices follow lobby
            // order. The await lets frames pass between members, so entries fill in one by one.
            var largeAvatar = await member.GetLargeAvatarAsync();

            if (largeAvatar != null)
            {
                var avatar = (Steamworks.Data.Image)largeAvatar;
                // Steam gives raw RGBA bytes, four per pixel, so an RGBA32 texture of the same
                // size with no mipmaps can take them directly; Apply uploads them.
                Texture2D texture = new Texture2D((int)avatar.Width, (int)avatar.Height, TextureFormat.RGBA32, false);
                texture.LoadRawTextureData(avatar.Data);
                texture.Apply();
                playerEntry.GetComponentInChildren<RawImage>().texture = texture;
                playerEntry.GetComponentInChildren<imageactualiser>().playerPseudo = member.Name;
            }
        }
    }

    public void UpdateKillUI(ulong id)
    {
        Debug.Log("UpdateKillUI called with id: " + id);

        // The connected-client list is the server's alone; every peer has the cars, hidden ones
        // included.
        foreach (CarData car in FindObjectsByType<CarData>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            int i = car.id;
            // The first car found that the scorer owns gets the kill, and both break statements
            // end the search there.
            if (car.NetworkObject.OwnerClientId == id)
            {
                kill[i]++;
                playerInfo[i].kill.text = kill[i].ToString();
                playerInfo[i].killAnimator.SetTrigger("Kill");

                for(int j =0; j<playerInfo.Count; j++)
                {
                    playerInfo[j].playerKiller.texture = playerInfo[i].playerico.texture;
                }

                // The check runs right after the increment, so a car's fifth kill is the one that
                // opens the end screen.
                if (kill[i] >= 5)
                {
                    GamemodeManager.Instance.TriggerEndMenu(null);
                    FindFirstObjectByType<EndOfBattle>().LoadEndScreen(kill , playerInfo);
                    break;
                }
                break;
            }
        }

        // This depends only on the id, so the local scorer hears the sound even when no car
        // matched.
        if (id == NetworkManager.Singleton.LocalClientId)
        {
            // Jouer le son de kill
            AudioManager.instance.PlayOneShot(killSound, new Vector3(0, 0, 0));
        }

    }
}
