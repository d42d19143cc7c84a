using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps a skin button disabled until its achievement is validated, then shows the unlocked texture
/// and enables it.
/// </summary>
public class SkinLockedBehavior : MonoBehaviour
{
    [SerializeField] private Texture unlockedTexure;
    [SerializeField] private Achievement achievementToUnlock;
    [SerializeField] private int index;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        transform.GetComponent<Button>().interactable = false;



         // Registers this skin's index with the achievement.
         if (achievementToUnlock != null)
             {
                 achievementToUnlock.SetSkinLockedByMeIndex(index);

             }


    }

    // Update is called once per frame
    void Update()
    {
        
        // Polled every frame. UnlockSkin disables this component, so it runs once. Without an
        // achievement, the button stays locked.
        if (achievementToUnlock != null && achievementToUnlock.isValidated) 
            {
                UnlockSkin();  
            }

    }

    public void UnlockSkin()
    {

        transform.Find("Skin").GetComponent<RawImage>().texture = unlockedTexure;
        transform.GetComponent<Button>().interactable = true;
        enabled = false;

    }
}
