/*
 * Runs a horizontal map picker. Each frame, the x value of the Navigate action moves the selected
 * index one map left or right, clamped at both ends of the list. A move starts a coroutine that
 * scales the old map down to 0.8 and the new one up to 1 over transitionDuration seconds while
 * sliding the scrollbar, and all input is ignored until it ends. The Enter action logs the name of
 * the selected map.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.InputSystem;

[System.Serializable]
public class MapContent
{
    public GameObject mapObject;
    public string mapName;
}
public class MapMenuScript : MonoBehaviour
{
    [SerializeField] private List<MapContent> mapContents = new List<MapContent>();
    [SerializeField] private float transitionDuration = 0.5f;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private Scrollbar Scrollbar;

    private int currentMapIndex = 0;
    /// <summary>
    /// The map being left during a transition; the coroutine shrinks it and starts the scrollbar
    /// from its position.
    /// </summary>
    private int previousMapIndex = 0;
    private InputAction scrollAction;
    private InputAction selectAction;

    private float scrollValue;
    /// <summary>
    /// Blocks Update, so a held direction moves at most one map per transition.
    /// </summary>
    private bool isTransitioning = false;

    void Start()
    {
        // Replaces any Inspector value with the ScrollRect on this object.
        scrollRect = GetComponent<ScrollRect>();

        scrollAction = InputSystem.actions.FindAction("Navigate");
        selectAction = InputSystem.actions.FindAction("Enter");

        InitializeMapScales();
    }

    void Update()
    {
        // While a transition runs, both navigation and Enter are ignored.
        if (isTransitioning) return;

        if (selectAction.WasPressedThisFrame())
        {
            StartSomethings();
        }

        scrollValue = scrollAction.ReadValue<Vector2>().x;
        
        // Any positive x, however small, counts as one step to the right; the size of the value
        // does not matter.
        if (scrollValue > 0) 
        {
            previousMapIndex = currentMapIndex;
            currentMapIndex++;

            if(currentMapIndex >= mapContents.Count)
            {
                // At the last map the index is clamped back, both indices match, and no transition
                // starts.
                currentMapIndex = mapContents.Count - 1;
            }

            if(previousMapIndex != currentMapIndex)
            {
                StartCoroutine(TransitionMaps());
            }
        }
        else if (scrollValue < 0)
        {
            previousMapIndex = currentMapIndex;
            currentMapIndex--;

            if(currentMapIndex < 0)
            {
                currentMapIndex = 0;
            }

            if(previousMapIndex != currentMapIndex)
            {
                StartCoroutine(TransitionMaps());
            }
        }
    }

    private void InitializeMapScales()
    {
        for (int i = 0; i < mapContents.Count; i++)
        {
            if (mapContents[i].mapObject != null)
            {
                if (i == currentMapIndex)
                {
                    mapContents[i].mapObject.transform.localScale = Vector3.one;
                }
                else
                {
                    // 0.8 is the scale for unselected maps; TransitionMaps uses the same value.
                    mapContents[i].mapObject.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                }
            }
        }
    }

    private IEnumerator TransitionMaps()
    {
        isTransitioning = true;
        float elapsedTime = 0f;

        while (elapsedTime < transitionDuration)
        {
            elapsedTime += Time.deltaTime;
            float t = Mathf.Clamp01(elapsedTime / transitionDuration);

            if (mapContents[previousMapIndex].mapObject != null)
            {
                // Lerping from the current scale each frame, instead of from a fixed start, makes
                // the change fast at first and slow near the end. The values set after the loop
                // make the final result exact.
                Vector3 startScaleOld = mapContents[previousMapIndex].mapObject.transform.localScale;
                mapContents[previousMapIndex].mapObject.transform.localScale = 
                    Vector3.Lerp(startScaleOld, new Vector3(0.8f, 0.8f, 0.8f), t);
            }

            if (mapContents[currentMapIndex].mapObject != null)
            {
                Vector3 startScaleNew = mapContents[currentMapIndex].mapObject.transform.localScale;
                mapContents[currentMapIndex].mapObject.transform.localScale = 
                    Vector3.Lerp(startScaleNew, Vector3.one, t);
            }
            UpdateScrollbarValue(t);

            yield return null;
        }

        // Snaps both maps to their end scales, because the lerp on the last frame may stop short.
        if (mapContents[previousMapIndex].mapObject != null)
        {
            mapContents[previousMapIndex].mapObject.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        }
        if (mapContents[currentMapIndex].mapObject != null)
        {
            mapContents[currentMapIndex].mapObject.transform.localScale = Vector3.one;
        }
        UpdateScrollbarValue(1f);

        // Cleared last, so Update stays blocked until the scales and the scrollbar are final.
        isTransitioning = false;
    }

    void UpdateScrollbarValue(float progress)
    {
        if (Scrollbar != null && mapContents.Count > 0)
        {
            // Maps an index into 0..1: with 5 maps, index 2 gives 2/4 = 0.5.
            float targetValue = (float)currentMapIndex / (mapContents.Count - 1);
            // Moves from the old map's position to the new one's: going from index 1 to index 2 of
            // 5 maps, a progress of 0.5 gives 0.375.
            float currentValue = Mathf.Lerp((float)previousMapIndex / (mapContents.Count - 1), targetValue, progress);
            Scrollbar.value = currentValue;
        }
    }

    void StartSomethings()
    {
        Debug.Log("StartSomethings called");
        Debug.Log($"Selected Map: {mapContents[currentMapIndex].mapName}");
    }
}
