/*
 * Runs survival mode end to end on a test map: the timer, the score and grade, damage from walls
 * and from leaving the map, and the end screen with best-score saving. The constructor registers
 * the menu and map builders, so each scene load in a test rebuilds them. The menu builder sets the
 * survival tuning on GamemodeManager: a 30 s limit, then +10 s, +2 speed and +1 acceleration per
 * lap. The map builder reads block, so a test sets block before Start. Drive, Find and Text hold
 * input, fetch components by path and read text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Jobs V1-V4 on KartScenes' map, with the survival objects the example lacks: the mode settings and
/// prefab (grade, gauge, score text) on GamemodeManager, a spline tracker on the track, the damage
/// screen, the survival end screen under "EndMenu" and, where a test asks, a block across the track.
/// </summary>
public class SurvivalTests : GameTest
{
    (string tag, float z)? block;
    /// <summary>
    /// These are fields so that tests can read the damage effect's state after the map builder
    /// hands both objects to ScreenDamageTest.
    /// </summary>
    readonly ScriptableRendererFeature damageFeature = ScriptableObject.CreateInstance<ScriptableRendererFeature>();
    readonly Material damageMaterial = new Material(Shader.Find("Kart/Damage"));

    public SurvivalTests()
    {
        Host.Reset();
        Host.RegisterScene(KartScenes.Menu, () =>
        {
            // The example menu gains survival settings, each written by private field name through
            // Set.
            KartScenes.MakeMainMenu();
            GameObject.Find("GamemodeManager").GetComponent<GamemodeManager>()
                .Set("survivalModePrefab", SurvivalModePrefab())
                .Set("survivalModeTimeLimit", 30f)
                .Set("survivalTimeIncrement", 10f)
                .Set("survivalSpeedIncrement", 2f)
                .Set("survivalAccelIncrement", 1f);
        });
        Host.RegisterScene(KartScenes.Map, MakeSurvivalMap);
        KartScenes.Register();
    }

    /// <summary>The mode prefab: grade images D..S with their animator, a gauge and the score text; bands every 20000 points.</summary>
    static GameObject SurvivalModePrefab()
    {
        GameObject mode = Host.MakePrefab("SurvivalMode");
        // The animator and the calculator share one object, so the grade triggers the tests read
        // come from this animator.
        GameObject grade = mode.Child("Grade", typeof(Animator), typeof(SurvivalScoreCalculator));
        // Five grade images are set, with thresholds every 20000. At the spawn's score of 10000
        // only D applies, and 45000 would pass C (20000) and B (40000) but not A (60000).
        grade.GetComponent<SurvivalScoreCalculator>()
            .Set("scoreUI", new[] { "D", "C", "B", "A", "S" }.Select(l => grade.Child(l, typeof(Image))).ToList())
            .Set("scoreAnimator", grade.GetComponent<Animator>())
            .Set("scoreToC", 20000f).Set("scoreToB", 40000f).Set("scoreToA", 60000f).Set("scoreToS", 80000f);
        // Tests find these two children as SurvivalMode(Clone)/Gauge and
        // SurvivalMode(Clone)/Score.
        mode.Child("Gauge", typeof(Image), typeof(GaugeSurvival));
        mode.Child("Score", typeof(TextMeshProUGUI), typeof(ScoreText));
        return mode;
    }

    void MakeSurvivalMap()
    {
        KartScenes.MakeMap();
        // The tracker on Track supplies car.m_mapAdvencementPercentage, which the survival score
        // is checked against.
        GameObject.Find("Track").AddComponent<PlayerClassementTest>();
        new GameObject("DamageScreen", typeof(ScreenDamageTest)).GetComponent<ScreenDamageTest>()
            .Set("fullScreenDamage", damageFeature).Set("material", damageMaterial);

        GameObject endMenu = GameObject.Find("EndMenu");
        EndOfLevelScreen timeTrialEnd = endMenu.GetComponent<EndOfLevelScreen>();
        // The survival end screen sits under EndMenu and borrows its rank sprites and achievement
        // preview prefab from the time-trial end screen there. Tests read it as
        // SurvivalEnd/Wait/....
        GameObject end = endMenu.Child("SurvivalEnd", typeof(EndOfLevelSurvival));
        GameObject wait = end.Child("Wait");
        wait.Child("Text_Score", typeof(TextMeshProUGUI)).Child("New_Record", typeof(Image));
        GameObject buttons = wait.Child("Buttons");
        buttons.Child("Continue", typeof(Image), typeof(Button));
        buttons.Child("Restart", typeof(Button));
        // The EventSystem backs the Button.Select and currentSelectedGameObject check in the
        // time-out test.
        new GameObject("EventSystem", typeof(EventSystem));
        // The limits run from high to low. A score of 10000 meets only 5000 and is checked as rank
        // C, while 37000 meets 30000 and is checked as B.
        end.GetComponent<EndOfLevelSurvival>()
            .Set("playerRankVisual", wait.Child("Rank", typeof(Image)))
            .Set("scoreRankStoZ", new List<float> { 100000, 50000, 30000, 5000 })
            .Set("rankImages", timeTrialEnd.Get<List<Sprite>>("rankImages"))
            .Set("achievementPreviewPrefab", timeTrialEnd.Get<GameObject>("achievementPreviewPrefab"))
            .Set("achievementPos", end.Child("Achievements").transform);

        // When block is set, a 20 by 4 by 1 box tagged Wall or OutMap is placed across the track
        // at depth z, 1 unit up.
        if (block is var (tag, z))
        {
            GameObject wall = new GameObject(tag, typeof(BoxCollider));
            wall.tag = tag;
            wall.transform.position = new Vector3(0, 1, z);
            wall.GetComponent<BoxCollider>().size = new Vector3(20, 4, 1);
        }
    }

    CarData Start(string mode = "Survival")
    {
        // StartSolo builds the map, including any block, and the single car is returned.
        Assert.True(Program.StartSolo(mode));
        return Object.FindAnyObjectByType<CarData>();
    }

    /// <summary>
    /// Drive holds the input and steps at most frames times, stopping early once until holds, and
    /// fails if it never does. The until callback runs on every frame, so side effects in it, as in
    /// V1, see each frame.
    /// </summary>
    static void Drive(CarData car, float forward, System.Func<bool> until, int frames = 400)
    {
        Host.SetAction("Move", new Vector2(0, forward));
        for (int i = 0; i < frames && !until(); i++)
            Host.Step();
        Assert.True(until());
    }

    static T Find<T>(string path) where T : Component => GameObject.Find(path).GetComponent<T>();

    static string Text(string path) => Find<TMP_Text>(path).text;

    [Fact]
    public void V1_TimerCountsDownAndEachFinishLinePassAddsTimeSpeedAccelerationAndHp()
    {
        CarData car = Start();
        CarController controller = car.GetComponent<CarController>();
        // Before the countdown the timer shows the plain limit. Once running, it shows whole
        // seconds after a monospace tag, so 28.5 reads as 28.
        Assert.Equal("30", Text("Timer"));
        Program.PlayCountdown();
        Assert.Equal(30f, car.timer);
        Host.Run(1.5f);
        Assert.Equal(28.5f, car.timer, 0.02f);
        Assert.Equal("<mspace=0.91em>28", Text("Timer"));
        // Setting hp to 4 leaves room for the lap bonus to show as 5.
        car.hp = 4;

        float before = 0;
        // The timer is recorded on every frame of lap 0, so before holds its value from the last
        // frame before the lap.
        Drive(car, 1, () => { if (car.lapCount == 0) before = car.timer; return car.lapCount == 1; });

        // The lap adds 10 s, less the one frame that elapses after it. Speed 20 becomes 22 and
        // acceleration 10 becomes 11.
        Assert.Equal(before + 10f - Time.deltaTime, car.timer, 0.001f);
        Assert.Equal(22f, controller.maxSpeed);
        Assert.Equal(11f, controller.Get<float>("acceleration"));
        Assert.Equal(5, car.hp);
        Assert.False(car.haveFinishedLevel);
    }

    [Fact]
    public void V1_TimeOutEndsTheRunOnTheSurvivalEndScreenAtOnce()
    {
        CarData car = Start();
        // The limit is lowered before the countdown is played, so the run times out about 1 s
        // after it starts.
        GamemodeManager.Instance.survivalModeTimeLimit = 1;
        Program.PlayCountdown();

        Drive(car, 1, () => car.haveFinishedLevel, 90);

        Assert.Equal(0f, car.timer);
        Assert.False(car.GetComponent<CarController>().enabled);
        Assert.Equal(Vector3.zero, car.GetComponent<Rigidbody>().linearVelocity);
        Assert.False(GameData.Instance.ui.activeSelf);
        Assert.True(GameData.Instance.endMenu.activeSelf);
        float score = Object.FindAnyObjectByType<SurvivalScoreCalculator>().scoreAmount;
        // The score shows six digits with a leading zero. It may trail the live score by up to
        // 500.
        Assert.Matches("^0\\d{5}$", Text("SurvivalEnd/Wait/Text_Score"));
        Assert.InRange(int.Parse(Text("SurvivalEnd/Wait/Text_Score")), score - 500, score);

        // The run ends once: the car counts once and a move to another button holds.
        Button restart = Find<Button>("SurvivalEnd/Wait/Buttons/Restart");
        restart.Select();
        Host.Run(1f);
        // Timer, finish count and selection are compared as one tuple.
        Assert.Equal((0f, 1, restart.gameObject), (car.timer, GameData.Instance.playerfinishCount, EventSystem.current.currentSelectedGameObject));
    }

    [Fact]
    public void V2_ScoreAndGradeTriggersFollowTrackProgress()
    {
        CarData car = Start();
        Program.PlayCountdown();
        SurvivalScoreCalculator calc = Object.FindAnyObjectByType<SurvivalScoreCalculator>();
        Animator grades = calc.GetComponent<Animator>();
        // At the start the progress is 0.1, so the score is 10000. That is below C's 20000, so
        // only D shows and no trigger has fired.
        Assert.Equal(new[] { true, false, false, false, false }, "DCBAS".Select(l => calc.transform.Find(l.ToString()).gameObject.activeSelf));
        Assert.Equal(10000f, calc.scoreAmount, 1f);
        Assert.Empty(Host.AnimatorTriggers(grades));

        // Past z 75 the score is 85000 to 87000, which crosses all four thresholds. Each crossing
        // fires one trigger, in order.
        Drive(car, 1, () => car.transform.position.z > 75);

        Assert.Equal(car.m_mapAdvencementPercentage * 100000, calc.scoreAmount);
        Assert.InRange(calc.scoreAmount, 85000f, 87000f);
        Assert.Equal(new[] { "FromDToC", "FromCToB", "FromBToA", "FromAToS" }, Host.AnimatorTriggers(grades));
        // The gauge shows only the fractional part of progress, so it starts again each lap.
        Assert.Equal(car.m_mapAdvencementPercentage % 1, Find<Image>("SurvivalMode(Clone)/Gauge").fillAmount, 0.0001f);
        // The score text is the rounded score as six digits after the monospace tag.
        Assert.Equal("<mspace=0.91em>" + Mathf.RoundToInt(calc.scoreAmount).ToString("D6"), Text("SurvivalMode(Clone)/Score"));
    }

    [Fact]
    public void V2_GaugeStaysFullFromFourLaps()
    {
        CarData car = Start();
        Program.PlayCountdown();
        Image gauge = Find<Image>("SurvivalMode(Clone)/Gauge");
        Assert.Equal(0.1f, gauge.fillAmount, 0.001f);

        // With four laps the progress is 4.1 (four laps plus the 0.1 at spawn). The gauge stays at
        // 1 and the score is 4.1 × 100000 = 410000.
        car.lapCount = 4;
        Host.Step();

        Assert.Equal(1f, gauge.fillAmount);
        Assert.Equal("<mspace=0.91em>410000", Text("SurvivalMode(Clone)/Score"));
    }

    [Fact]
    public void V3_WallHitCostsOneHpShakesTheGaugeAndFlashesTheScreen()
    {
        // The wall stands at z 30. The block must be set before Start builds the map.
        block = ("Wall", 30);
        CarData car = Start();
        Program.PlayCountdown();
        Assert.False(damageFeature.isActive);
        RectTransform gauge = Find<Image>("UI/HP_Gauge").rectTransform;
        Vector2 rest = gauge.anchoredPosition;

        Drive(car, 1, () => car.hp < 6);

        Assert.Equal(5, car.hp);
        Assert.Equal(0.625f, gauge.GetComponent<Image>().fillAmount, 0.0001f);
        Assert.True(damageFeature.isActive);
        // Right after the hit the flash is on with radius 0.5. After 1.5 s it is still on, between
        // 0.6 and 0.9, and after 2.1 s it is off at 1.
        Assert.Equal(0.5f, damageMaterial.GetFloat("_VignetteRadius"));
        // The gauge moves one frame after the hit. The car stops before the wall, between z 27 and
        // 29.5.
        Host.Step();
        Assert.NotEqual(rest, gauge.anchoredPosition);
        Assert.InRange(car.transform.position.z, 27f, 29.5f);

        Host.Run(1.5f);
        Assert.True(damageFeature.isActive);
        Assert.InRange(damageMaterial.GetFloat("_VignetteRadius"), 0.6f, 0.9f);
        Host.Run(0.6f);
        Assert.False(damageFeature.isActive);
        Assert.Equal(1f, damageMaterial.GetFloat("_VignetteRadius"));
        Assert.False(GameData.Instance.endMenu.activeSelf);

        // A hit while the gauge still shakes: the new shake is around the rest position, so its last frame (0.15 s at 60 frames/s) is there.
        car.RemoveHP(1);
        Host.Step();
        car.RemoveHP(1);
        for (int frame = 0; frame < 8; frame++)
            Host.Step();
        Assert.InRange(Vector2.Distance(rest, gauge.anchoredPosition), 0f, 0.5f);
    }

    [Fact]
    public void V3_WallsDoNoDamageInTimeTrial()
    {
        block = ("Wall", 30);
        CarData car = Start("TimeTrial");
        Program.PlayCountdown();

        // In time trial the car reaches the wall and keeps pushing for 0.5 s, yet hp stays at 6.
        Drive(car, 1, () => car.transform.position.z > 27f);
        Host.Run(0.5f);

        Assert.Equal(6, car.hp);
    }

    [Fact]
    public void V3_WallsDoNoDamageForTwoSecondsAfterAHit()
    {
        block = ("Wall", 20);
        CarData car = Start();
        Program.PlayCountdown();
        Drive(car, 1, () => car.hp == 5);

        // After the first hit the car backs off for 0.3 s and drives back to the wall. That
        // contact falls inside the 2 s grace period, so hp stays at 5.
        Host.SetAction("Move", new Vector2(0, -1));
        Host.Run(0.3f);
        Drive(car, 1, () => car.transform.position.z >= 18.45f, 60);
        Host.Step();
        Assert.Equal(5, car.hp);

        // Backing off and waiting another 1.3 s moves past the grace period, so the next contact
        // within 150 frames takes hp to 4.
        Host.SetAction("Move", new Vector2(0, -1));
        Host.Run(0.5f);
        Host.SetAction("Move", Vector2.zero);
        Host.Run(0.8f);
        Drive(car, 1, () => car.hp == 4, 150);
    }

    [Fact]
    public void V3_OutOfMapCostsOneHpAndPutsTheCarBackOnTheTrack()
    {
        // Touching the OutMap box costs 1 hp and puts the car back between z 21 and 25, marked as
        // respawning, with the same 0.5 flash.
        block = ("OutMap", 30);
        CarData car = Start();
        Program.PlayCountdown();

        Drive(car, 1, () => car.hp < 6);

        Assert.Equal(5, car.hp);
        Assert.InRange(car.transform.position.z, 21f, 25f);
        Assert.True(car.GetComponent<CarController>().isRespawning);
        Assert.Equal(0.5f, damageMaterial.GetFloat("_VignetteRadius"));
    }

    [Fact]
    public void V4_LastHpEndsOnTheSurvivalEndScreenWithRankAndBestScoreSaved()
    {
        block = ("Wall", 30);
        CarData car = Start();
        Program.PlayCountdown();
        // With 1 hp left, the first wall hit ends the run.
        car.hp = 1;

        Drive(car, 1, () => car.hp == 0);

        Assert.False(car.GetComponent<CarController>().enabled);
        Assert.False(GameData.Instance.ui.activeSelf);
        Assert.True(GameData.Instance.endMenu.activeSelf);
        // The save starts with no survival score, so New_Record shows. The single stored score is
        // this run's, and the end text is that score rounded to six digits.
        Assert.True(GameObject.Find("SurvivalEnd/Wait/Text_Score/New_Record").activeSelf);
        Assert.Equal("B", Find<Image>("SurvivalEnd/Wait/Rank").sprite.name);
        GameData.SaveData saved = JsonUtility.FromJson<GameData.SaveData>(File.ReadAllText(Path.Combine(dataPath, "Save", "Save.json")));
        float score = Assert.Single(saved.survivalModeBestScores);
        Assert.InRange(score, 37000f, 38500f);
        Assert.Equal(Mathf.RoundToInt(score).ToString("D6"), Text("SurvivalEnd/Wait/Text_Score"));
    }

    /// <summary>Time-out with the car on the spawn (score 10000, rank C) against the best stored for the map.</summary>
    [Theory]
    [InlineData("5000", true, 10000f)]
    [InlineData("20000", false, 20000f)]
    public void V4_BestScoreIsReplacedOnlyByAHigherOne(string stored, bool record, float best)
    {
        Directory.CreateDirectory(Path.Combine(dataPath, "Save"));
        // The car never leaves the spawn, so the score is 10000, rank C. A stored 5000 is replaced
        // and shows a record; a stored 20000 is kept and shows none. Coins survive either way.
        File.WriteAllText(Path.Combine(dataPath, "Save", "Save.json"), "{\"coins\":3,\"survivalModeBestScores\":[" + stored + "]}");
        CarData car = Start();
        // A 0.5 s limit followed by 1 s of running ends the run with the car still on the spawn.
        GamemodeManager.Instance.survivalModeTimeLimit = 0.5f;
        Program.PlayCountdown();
        Host.Run(1f);

        Assert.True(GameData.Instance.endMenu.activeSelf);
        Assert.Equal("010000", Text("SurvivalEnd/Wait/Text_Score"));
        Assert.Equal("C", Find<Image>("SurvivalEnd/Wait/Rank").sprite.name);
        Assert.Equal(record, GameObject.Find("SurvivalEnd/Wait/Text_Score").transform.Find("New_Record").gameObject.activeSelf);
        GameData.SaveData saved = JsonUtility.FromJson<GameData.SaveData>(File.ReadAllText(Path.Combine(dataPath, "Save", "Save.json")));
        Assert.Equal(best, saved.survivalModeBestScores[0], 1f);
        Assert.Equal(3, saved.coins);
    }
}
