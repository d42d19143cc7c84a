using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


// A class to store an objectif needed for an achievements and keep track of the progress
[System.Serializable]
public class Achievement_Objectives
{
    public string objectiveID;
    public bool isInverted; // to checkif the progress need to be lower or higher than the requirement
    public bool isResetAtEndOfLevel; // To check if the progress gotta be reset at the end of a level or not (ex : player health during the level shoudnt be saved)
    public int requiredAmount;
    public int currentAmount;

    // Check if the objective has been passed or not
    public bool isCompleted()
    {
        // Inverted objectives start completed at 0 and stay so until the amount passes the
        // requirement, e.g. required 3: 0 to 3 pass, 4 fails.
        if(isInverted) return currentAmount <= requiredAmount;
        else return currentAmount >= requiredAmount;
    }

    // Increment the progress
    public void IncrementCurrentAmount()
    {
        // Inverted progress is never capped, since climbing past the requirement is how it fails;
        // normal progress stops at requiredAmount.
        if (isInverted)
        {
            currentAmount++;
        }
        else if(!isCompleted()) // To avoid passing 100%
        {
            currentAmount++;
        }
    }
}

// A class so the achievements can be loaded and saved
public class AchievementsWrapper
{
    /// <summary>
    /// Root object handed to JsonUtility; this list is the whole save file.
    /// </summary>
    public List<AchievementData> m_achievements = new List<AchievementData>();
}

// Store all the relevent data about an achievements (can be modified to store the date of a completion for example)
[System.Serializable]  
public class AchievementData
{
    public string achievementId;
    public string achievementName;
    public string description;
    public Achievement_Objectives objective;
    public bool isValidated;
}

/// <summary>
/// Single instance kept across scenes; progress is written straight into the Achievement objects in
/// the list.
/// </summary>
public class AchievementManager : MonoBehaviour
{
    [SerializeField]
    private List<Achievement> achievements = new List<Achievement>(); // All the achievements in the game

    private List<GameObject> achievementsPreview = new List<GameObject>(); // To preview what the player have :
    [SerializeField]
    private GameObject achievementUI; // Not validated
    [SerializeField]
    private GameObject achievementUIValidated; // VAlidated

    private Color baseColor;

    // Timers to count the time spent on X part of the game
    private float timerMinute; 
    private float timerSeconds;

    // The manager
    public static AchievementManager Instance;

    //UI for unlocking a skin
    [SerializeField]
    private GameObject RewardMenu;
    public bool needToShowReward = false;
    private int skinIndex;

    private void Awake()
    {
        if (Instance == null) // To have only one manager at a time
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            LoadAchievements();
        }
        else
        {
            Destroy(gameObject);
        }

        // Runs for a duplicate too, so every scene that brings a new copy clears per-level
        // progress on the surviving instance.
        Instance.Init();
    }

    // Reset the progress wichone doesnt need to be saved
    public void Init()
    {
        foreach (Achievement achievement in achievements)
        {
            // Clearing a per-level objective keeps its validation: an earned achievement stays
            // earned.
            if (achievement.objective.isResetAtEndOfLevel && achievement.objective.currentAmount > 0 )
            {
                achievement.objective.currentAmount = 0;
            }
        }
    }

    private void Start()
    {
        
    }

    private void Update()
    {
        // Two separate accumulators; subtracting instead of zeroing keeps the overflow, e.g. 1.3 s
        // leaves 0.3 s. At most one increment per timer per frame.
        timerMinute += Time.deltaTime;
        timerSeconds += Time.deltaTime;

        // Update the timers
        if (timerMinute >= 60)
        {
            timerMinute -= 60;
            IncrementAchievementObjective("CollectMinute");
        }
        if(timerSeconds >= 1)
        {
            timerSeconds -= 1;
            IncrementAchievementObjective("CollectSeconds");
        }
    }

    // To reset only the achivements of the game and not the skin unlocked for example
    public void ResetAchievements()
    {
        foreach (Achievement achievement in achievements)
        {
            achievement.objective.currentAmount = 0;
            achievement.isValidated = false;
        }

        Update();
    }

    // Update the objectif based on an objective ID (ex : "Collect" to increment an achievement where the player need to collect 5 X)
    public void IncrementAchievementObjective(string objectiveID)
    {
        // Every achievement sharing the ID advances; an unknown ID changes nothing.
        foreach(Achievement achievement in achievements)
        {
            if(achievement.objective.objectiveID == objectiveID)
            {
                achievement.objective.IncrementCurrentAmount();
            }
        }
    }

    // To update an objective manually (update the progress and not just saying that +1 progress)
    public void IncrementAchievementObjectiveManually(string objectiveID, int newCurrentValue)
    {
        // Sets the amount as given, with no cap and no change to isValidated; every matching
        // achievement gets the same value.
        foreach (Achievement achievement in achievements)
        {
            if (achievement.objective.objectiveID == objectiveID)
            {
                achievement.objective.currentAmount = newCurrentValue;
            }
        }
    }

    // Reset the progress of all achievements at the end of the level in the game and save them (the end of the level is in the end menu)
    public void EndOfLevelReset()
    {
        foreach (Achievement achievement in achievements)
        {
            // A per-level objective that is not met loses its progress, but not a validation
            // earned in an earlier level. Met inverted ones are validated here, since they only
            // count once the level is over. A met non-inverted per-level objective is left as is.
            if(achievement.objective.isResetAtEndOfLevel)
            {
                if(!achievement.objective.isCompleted())
                {
                    achievement.objective.currentAmount = 0;
                }
                else if(achievement.objective.isInverted)
                {
                    achievement.isValidated = true;
                }
            }
            else if (achievement.objective.isCompleted() && !achievement.isValidated)
            {
                achievement.isValidated = true;
            }
        }

        // Saved after validation so the file holds the new flags.
        SaveAchievements();
    }

    
    // Get the list of achievements wich can be validated
    public List<Achievement> GetCompletedAchievements()
    {
        // Completed but not yet validated. EndOfLevelReset validates most of these, so the end
        // menu must read this list before calling it.
        List<Achievement> completed = new List<Achievement>();

        foreach (Achievement achievement in achievements)
        {
            if (achievement.objective.isCompleted() && !achievement.isValidated)
            {
                completed.Add(achievement);
            }
        }

        return completed;
    }

    public void SaveAchievements()
    {
        AchievementsWrapper wrapper = Wrap(achievements);

        // The save is a "Save" folder under persistentDataPath, created on first save; the whole
        // file is overwritten each time.
        string directoryPath = Path.Combine(Application.persistentDataPath, "Save");
        if (!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        string path = Path.Combine(directoryPath, "Achievements.json");
        string jsonData = JsonUtility.ToJson(wrapper); 

        File.WriteAllText(path, jsonData);
    }

    // Load the achievements at the start of the game and update the current progress to the achievemnts 
    public void LoadAchievements()
    {
        string path = Path.Combine(Path.Combine(Application.persistentDataPath, "Save"), "Achievements.json");

        // With no file every achievement starts from zero and unvalidated.
        if (!File.Exists(path))
        {
            Debug.Log("No save detected");
            ResetAchievements();
            return;
        }
            
        AchievementsWrapper wrapper = JsonUtility.FromJson<AchievementsWrapper>(File.ReadAllText(path));

        // Saved entries are matched to assets by achievementId; a match takes the saved objective
        // and flag but keeps the asset's name and description.
        foreach (Achievement loaded in Unwrap(wrapper))
        {
            bool found = false;

            foreach (Achievement existing in achievements)
            {
                if (existing.achievementId == loaded.achievementId)
                {
                    existing.isValidated = loaded.isValidated;
                    // The whole objective object is replaced, so requiredAmount, isInverted and
                    // isResetAtEndOfLevel come from the save, not the asset.
                    existing.objective = loaded.objective; 
                    found = true;
                    break;
                }
            }

            // A saved ID with no matching asset is added as a new runtime achievement, which has
            // no skin lock.
            if (!found)
            {
                achievements.Add(loaded);
            }
        }
    }

    // UnWrap an AchievementWrapper into a list of achievement
    public List<Achievement> Unwrap(AchievementsWrapper _wrapper)
    {
        List<Achievement> unwrapped = new List<Achievement>();

        foreach(AchievementData data in _wrapper.m_achievements)
        {
            // The objective is shared with the deserialized data, not copied.
            Achievement newAchievement = ScriptableObject.CreateInstance<Achievement>();
            newAchievement.achievementId = data.achievementId;
            newAchievement.achievementName = data.achievementName;
            newAchievement.description = data.description;
            newAchievement.objective = data.objective;
            newAchievement.isValidated = data.isValidated;

            unwrapped.Add(newAchievement);
        }

        return unwrapped;
    }

    // Wrap a list of achievement into an AchievementWrapper 
    public AchievementsWrapper Wrap(List<Achievement> _achievements)
    {
        AchievementsWrapper wrapper = new AchievementsWrapper();

        foreach (Achievement ach in _achievements)
        {
            AchievementData data = new AchievementData();
            data.achievementId = ach.achievementId;
            data.achievementName = ach.achievementName;
            data.description = ach.description;
            data.objective = ach.objective;
            data.isValidated = ach.isValidated;

            wrapper.m_achievements.Add(data);
        }

        return wrapper;
    }

    // To generate every achievement in the preview menu
    public void InitAchievementMenu(GameObject _contentZone, float xOffset, float yOffset, float firstX, float firstY)
    {
        // Two-column grid: even indexes at firstX, odd ones at firstX + xOffset, and yPos drops by
        // yOffset after every second item.
        float yPos = firstY;
        bool moveHorizontal = true;
        float xPos = firstX;

        foreach (Achievement achievement in achievements)
        {
            // Content height from the row count, e.g. 5 items, yOffset 200: (2 + 1 + 0.5) * 177.5
            // + 155 = 776.25. The value is the same on every pass.
            _contentZone.GetComponent<RectTransform>().sizeDelta = new Vector2(_contentZone.GetComponent<RectTransform>().sizeDelta.x, ((achievements.Count / 2 + achievements.Count % 2 + 0.5f) * ((yOffset + 155f) / 2)) + 155f);

            // Children are found by the names Title, Description and CompletionBar, so both
            // prefabs must keep them.
            GameObject newAchievement = achievement.isValidated ? Instantiate(achievementUIValidated, _contentZone.transform, false) : Instantiate(achievementUI, _contentZone.transform, false);
            newAchievement.transform.Find("Title").GetComponent<TMP_Text>().text = achievement.achievementName;
            newAchievement.transform.localPosition = new Vector3(xPos, yPos, 0);

            moveHorizontal = !moveHorizontal;
            if (!moveHorizontal)
            {
                xPos = firstX + xOffset;
            }
            else
            {
                xPos = firstX;
                yPos -= yOffset;
            }

            newAchievement.transform.Find("Description").GetComponent<TMP_Text>().text = achievement.description + " " + achievement.objective.currentAmount + "/" + achievement.objective.requiredAmount;
            // Fill is current over required, e.g. 3 of 5 gives 0.6.
            newAchievement.transform.Find("Description").Find("CompletionBar").GetComponent<Image>().fillAmount = ((float)achievement.objective.currentAmount) / ((float)achievement.objective.requiredAmount);
            achievementsPreview.Add(newAchievement);
        }
    }

    public int GetAchievementCount()
    {
        return achievements.Count;
    }

    public int GetAchievementValidatedCount()
    {
        int count = 0;
        foreach (Achievement achievement in achievements)
        {
            if (achievement.isValidated)
            {
                count++;
            }
        }
        return count;
    }

    //UI in the end menu
    public void ShowAchievements(GameObject achievementPrefab, Transform pos)
    {
        //POsition du prefab crée
        Vector3 spawnPos = Vector3.zero;
        
        // Only the list is cleared; objects from an earlier build are not destroyed here.
        achievementsPreview.Clear();

        // Spawn a prefab per achievemnt to validate
        foreach (Achievement achievement in AchievementManager.Instance.GetCompletedAchievements())
        {
            // Set the name and its description
            GameObject card = Instantiate(achievementPrefab, pos, false);
            card.transform.Find("Title").GetComponent<TMP_Text>().text = achievement.achievementName;
            card.transform.Find("Description").GetComponent<TMP_Text>().text = achievement.description;

            //Met en postion local de l'écran
            card.transform.localPosition += spawnPos;
            card.transform.GetComponent<Button>().enabled = false; //Je disable le bouton pour faire une animation de validation

            //If there is a completed in justthe end menu we activate it
            if (card.transform.Find("Completed") != null)
            {
                card.transform.Find("Completed").gameObject.SetActive(true);
            }

            //On fait un effet de déplacement
            spawnPos.x += 50;
            // Together with x, cards cascade 50 right and 50 down each, e.g. the third sits at
            // (100, -100) from pos.
            spawnPos.y -= 50;
            //Pour empecher le popup d'apparaitre
            card.GetComponent<OnHoverAchievement>().isOnEndMenu = false;

            //Need to show the reward menu if the achievement is with a locked skin
            if (achievement.doLockSkin)
            {
                // When several achievements unlock skins, the last one's index is the one
                // ShowReward uses.
                needToShowReward = true;
                skinIndex = achievement.skinLockedByMeIndex;
            }

            achievementsPreview.Add(card);
        }

        // Cards are chained in order: left and up go back, right and down go forward.
        for (int i = 0; i < achievementsPreview.Count; i++)
        {
            Navigation nav = new Navigation();
            nav.mode = Navigation.Mode.Explicit;

            if (i > 0)
            {
                nav.selectOnLeft = achievementsPreview[i - 1].GetComponent<Button>();
                nav.selectOnUp = achievementsPreview[i - 1].GetComponent<Button>();
            }
            if (i < achievementsPreview.Count - 1)
            {
                nav.selectOnRight = achievementsPreview[i + 1].GetComponent<Button>();
                nav.selectOnDown = achievementsPreview[i + 1].GetComponent<Button>();
            }
            else if(i == achievementsPreview.Count - 1)
            {
                // The last card's right and down lead to whatever Unity finds automatically to its
                // right.
                nav.selectOnRight = achievementsPreview[i].GetComponent<Button>().FindSelectableOnRight();
                nav.selectOnDown = achievementsPreview[i].GetComponent<Button>().FindSelectableOnRight();
            }

            achievementsPreview[i].GetComponent<Button>().navigation = nav;
        }
    }

    public void ShowReward()
    {
        Debug.Log("ShowReward");
        GameObject skinreward = Instantiate(RewardMenu);
        // Uses the index from the latest ShowAchievements; without a skin lock it keeps its
        // previous value, initially 0.
        skinreward.GetComponent<SkinsData>().LoadRewardPreview(skinIndex);
        // Cleared once the reward is shown; ShowAchievements sets it again.
        needToShowReward = false;
    }
}
