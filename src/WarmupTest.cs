using UnityEngine;

/// <summary>
/// Compiles the collection's shader variants once on Start. A collection already warmed up is
/// skipped.
/// </summary>
public class WarmupTest : MonoBehaviour
{
    [SerializeField] private ShaderVariantCollection collection;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        if (collection != null && collection.isWarmedUp == false)
        {
            Debug.Log("Warming up shader variants...");
            collection.WarmUp();
        }

    }

    // Update is called once per frame
    void Update()
    {

    }
}
