/*
 * Brings an achievement entry to the front by making it the last sibling, which is drawn on top.
 * It returns the entry to the index recorded at Start when the mouse leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OnHoverAchievement : MonoBehaviour, ISelectHandler
{
    [HideInInspector] public int siblingIndex;
    [HideInInspector] public bool isOnEndMenu;

    void Start()
    {
        siblingIndex = transform.GetSiblingIndex();
    }
    // Update is called once per frame
    void Update()
    {


    }

    /// <summary>
    /// On the end menu, all siblings are first restored and then this one is raised, so only one
    /// entry is lifted at a time. Every sibling must carry this component.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        if (isOnEndMenu)
        {
            SetSiblingsBack();
            PrioritiseMe();

        }


    }

    private void OnMouseEnter()
    {
        PrioritiseMe();
    }
    private void OnMouseExit()
    {
        transform.SetSiblingIndex(siblingIndex);
    }


    void PrioritiseMe()
    {
        transform.SetAsLastSibling();

    }


    void SetSiblingsBack()
    {
        for (int i = 0; i < transform.parent.childCount; i++)
        {
            Transform child = transform.parent.GetChild(i);
            child.SetSiblingIndex(child.GetComponent<OnHoverAchievement>().siblingIndex);

        }
    }

    public void PointerEnter()
    {
        PrioritiseMe();
    }

}
