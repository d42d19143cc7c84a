/*
 * Holds one scoreboard entry's widgets, which the battle scoreboard fills with the avatar, last
 * killer and kill count.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class imageactualiser : MonoBehaviour
{
    public RawImage playerico;
    public RawImage playerKiller;
    public TMP_Text kill;
    public Animator killAnimator;
    public string playerPseudo;
}
