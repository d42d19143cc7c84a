using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Plays the FMOD events of the game: one-shots at a position, emitters on objects and the music.
/// When a SingletonSettings exists, its MusicVolume sets the volume of the music and of the emitters on
/// objects tagged "Music", its GameplaySound that of every other sound.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    private EventInstance musicEventInstance;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        // Volumes changed in the settings apply to what is already playing.
        if (musicEventInstance.isValid())
        {
            musicEventInstance.setVolume(GetMusicVolume());
        }
        foreach (StudioEventEmitter emitter in FindObjectsByType<StudioEventEmitter>(FindObjectsSortMode.None))
        {
            if (emitter.EventInstance.isValid())
            {
                emitter.EventInstance.setVolume(emitter.CompareTag("Music") ? GetMusicVolume() : GetGameplayVolume());
            }
        }
    }

    public void PlayOneShot(EventReference sound, Vector3 worldPos)
    {
        EventInstance oneShot = RuntimeManager.CreateInstance(sound);
        oneShot.set3DAttributes(RuntimeUtils.To3DAttributes(worldPos));
        oneShot.setVolume(GetGameplayVolume());
        oneShot.start();
        oneShot.release();
    }

    public StudioEventEmitter InitializeEventEmitter(EventReference eventReference, GameObject emitterGameObject)
    {
        StudioEventEmitter emitter = emitterGameObject.AddComponent<StudioEventEmitter>();
        emitter.EventReference = eventReference;
        return emitter;
    }

    public void InitializeMusic(EventReference musicEventReference)
    {
        // The music started before is replaced.
        if (musicEventInstance.isValid())
        {
            musicEventInstance.stop(STOP_MODE.ALLOWFADEOUT);
            musicEventInstance.release();
        }
        musicEventInstance = RuntimeManager.CreateInstance(musicEventReference);
        musicEventInstance.setVolume(GetMusicVolume());
        musicEventInstance.start();
    }

    private float GetMusicVolume()
    {
        return SingletonSettings.Instance != null ? SingletonSettings.Instance.MusicVolume : 1f;
    }

    private float GetGameplayVolume()
    {
        return SingletonSettings.Instance != null ? SingletonSettings.Instance.GameplaySound : 1f;
    }
}
