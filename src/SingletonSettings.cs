/*
 * Holds the music, UI and gameplay volume levels, each from 0 to 1, in one object kept across
 * scene loads. The setters store values as given, and Awake destroys any later copy.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SingletonSettings : MonoBehaviour
{
    
    private static SingletonSettings instance;
    public static SingletonSettings Instance
    {
        get { return instance; }
    }
    [Range(0, 1)]
    [SerializeField]public float MusicVolume = 0.5f;
    [Range(0, 1)]
    [SerializeField]public float uiSounds = 0.5f;
    [Range(0, 1)]
    [SerializeField]public float GameplaySound = 0.5f;
    /// <summary>
    /// The Range limits apply only in the Inspector; values passed to these setters are stored
    /// without clamping.
    /// </summary>
    public void SetMusicVolume(float volume)
    {
        MusicVolume = volume;
    }
    public void SetUISounds(float _uiSounds)
    {
        uiSounds = _uiSounds;
    }
    public void SetGameplaySound(float _gameplaySound)
    {
        GameplaySound = _gameplaySound;
    }

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        instance = this;
        DontDestroyOnLoad(gameObject);
    }
}
