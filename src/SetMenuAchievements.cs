/*
 * Fills the achievements menu once at Start: AchievementManager.Instance lays out one card per
 * achievement in the scroll content, the counter text and bar show validated over total, then each
 * card gets explicit controller navigation for a two-column grid.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SetMenuAchievements : MonoBehaviour
{
    [SerializeField]
    private float xOffset = 100;
    [SerializeField]
    private float yOffset = 200;
    [SerializeField]
    private float firstYPos = -200f;
    [SerializeField]
    private float firstXPos;

    private void Start()
    {
        ActualiseAchievementsMenu();
    }

    private void Update()
    {
        
    }

    private void ActualiseAchievementsMenu()
    {
        AchievementManager.Instance.InitAchievementMenu(transform.Find("Achievements").Find("Viewport").Find("Content").gameObject, xOffset, yOffset, firstXPos, firstYPos);

        transform.Find("Completion").Find("TropheeImage").Find("CompletionText").GetComponent<TMP_Text>().text = AchievementManager.Instance.GetAchievementValidatedCount().ToString();
        transform.Find("Completion").Find("TropheeImage").Find("TotalText").GetComponent<TMP_Text>().text = "/" + AchievementManager.Instance.GetAchievementCount().ToString();
        // The float cast comes before dividing, so 3 validated out of 12 gives 0.25 rather than
        // integer 0.
        transform.Find("Completion").Find("CompletionBar").GetComponent<Image>().fillAmount = (float)AchievementManager.Instance.GetAchievementValidatedCount() / AchievementManager.Instance.GetAchievementCount();

        Transform _achievementList = transform.Find("Achievements").Find("Viewport").Find("Content");

        // Children are read in creation order, so index parity matches the columns
        // InitAchievementMenu alternates: even indices on the left, odd on the right.
        for (int i = 0; i < _achievementList.childCount; i++)
        {
            Transform item = _achievementList.GetChild(i);
            Navigation nav = new Navigation();
            nav.mode = Navigation.Mode.Explicit;

            if (i > 0 && i % 2 == 1)
            {
                nav.selectOnLeft = _achievementList.GetChild(i - 1).GetComponent<Button>();
            }
            // Only a left-column card with a successor links right to its neighbour; every other
            // card, including a lone last card, goes right to the vertical scrollbar.
            if (i < _achievementList.childCount - 1 && i % 2 == 0)
            {
                nav.selectOnRight = _achievementList.GetChild(i + 1).GetComponent<Button>();
            }
            else
            {
                nav.selectOnRight = transform.Find("Achievements").Find("Scrollbar Vertical").GetComponent<Scrollbar>();
            }
            if (i >= 2)
            {
                nav.selectOnUp = _achievementList.GetChild(i - 2).GetComponent<Button>();
            }
            // Down jumps two to the card below in the same column; the last two cards drop to
            // BackButton instead.
            if (i < _achievementList.childCount - 2)
            {
                nav.selectOnDown = _achievementList.GetChild(i + 2).GetComponent<Button>();
            }
            else
            {
                nav.selectOnDown = transform.Find("BackButton").GetComponent<Button>();
            }

            item.GetComponent<Button>().navigation = nav;
        }

    }
}
