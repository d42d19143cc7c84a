/*
 * Checks achievements from start to finish: how objectives count, the end-of-level reset and
 * validation, saving to and loading from Achievements.json, the cards on the end screen and in the
 * achievements menu, skins unlocked by validated achievements, and the reward screen after a
 * finished time trial. Small helpers build achievements, a manager woken with a given list, and
 * card prefabs. FinishTimeTrial drives a real solo race, so the end screen code runs as it does in
 * play. The expected tuples in the asserts record the rules each part keeps.
 */
using System.IO;
using System.Linq;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Jobs A1-A6: achievements, their menu, skins and the reward screen.</summary>
public class AchievementTests : GameTest
{
    /// <summary>
    /// The id is passed to MakeAchievement twice, and the card tests read it back as the title. The
    /// current argument presets progress, but a manager that wakes with no save file resets it (see
    /// A2), so tests that need progress set it after Manager returns.
    /// </summary>
    static Achievement Ach(string id, int required, bool inverted = false, bool perLevel = false, int current = 0)
    {
        Achievement a = KartScenes.MakeAchievement(id, id, required);
        a.objective.isInverted = inverted;
        a.objective.isResetAtEndOfLevel = perLevel;
        a.objective.currentAmount = current;
        return a;
    }

    // The menu's manager, woken once its fields are set.
    static AchievementManager Manager(params Achievement[] achievements)
    {
        GameObject go = new GameObject("AchievementManager");
        // The object stays inactive while the component is added and its list is set, so the
        // manager's wake code runs only at SetActive(true), with the list already in place.
        // Instance is read after that, so it is the manager just woken.
        go.SetActive(false);
        go.AddComponent<AchievementManager>().Set("achievements", achievements.ToList());
        go.SetActive(true);
        return AchievementManager.Instance;
    }

    // A card prefab: Title, Description/CompletionBar, Completed.
    static GameObject Card(string name)
    {
        GameObject card = Host.MakePrefab(name);
        card.AddComponent<Image>();
        card.AddComponent<Button>();
        // isOnEndMenu starts true so that A3 can check that ShowAchievements clears it.
        card.AddComponent<OnHoverAchievement>().isOnEndMenu = true;
        card.Child("Title", typeof(TextMeshProUGUI));
        card.Child("Description", typeof(TextMeshProUGUI)).Child("CompletionBar", typeof(Image));
        // Completed starts inactive, so an active Completed on a shown card proves the end screen
        // turned it on.
        card.Child("Completed").SetActive(false);
        return card;
    }

    /// <summary>
    /// Find returns null for a missing path, so a wrong path fails with a NullReferenceException
    /// rather than a failed assertion.
    /// </summary>
    static string Text(Transform t, string path) => t.Find(path).GetComponent<TMP_Text>().text;
    /// <summary>
    /// Each call makes a new 1x1 texture, so Assert.Same can tell which instance ended up applied.
    /// </summary>
    static Texture2D Tex() => new Texture2D(1, 1, TextureFormat.RGBA32, false);
    /// <summary>
    /// dataPath comes from GameTest; A3 reads this file and A4 writes it before the menu loads.
    /// </summary>
    string SaveFile => Path.Combine(dataPath, "Save", "Achievements.json");

    // Drives the solo time trial from the countdown to the end screen.
    static EndOfLevelScreen FinishTimeTrial()
    {
        Program.PlayCountdown();
        CarData car = Object.FindAnyObjectByType<CarData>();
        Host.SetAction("Move", new Vector2(0, 1));
        // Holds forward for at most 900 frames and stops as soon as the car finishes. The assert
        // below tells a real finish apart from running out of frames.
        for (int frame = 0; frame < 900 && !car.haveFinishedLevel; frame++)
            Host.Step();
        Host.SetAction("Move", Vector2.zero);
        Assert.True(car.haveFinishedLevel);
        // One more step after finishing, so the EndOfLevelScreen looked up next already exists.
        Host.Step();
        return Object.FindAnyObjectByType<EndOfLevelScreen>();
    }

    [Fact]
    public void A1_ObjectivesCountUpAndTimeObjectivesTick()
    {
        // CollectSeconds needs 100 and CollectMinute 1. Drift needs 2. GoOffRoad is inverted with
        // a limit of 1. NoScratchOnRace is set by hand.
        Achievement seconds = Ach("CollectSeconds", 100), minute = Ach("CollectMinute", 1), drift = Ach("Drift", 2), offRoad = Ach("GoOffRoad", 1, inverted: true), clean = Ach("NoScratchOnRace", 1);
        var manager = Manager(seconds, minute, drift, offRoad, clean);

        // About 61 seconds go by, and the asserts expect 61 on CollectSeconds and 1 on
        // CollectMinute.
        Host.Run(61f, 0.3f);
        // Three increments each. Drift stops at its required 2 and is completed. The inverted
        // GoOffRoad reaches 3, over its limit of 1, so it is not completed.
        for (int i = 0; i < 3; i++)
        {
            manager.IncrementAchievementObjective("Drift");
            manager.IncrementAchievementObjective("GoOffRoad");
        }
        // An id that is not in the list is ignored, with no exception.
        manager.IncrementAchievementObjective("Unknown");
        manager.IncrementAchievementObjectiveManually("NoScratchOnRace", 5);

        Assert.Equal((61, 1, 5), (seconds.objective.currentAmount, minute.objective.currentAmount, clean.objective.currentAmount));
        Assert.Equal((2, true), (drift.objective.currentAmount, drift.objective.isCompleted()));
        Assert.Equal((3, false), (offRoad.objective.currentAmount, offRoad.objective.isCompleted()));
        // Only minute, drift and clean are completed: seconds is at 61 of 100 and the inverted
        // offRoad went over its limit.
        Assert.Equal(new[] { minute, drift, clean }, manager.GetCompletedAchievements());
    }

    [Fact]
    public void A1_NewSceneCopyClearsPerLevelProgressOnly()
    {
        Achievement perLevel = Ach("Level", 1, inverted: true, perLevel: true), kept = Ach("Kept", 1);
        var manager = Manager(perLevel, kept);
        // Progress and validation are set after waking, because waking without a save file would
        // reset them.
        perLevel.objective.currentAmount = 1;
        perLevel.isValidated = true;
        kept.objective.currentAmount = 1;

        // Loading a scene clears the per-level achievement but not the other one.
        SceneManager.LoadScene(KartScenes.Menu);

        // The progress goes, the validation earned in an earlier level stays, even after a level that misses it.
        Assert.Equal((0, true), (perLevel.objective.currentAmount, perLevel.isValidated));
        Assert.Equal(1, kept.objective.currentAmount);
        perLevel.objective.currentAmount = 2;
        // At 2 the inverted per-level objective is over its limit, yet the earlier validation is
        // kept.
        manager.EndOfLevelReset();
        Assert.Equal((0, true), (perLevel.objective.currentAmount, perLevel.isValidated));
    }

    [Fact]
    public void A2_AchievementsJsonRoundTripsAndStartFromZeroWithoutIt()
    {
        // A preset 2 of 3 with validation, which the first manager is expected to drop since no
        // save file exists yet.
        Achievement stale = Ach("Drift", 3, current: 2);
        stale.isValidated = true;
        var first = Manager(stale, Ach("Lap", 2));
        Assert.Equal((0, false), (stale.objective.currentAmount, stale.isValidated));
        for (int i = 0; i < 3; i++)
            first.IncrementAchievementObjective("Drift");
        first.IncrementAchievementObjective("Lap");
        // Drift is complete at 3 of 3, so the reset validates it and saves. The second manager
        // reads that save back.
        first.EndOfLevelReset();
        Object.Destroy(first.gameObject);
        // Destroy takes effect at the end of the frame, so this step removes the first manager
        // before the second one wakes.
        Host.Step();

        // Required is set to 9 and the description is set here, so the asserts can show that the
        // saved required amount (3) replaces the asset's value while the asset's description
        // stays.
        Achievement drift = Ach("Drift", 9);
        drift.description = "asset text";
        var second = Manager(drift);

        Assert.True(drift.isValidated);
        Assert.Equal((3, 3, "asset text"), (drift.objective.currentAmount, drift.objective.requiredAmount, drift.description));
        // Lap comes only from the save file, yet it counts: 2 achievements, though this manager
        // was given only Drift.
        Assert.Equal(2, second.GetAchievementCount());
        Assert.Equal(1, second.GetAchievementValidatedCount());
        // A validated achievement is no longer listed as completed.
        Assert.Empty(second.GetCompletedAchievements());
    }

    [Fact]
    public void A3_EndOfLevelShowsMetAchievementsValidatesAndSavesThem()
    {
        Assert.True(Program.StartSolo("TimeTrial"));
        Transform cards = FinishTimeTrial().transform.Find("Achievements");

        // The time trial meets only the "Time trial" achievement, so exactly one card is shown.
        Transform card = Assert.Single(cards.Cast<Transform>());
        Assert.Equal("Time trial", Text(card, "Title"));
        // Cards on the end screen have their Button disabled.
        Assert.False(card.GetComponent<Button>().enabled);
        var saved = JsonUtility.FromJson<AchievementsWrapper>(File.ReadAllText(SaveFile));
        // The save keeps every achievement: the one met, validated at 1, and Drifter left at 0.
        Assert.Equal(new[] { ("Time trial", 1, true), ("Drifter", 0, false) }, saved.m_achievements.Select(a => (a.achievementId, a.objective.currentAmount, a.isValidated)));
    }

    [Fact]
    public void A3_EndCardsCascadeAndChainTheirNavigation()
    {
        // Required 0 is met at once, so A, B and C get cards. Unmet, at 0 of 1, gets none.
        var manager = Manager(Ach("A", 0), Ach("B", 0), Ach("C", 0), Ach("Unmet", 1));
        GameObject screen = new GameObject("EndMenu");
        // Continue is the first child of the screen, so the cards start at index 1, hence Skip(1).
        Selectable next = screen.Child("Continue", new Vector3(300, 0, 0), typeof(Button)).GetComponent<Button>();

        manager.ShowAchievements(Card("Card"), screen.transform);

        var cards = screen.transform.Cast<Transform>().Skip(1).ToArray();
        Selectable[] buttons = cards.Select(c => c.GetComponent<Button>()).ToArray();
        Assert.Equal(new[] { "A", "B", "C" }, cards.Select(c => Text(c, "Title")));
        // The cards cascade, and the third sits at (100, -100).
        Assert.Equal(new Vector3(100, -100, 0), cards[2].localPosition);
        Assert.True(cards.All(c => c.Find("Completed").gameObject.activeSelf && !c.GetComponent<OnHoverAchievement>().isOnEndMenu));
        // The first card has nothing on its left and goes right to the second. The second goes up
        // to the first and down to the third. The last card goes right and down to Continue.
        Assert.Equal(new[] { null, buttons[1], buttons[0], buttons[2], next, next }, new[] { buttons[0].FindSelectableOnLeft(), buttons[0].FindSelectableOnRight(),
            buttons[1].FindSelectableOnUp(), buttons[1].FindSelectableOnDown(), buttons[2].FindSelectableOnRight(), buttons[2].FindSelectableOnDown() });
    }

    /// <summary>
    /// Columns: per-level, inverted, required, current, then the expected amount and validation. A
    /// per-level normal objective at 1 of 2 resets to 0. An inverted one at 1, under its limit of
    /// 2, keeps 1 and is validated. An objective that is not per-level keeps its amount and is
    /// validated only when met (2 of 2).
    /// </summary>
    [Theory]
    [InlineData(true, false, 2, 1, 0, false)]
    [InlineData(true, true, 2, 1, 1, true)]
    [InlineData(true, false, 2, 2, 2, false)] // met per-level non-inverted: left as is
    [InlineData(false, false, 2, 2, 2, true)]
    [InlineData(false, false, 2, 1, 1, false)]
    public void A3_EndOfLevelResetRules(bool perLevel, bool inverted, int required, int current, int expectedAmount, bool expectedValidated)
    {
        Achievement a = Ach("X", required, inverted, perLevel);
        var manager = Manager(a);
        // Set after waking, since waking with no save file resets progress.
        a.objective.currentAmount = current;

        manager.EndOfLevelReset();

        Assert.Equal((expectedAmount, expectedValidated), (a.objective.currentAmount, a.isValidated));
    }

    [Fact]
    public void A4_MenuLaysOutCardsCountsValidatedAndLinksNavigation()
    {
        Achievement validated = Ach("Won", 1), part = Ach("Part", 5), none = Ach("None", 4);
        Directory.CreateDirectory(Path.Combine(dataPath, "Save"));
        // Won is saved validated, Part at 2 of 5. None is at 4 of 4 but has no isValidated, so it
        // loads unvalidated.
        File.WriteAllText(SaveFile, """{"m_achievements":[{"achievementId":"Won","objective":{"requiredAmount":1,"currentAmount":1},"isValidated":true},"""
            + """{"achievementId":"Part","objective":{"requiredAmount":5,"currentAmount":2}},{"achievementId":"None","objective":{"requiredAmount":4,"currentAmount":4}}]}""");
        // The builder runs when the scene loads and creates the child paths that the menu code
        // finds by name.
        Host.RegisterScene("Achievements", () =>
        {
            new GameObject("AchievementManager", typeof(AchievementManager)).GetComponent<AchievementManager>()
                .Set("achievements", new[] { validated, part, none }.ToList())
                .Set("achievementUI", Card("Card")).Set("achievementUIValidated", Card("CardValidated"));
            GameObject menu = new GameObject("AchievementsMenu", typeof(SetMenuAchievements));
            GameObject list = menu.Child("Achievements");
            list.Child("Viewport").Child("Content", typeof(RectTransform));
            list.Child("Scrollbar Vertical", typeof(Scrollbar));
            GameObject completion = menu.Child("Completion"), trophy = completion.Child("TropheeImage");
            trophy.Child("CompletionText", typeof(TextMeshProUGUI));
            trophy.Child("TotalText", typeof(TextMeshProUGUI));
            completion.Child("CompletionBar", typeof(Image));
            menu.Child("BackButton", typeof(Button));
        });
        SceneManager.LoadScene("Achievements");
        Host.Step();

        Transform menu = GameObject.Find("AchievementsMenu").transform, content = menu.Find("Achievements/Viewport/Content");
        // Read together, the two texts give 1/3: one validated out of three.
        Assert.Equal("1/3", Text(menu, "Completion/TropheeImage/CompletionText") + Text(menu, "Completion/TropheeImage/TotalText"));
        // The bar fills to the same ratio: 1 of 3.
        Assert.Equal(1f / 3f, menu.Find("Completion/CompletionBar").GetComponent<Image>().fillAmount, 4);
        Assert.Equal(598.75f, content.GetComponent<RectTransform>().sizeDelta.y, 3);
        var cards = content.Cast<Transform>().ToArray();
        // Only the validated card uses the achievementUIValidated prefab. None, met at 4 of 4 but
        // not validated, gets the plain card.
        Assert.Equal(new[] { "CardValidated(Clone)", "Card(Clone)", "Card(Clone)" }, cards.Select(c => c.name));
        // Two columns at x 0 and 100. Rows are 200 apart, starting at -200, so the third card
        // starts a new row.
        Assert.Equal(new[] { new Vector3(0, -200, 0), new Vector3(100, -200, 0), new Vector3(0, -400, 0) }, cards.Select(c => c.localPosition));
        Assert.Equal("Part 2/5", Text(cards[1], "Description"));
        // Part at 2 of 5 fills its bar to 0.4.
        Assert.Equal(0.4f, cards[1].Find("Description/CompletionBar").GetComponent<Image>().fillAmount, 4);

        Selectable[] b = cards.Select(c => c.GetComponent<Button>()).ToArray();
        Selectable scrollbar = menu.Find("Achievements/Scrollbar Vertical").GetComponent<Scrollbar>(), back = menu.Find("BackButton").GetComponent<Button>();
        // Cards link right and down inside the grid. The right column and the last row lead out:
        // right to the scrollbar and down to Back. The first card has nothing above it.
        Assert.Equal(new[] { b[1], b[2], null, b[0], scrollbar, back, b[0], scrollbar, back }, new[] { b[0].FindSelectableOnRight(), b[0].FindSelectableOnDown(),
            b[1].FindSelectableOnUp(), b[1].FindSelectableOnLeft(), b[1].FindSelectableOnRight(), b[1].FindSelectableOnDown(),
            b[2].FindSelectableOnUp(), b[2].FindSelectableOnRight(), b[2].FindSelectableOnDown() });
    }

    [Fact]
    public void A4_HoveredOrSelectedCardDrawsOnTopAndOthersGoBack()
    {
        // The EventSystem makes EventSystem.current available for the selection below.
        GameObject content = new GameObject("Content", typeof(EventSystem));
        GameObject card = Card("Card");
        var cards = Enumerable.Range(0, 3).Select(_ => Object.Instantiate(card, content.transform).GetComponent<OnHoverAchievement>()).ToArray();
        // One step so the cards run their start code before any hover.
        Host.Step();

        cards[0].PointerEnter();
        // The hovered card moves to the last sibling index, so it draws over the other two.
        Assert.Equal(2, cards[0].transform.GetSiblingIndex());
        EventSystem.current.SetSelectedGameObject(cards[1].gameObject);

        // Selecting card 1 moves it to the top (2), and card 0 goes back to 0. The order is 0, 2,
        // 1.
        Assert.Equal(new[] { 0, 2, 1 }, cards.Select(c => c.transform.GetSiblingIndex()));
    }

    [Fact]
    public void A5_SkinButtonUnlocksOnceItsAchievementIsValidated()
    {
        Achievement gold = Ach("Gold", 1);
        var manager = Manager(gold);
        Texture2D texture = Tex();
        GameObject button = new GameObject("SkinButton");
        // The button is inactive while its fields are set, as in Manager. The field name
        // unlockedTexure is written as the component declares it.
        button.SetActive(false);
        Button skin = button.AddComponent<Button>();
        RawImage image = button.Child("Skin", typeof(RawImage)).GetComponent<RawImage>();
        button.AddComponent<SkinLockedBehavior>().Set("unlockedTexure", texture).Set("achievementToUnlock", gold).Set("index", 2);
        button.SetActive(true);

        Host.Run(0.1f);
        // A click fails while the skin is locked. The achievement records that it locks a skin and
        // that skin's index, 2.
        Assert.False(Host.Click(skin));
        Assert.Equal((true, 2), (gold.doLockSkin, gold.skinLockedByMeIndex));

        manager.IncrementAchievementObjective("Gold");
        Host.Step();
        // Completed but not yet validated keeps the button uninteractable.
        Assert.False(skin.interactable);
        // The reset validates Gold, and after a step the click works and puts the unlocked texture
        // on the image.
        manager.EndOfLevelReset();
        Host.Step();

        Assert.True(Host.Click(skin));
        Assert.Same(texture, image.texture);
    }

    [Fact]
    public void A5_ChosenSkinTextureGoesOnEveryPartOfTheSpawnedCar()
    {
        Texture2D gold = Tex();
        // Two skin textures; index 1 is the one checked for.
        KartScenes.CarPrefab.GetComponent<SetSkin>().Set("skinTex", new[] { Tex(), gold });
        SceneManager.LoadScene(KartScenes.Menu);
        Host.Step();
        // Player 0 picks skin 1 in the menu before the race starts.
        LobbyManager.Instance.playerSkin[0] = 1;

        Assert.True(Program.StartSolo("TimeTrial"));
        Host.Step();

        var parts = Object.FindAnyObjectByType<CarData>().GetComponentsInChildren<Renderer>();
        // All five renderers of the spawned car carry the chosen texture in their _Texture slot.
        Assert.Equal(5, parts.Length);
        Assert.All(parts, r => Assert.Same(gold, r.material.GetTexture("_Texture")));
    }

    [Fact]
    public void A6_LeavingTheEndScreenShowsTheUnlockedSkinThenReturnsToTheMenu()
    {
        // Registered so that LoadMainMenuAfterAchievement has a scene to load.
        Host.RegisterScene("V3 Main Menu", KartScenes.MakeMainMenu);
        Texture2D gold = Tex();
        GameObject reward = Host.MakePrefab("RewardMenu");
        // Entry 1 holds the gold texture and the name Gold, matching the skin index set on the
        // achievement below.
        reward.AddComponent<SkinsData>().Set("skinData", new[] { new SkinNameAndTexture { m_name = "Red" }, new SkinNameAndTexture { m_name = "Gold", m_texture = gold } }.ToList());
        reward.Child("SkinPreview").Child("RawImage", typeof(RawImage));
        reward.Child("RewardName", typeof(TextMeshProUGUI));
        Assert.True(Program.StartSolo("TimeTrial"));
        AchievementManager.Instance.Set("RewardMenu", reward);
        // The time trial's single achievement is tied to skin 1, so finishing the race has a
        // reward to show.
        AchievementManager.Instance.GetCompletedAchievements().Single().SetSkinLockedByMeIndex(1);

        EndOfLevelScreen screen = FinishTimeTrial();
        Button next = screen.transform.Find("Wait/Buttons/Continue").GetComponent<Button>();
        // The listener makes clicking Continue call LoadTitleScene with the menu scene.
        next.onClick.AddListener(() => screen.LoadTitleScene(KartScenes.Menu));
        Assert.True(Host.Click(next));
        Host.Run(0.1f);

        // With a reward pending, the game goes to the map scene rather than the menu and shows the
        // reward menu there. needToShowReward is cleared once it is shown.
        Assert.Equal(KartScenes.Map, SceneManager.GetActiveScene().name);
        Transform shown = GameObject.Find("RewardMenu(Clone)").transform;
        Assert.Same(gold, shown.Find("SkinPreview/RawImage").GetComponent<RawImage>().texture);
        Assert.Equal("Gold", Text(shown, "RewardName"));
        Assert.False(AchievementManager.Instance.needToShowReward);

        shown.GetComponent<SkinsData>().LoadMainMenuAfterAchievement();
        Host.Run(0.1f);

        // The reward menu then leads to the main menu, and the game mode chosen for the race is
        // kept.
        Assert.Equal(("V3 Main Menu", "TimeTrial"), (SceneManager.GetActiveScene().name, GamemodeManager.Instance.modeName));
    }
}
