/*
 * Starts a match on the server: an optional intro object stays up for tempsAvantSpawn seconds and
 * is then removed, and after that one car per connected client is spawned as that client's player
 * object. OnNetworkSpawn starts the CompteAReboursStart coroutine only on the server, and that
 * coroutine calls SpawnPlayers. When a LobbyManager exists, each car also gets its lobby member's
 * id, a skin from playerSkin, and a client RPC that sets the skin, CarData id and transform on
 * every client. The loop index ties each client to a spawn point, a lobby member and a skin.
 */
using Unity.Cinemachine;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CharacterSpawner : NetworkBehaviour
{
    [Header("Configuration")]
    public GameObject prefabJoueur;
    /// <summary>
    /// Seconds the intro stays up. It is used only when cinematiqueStart is set; otherwise the
    /// players spawn at once.
    /// </summary>
    public float tempsAvantSpawn = 5f;
    
    /// <summary>
    /// Points are reused in a cycle. There must be at least one entry, because SpawnPlayers takes
    /// the index modulo this length.
    /// </summary>
    public Transform[] pointsDeSpawn;
    
    [Header("Non Obligatoire")] 
    public GameObject cinematiqueStart;
    private GameObject instanceCinematique;
    
    public override void OnNetworkSpawn()
    {
        if (IsServer)
        {
            // Clients never run the countdown; the server spawns every car and the network
            // replicates them.
            StartCoroutine(CompteAReboursStart());
        }
    }

    private IEnumerator CompteAReboursStart()
    {
        if (cinematiqueStart != null)
        {
            instanceCinematique = Instantiate(cinematiqueStart, Vector3.zero, Quaternion.identity);
                
            NetworkObject netObject = instanceCinematique.GetComponent<NetworkObject>();
            if (netObject != null)
            {
                netObject.Spawn();
            }
            else
            {
                Debug.LogWarning("Le prefab 'cinematiqueStart' n'a pas de composant NetworkObject !");
            }

            // The wait is inside the intro branch, so with no intro prefab the cars spawn in the
            // same frame as OnNetworkSpawn.
            yield return new WaitForSeconds(tempsAvantSpawn);
        }
        
        if(instanceCinematique != null)
        {
            // The intro is despawned before the cars appear; one without a NetworkObject was never
            // spawned, so it is only destroyed.
            if (instanceCinematique.GetComponent<NetworkObject>() != null)
                instanceCinematique.GetComponent<NetworkObject>().Despawn();
            else
                Destroy(instanceCinematique);
        }
        
        SpawnPlayers();
        Debug.Log("Lancement de la partie ! Spawn des joueurs.");
    }

    private void SpawnPlayers()
    {
        var allPlayers = NetworkManager.Singleton.ConnectedClientsList;
        int index = 0;
        
        Debug.Log("Nombre de clients connectés : " + allPlayers.Count);

        foreach (var player in allPlayers)
        {
            // Spawn points wrap around: with 3 points and 5 clients, indices 3 and 4 reuse points
            // 0 and 1.
            Transform spawn = pointsDeSpawn[index % pointsDeSpawn.Length];
            
            GameObject myCharacter = Instantiate(prefabJoueur, spawn.position, spawn.rotation);
            // Ownership goes to the client at this loop position, so that client controls this
            // car.
            myCharacter.GetComponent<NetworkObject>().SpawnAsPlayerObject(player.ClientId);
            
            if (LobbyManager.Instance != null)
            {
                var lobby = LobbyManager.Instance.CurrentLobby;
                
                // Sent after SpawnAsPlayerObject so the reference can resolve on clients. It
                // carries the index, position and rotation so every client applies the same skin,
                // CarData id and transform.
                SetClientRpc(myCharacter.GetComponent<NetworkObject>(), index, spawn.position, spawn.rotation);

                int nb = 0;
                // Lobby members are matched by position, so the nth member is paired with the nth
                // connected client. If the lobby has fewer members than there are clients, the
                // later cars get no friend id.
                foreach (var friend in lobby.Members)
                {
                    if (nb == index)
                    {
                        myCharacter.GetComponent<CarData>().SetCarDataFriendClientRpc(friend.Id.Value);
                        Debug.Log(friend.Name);
                    }
                    nb += 1;
                }
            }
            
            // playerSkin needs an entry for every client index. Without a LobbyManager the car
            // keeps its prefab skin.
            if (LobbyManager.Instance != null)
                myCharacter.GetComponent<SetSkin>().SetSkinId(LobbyManager.Instance.playerSkin[index]);
            
            
            index+=1;
        }
    }

    [ClientRpc()]// Envoyer les données a tous les clients
    private void SetClientRpc(NetworkObjectReference target, int i, Vector3 position, Quaternion rotation)
    {
        if (target.TryGet(out NetworkObject networkObject))
        {
            // Runs on every client and reads that client's own LobbyManager, so playerSkin must
            // have an entry at i there as well.
            networkObject.gameObject.GetComponent<SetSkin>().SetSkinId(LobbyManager.Instance.playerSkin[i]);
            networkObject.gameObject.GetComponent<CarData>().id = i;
            networkObject.gameObject.transform.position = position;
            networkObject.gameObject.transform.rotation = rotation;
        }
    }
    
}
