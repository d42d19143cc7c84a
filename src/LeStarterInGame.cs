using UnityEngine;

/// <summary>
/// Its Start requires GamemodeManager.Instance to already exist.
/// </summary>
public class LeStarterInGame : MonoBehaviour
{
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        GamemodeManager.Instance.StartMode();
    }
}
