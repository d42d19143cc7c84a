using System;
using UnityEngine;

// A scriptable object to store an achievement 
[CreateAssetMenu(fileName = "Achievement", menuName = "Scriptable Objects/Achievement")]
public class Achievement : ScriptableObject
{
    [HideInInspector]
    public string achievementId;
    public string achievementName;
    public string description;
    public Achievement_Objectives objective;
    public bool isValidated;

    [HideInInspector]
    public bool doLockSkin = false;
    [HideInInspector]
    public int skinLockedByMeIndex = 999;

    // Give a random unique ID when the scriptable object is made
    private void OnValidate()
    {
        if (string.IsNullOrEmpty(achievementId))
        {
            // Runs in the editor. The ID is made once from the name plus a GUID and is the key
            // that ties saved progress to this asset, so a new ID makes the old save entry load as
            // a separate achievement.
            achievementId = achievementName + Guid.NewGuid().ToString();
        }
    }

    //Set the skin index locked by this achievement
    public void SetSkinLockedByMeIndex(int _index)
    {
        skinLockedByMeIndex = _index;
        doLockSkin = true;
    }
}
