/*
 * Ranks racers by straight-line distance to the finish transform. Update refreshes each player's
 * distance every frame, and a coroutine started in Start sorts the list and rewrites the ranks
 * every refreshRate seconds. Only one static instance is kept; later copies destroy themselves.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Cinemachine;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class PlayerInfo
{
    public Transform playerTransform; // Transform du joueur dans la scène.
    public int rank;// Position classement
    public float distanceToFinish; // Distance jusqu'a arrivée
    
    public PlayerInfo(Transform _playerTransform)
    {
        playerTransform = _playerTransform;
    }
}

public class RaceManager : MonoBehaviour
{
    [SerializeField]
    public List<PlayerInfo> players = new List<PlayerInfo>();// Liste de tous les joueurs

    public Transform finish;

    [Header("Réglages")]
    [SerializeField]
    private float refreshRate = 0.2f; // Intervalle de mise à jour pour le classement

    public static RaceManager  instance;

    void Awake()
    {
        if(instance == null)
            instance = this;
        else
            Destroy(gameObject);
    }

    void Start()
    {
        StartCoroutine(UpdateRankingsRoutine());
    }

    void Update()
    {
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].playerTransform != null)
            {
                // Straight-line distance, not distance along the track, so the car nearest the
                // finish in a direct line ranks highest.
                players[i].distanceToFinish = Vector3.Distance(players[i].playerTransform.position, finish.position);
            }
        }
    }

    private IEnumerator UpdateRankingsRoutine()
    {
        while (true)
        {
            // Ascending sort: the smallest distance comes first and gets rank 1.
            players.Sort((p1, p2) => p1.distanceToFinish.CompareTo(p2.distanceToFinish));

            for (int i = 0; i < players.Count; i++)
            {
                // Ranks start at 1. Entries with no transform keep their last distance and still
                // take a rank.
                players[i].rank = i + 1;
            }

            yield return new WaitForSeconds(refreshRate);
        }
    }
}
