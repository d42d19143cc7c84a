/*
 * Component with empty Start and Update; it has no behaviour.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingManager : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
        
    }
}
