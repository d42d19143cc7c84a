/*
 * Public hooks that play the countdown-number and countdown-go sounds at the origin.
 * EndOfCountdown also calls GameData's client RPC that activates all players. Start replaces the
 * serialized GameData with the first one found in the scene.
 */
using UnityEngine;
using FMODUnity;

public class AnimatorEventGameUI : MonoBehaviour
{
    [SerializeField] private GameData gameData;
    [SerializeField] private EventReference countdownNumber;
    [SerializeField] private EventReference countdownGo;

    private void Start()
    {
        gameData = FindFirstObjectByType<GameData>();
    }

    public void EndOfCountdown()
    {
        AudioManager.instance.PlayOneShot(countdownGo, new Vector3(0,0,0));
        gameData.ActiveAllPlayerClientRpc();
    }

    public void playNumberSound()
    {
        AudioManager.instance.PlayOneShot(countdownNumber, new Vector3(0,0,0));
    }

    private void Update()
    {
    }
}
