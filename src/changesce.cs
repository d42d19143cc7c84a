/*
 * Loads the scene at build index 1 when the VideoPlayer on this object reaches the end of its
 * clip.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;

public class changesce : MonoBehaviour
{
    VideoPlayer videoPlayer;
    void Start()
    {
        videoPlayer = GetComponent<VideoPlayer>();
        videoPlayer.loopPointReached += LoadScene;
    }

    void LoadScene(VideoPlayer vp)
    {
        SceneManager.LoadScene(1);
    }
}
