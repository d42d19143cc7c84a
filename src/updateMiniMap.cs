/*
 * Places an icon for each car on a minimap image every frame, using the cars' world positions.
 * Start makes one icon per remote car present at that time, stores each by its CarData in
 * remoteIcons, and uses miniMapPlayer for the local car. Update then moves the icons and hides
 * those whose car is gone.
 */
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;
using Unity.Mathematics;
using System.Collections.Generic;

public class updateMiniMap : MonoBehaviour
{
    [SerializeField]
    GameObject miniMapImage;
    [SerializeField]
    GameObject miniMapPlayer;
    [SerializeField]
    public float miniMapScale;
    [SerializeField]
    public float miniMapOffsetX;
    [SerializeField]
    public float miniMapOffsetY;

    List<LobbyPlayerItem> iconPreviewCode = new List<LobbyPlayerItem>();
    // Each remote car's icon, so an icon follows its own car whichever cars come or go.
    Dictionary<CarData, Transform> remoteIcons = new Dictionary<CarData, Transform>();

    void Start()
    {
        string mapName = GamemodeManager.Instance.GetMapName();

        // On this map, the map image is turned 90 degrees.
        if(mapName.Equals("SandyMap")){
            transform.GetChild(0).GetChild(0).transform.Rotate(new Vector3(0,0,90));
        }

        foreach (CarData carData in Enumerable.ToList(FindObjectsByType<CarData>(FindObjectsSortMode.None)))
        {
           if(!carData.IsOwner){
                // Remote icons are added as children of the map image, one per car present now.
                var remoteIcon = Instantiate(miniMapPlayer, transform.GetChild(0).GetChild(0));
                remoteIcons[carData] = remoteIcon.transform;
                // Needs a LobbyPlayerItem on this same object to set the icon's picture.
                this.GetComponent<LobbyPlayerItem>().SetPlayerIconOnImage(carData.ownerFriend,remoteIcon.transform.GetChild(0).GetComponent<RawImage>());

                remoteIcon.transform.Rotate(new Vector3(0,0,90));

                // Undoes the 90-degree turn, because the icon's parent image is already turned on
                // this map.
                if(mapName.Equals("SandyMap")){
                    remoteIcon.transform.Rotate(new Vector3(0,0,-90));
                }
           }
           else{
                this.GetComponent<LobbyPlayerItem>().SetPlayerInfo(carData.ownerFriend);
                miniMapPlayer.transform.Rotate(new Vector3(0,0,90));

                if(mapName.Equals("SandyMap")){
                    miniMapPlayer.transform.Rotate(new Vector3(0,0,-90));
                }
           }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Cars found here that arrived after Start have no icon and are skipped by TryGetValue.
        // Unity's == reports a destroyed CarData as null, so its icon is hidden below, but its
        // entry stays in remoteIcons.
        foreach (CarData carData in Enumerable.ToList(FindObjectsByType<CarData>(FindObjectsSortMode.None)))
        {
            if(carData.IsOwner){
                float3 carRotationEuler = carData.transform.rotation.eulerAngles;
                // World z maps to icon x, and minus world x maps to icon y. For example, a car at
                // x 10, z 20 with zero offsets and scale 0.5 gives (10, -5).
                miniMapPlayer.transform.localPosition = new Vector3(
                        (carData.transform.position.z + miniMapOffsetX) * miniMapScale,
                        (-carData.transform.position.x + miniMapOffsetY) * miniMapScale,
                        miniMapPlayer.transform.position.z);
            }
            else if(remoteIcons.TryGetValue(carData, out Transform icon)){
                icon.localPosition = new Vector3(
                        (carData.transform.position.z + miniMapOffsetX) * miniMapScale,
                        (-carData.transform.position.x + miniMapOffsetY) * miniMapScale,
                        miniMapPlayer.transform.position.z);
            }
        }
        // The icon of a car that left the game is hidden.
        foreach (KeyValuePair<CarData, Transform> pair in remoteIcons)
            if (pair.Key == null) pair.Value.gameObject.SetActive(false);
    }
}
