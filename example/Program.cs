using System;
using System.Linq;
using Object = UnityEngine.Object;
using System.IO;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: Unity's part for a solo time trial. It loads the main menu, clicks Time Trial, the
/// map and Start, plays the countdown animation's events, drives with input until the lap ends and
/// prints what the game showed.
/// </summary>
public static class Program
{
    static TextWriter output;

    /// <summary>The game's own log (Debug.Log) is shown with --log.</summary>
    public static int Main(string[] args)
    {
        output = Console.Out;
        if (Array.IndexOf(args, "--log") < 0)
            Console.SetOut(TextWriter.Null);
        KartScenes.Register();
        if (!StartSolo("TimeTrial"))
            return Fail("the countdown never started");
        output.WriteLine("Mode: " + GamemodeManager.Instance.modeName + ", map: " + GamemodeManager.Instance.GetMapName());
        PlayCountdown();

        CarData car = Object.FindFirstObjectByType<CarData>();
        Host.SetAction("Move", new Vector2(0, 1));
        TMP_Text speedText = GameObject.Find("Speed").GetComponent<TMP_Text>();
        float topSpeed = 0;
        for (int frame = 0; frame < 60 * 60 && !car.haveFinishedLevel; frame++)
        {
            Host.Step();
            topSpeed = Mathf.Max(topSpeed, float.Parse(speedText.text));
        }
        Host.SetAction("Move", Vector2.zero);
        if (!car.haveFinishedLevel)
            return Fail("the car never crossed the finish line");
        float lapTime = car.timer;
        Host.Step();

        EndOfLevelScreen endScreen = Object.FindAnyObjectByType<EndOfLevelScreen>();
        output.WriteLine("Top speed shown: " + topSpeed + " km/h");
        output.WriteLine("Lap time: " + lapTime.ToString("0.000") + " s, laps: " + car.lapCount);
        output.WriteLine("End screen time: " + endScreen.transform.Find("Wait/Text_Time").GetComponent<TMP_Text>().text
            + ", rank " + endScreen.transform.Find("Wait/Rank").GetComponent<Image>().sprite.name
            + (endScreen.transform.Find("Wait/Text_Time/New_Record").gameObject.activeSelf ? ", new record" : ""));
        output.WriteLine("Saved: " + Path.Combine(Application.persistentDataPath, "Save", "Save.json"));
        return 0;
    }

    /// <summary>
    /// From the main menu: clicks the mode, the map and Start, then steps until the map is loaded
    /// and its countdown animation has been started. False if it never starts.
    /// </summary>
    public static bool StartSolo(string modeButton)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(KartScenes.Menu);
        Host.Step();
        Click(modeButton);
        Click(KartScenes.Map);
        Click("Start");
        for (int frame = 0; frame < 120 && !CountdownStarted(); frame++)
            Host.Step();
        return CountdownStarted();
    }

    public static void Click(string button)
    {
        if (!Host.Click(GameObject.Find(button).GetComponent<Button>()))
            throw new InvalidOperationException("cannot click " + button);
        Host.Step();
    }

    public static bool CountdownStarted()
    {
        Speedometer speedometer = Object.FindAnyObjectByType<Speedometer>();
        return speedometer != null && Host.AnimatorTriggers(speedometer.GetComponent<Animator>()).Contains("CountdownStart");
    }

    /// <summary>The countdown clip's events: a number each second for three seconds, then go.</summary>
    public static void PlayCountdown()
    {
        AnimatorEventGameUI events = Object.FindAnyObjectByType<AnimatorEventGameUI>();
        for (int second = 0; second < 3; second++)
        {
            events.playNumberSound();
            Host.Run(1f);
        }
        events.EndOfCountdown();
    }

    static int Fail(string why)
    {
        output.WriteLine("Failed: " + why);
        return 1;
    }
}
