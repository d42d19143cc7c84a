/*
 * Runs the menu scripts on a stub host that builds scenes from registered callbacks and advances
 * them one frame at a time. The constructor registers a map-select builder, which wires a
 * three-map carousel, a scrolling background, a dropdown check, pad/mouse switching and shader
 * warm-up onto one canvas. That builder shares the shaders field with M3, which reads back the
 * warm-up flag. Each test loads a scene, steps frames or injects input through Host, then asserts
 * on map scales, the scrollbar value, label text and cursor and selection state. M1 instead resets
 * the host and registers its own intro, menu and credits scenes.
 */
using System.Collections.Generic;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Jobs M1-M3: menu utility and intro, settings, map carousel and small UI scripts.</summary>
public class MenuTests : GameTest
{
    /// <summary>
    /// The same key registers the builder and loads the scene in every M3 test.
    /// </summary>
    const string MapSelect = "MapSelect";
    /// <summary>
    /// Handed to WarmupTest by the builder and checked by M3. xUnit builds a new class instance per
    /// test, so each test starts with a fresh collection.
    /// </summary>
    readonly ShaderVariantCollection shaders = new ShaderVariantCollection();

    /// <summary>
    /// The builder runs again on every load of MapSelect, so each test gets new objects rather than
    /// ones left over from an earlier load.
    /// </summary>
    public MenuTests() => Host.RegisterScene(MapSelect, MakeMapSelect);

    /// <summary>A map choice screen: carousel of three maps, scrolling background, dropdown check, pad/mouse switch, warm-up.</summary>
    void MakeMapSelect()
    {
        // EventSystem.current, which the pad/mouse assertions read, needs this object in the
        // scene.
        new GameObject("EventSystem", typeof(EventSystem));
        GameObject canvas = new GameObject("Canvas", typeof(Canvas), typeof(MouseKeyboardUIFix), typeof(WarmupTest));
        // Passes the test's own collection in, so the isWarmedUp assertion after loading tells
        // whether WarmupTest warmed it.
        canvas.GetComponent<WarmupTest>().Set("collection", shaders);
        GameObject maps = canvas.Child("Maps", typeof(ScrollRect), typeof(MapMenuScript));
        var contents = new List<MapContent>();
        // Child order Map0..Map2 is the index Scale(map) reads, so the carousel order and the
        // assertions line up.
        for (int i = 0; i < 3; i++)
            contents.Add(new MapContent { mapObject = maps.Child("Map" + i, typeof(Image)), mapName = "Map" + i });
        // The tests expect the scrollbar at 0, 0.5 and 1 for maps 0, 1 and 2, which is one step of
        // 1/(3 - 1) per map.
        maps.GetComponent<MapMenuScript>().Set("mapContents", contents)
            .Set("Scrollbar", canvas.Child("Scrollbar", typeof(Scrollbar)).GetComponent<Scrollbar>());
        GameObject background = canvas.Child("Background", typeof(RawImage), typeof(InfiniteScroll));
        // With a speed of (0.1, -0.05) per second, M3 expects the uvRect offset to equal speed
        // times Time.time. At Time.time = 2, that is x = 0.2 and y = -0.1.
        background.GetComponent<InfiniteScroll>().Set("_image", background.GetComponent<RawImage>()).Set("_speed", new Vector2(0.1f, -0.05f));
        // After the mouse clears the selection, switching back to the pad should reselect this
        // button.
        canvas.Child("Play", typeof(Image), typeof(Button));
        GameObject check = canvas.Child("Check", typeof(Image), typeof(Button), typeof(DropdownSample));
        DropdownSample sample = check.GetComponent<DropdownSample>();
        // Mode is the dropdown without a placeholder and Laps is the one with it. Values 1 and 2
        // print "1 - 2", and Laps at -1 gives the error text.
        sample.Set("text", canvas.Child("Result", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>())
            .Set("dropdownWithoutPlaceholder", canvas.Child("Mode", typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>())
            .Set("dropdownWithPlaceholder", canvas.Child("Laps", typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>());
        // Host.Click goes through onClick, so the handler only runs if this listener is added.
        check.GetComponent<Button>().onClick.AddListener(sample.OnButtonClick);
    }

    /// <summary>
    /// The selected map is expected at Vector3.one and every other map at Small.
    /// </summary>
    static Vector3 Scale(int map) => GameObject.Find("Maps").transform.GetChild(map).localScale;
    static float ScrollbarValue => GameObject.Find("Scrollbar").GetComponent<Scrollbar>().value;
    static readonly Vector3 Small = new Vector3(0.8f, 0.8f, 0.8f);

    [Fact]
    public void M1_IntroEndLoadsTheMenuWhoseUtilityLoadsScenesQuitsAndDestroys()
    {
        // The intro video is build index 0, so the menu is index 1.
        Host.Reset();
        // The tests expect the menu to be active after EndVideo, so the changesce component on the
        // video object is what moves the game on.
        Host.RegisterScene("Intro", () => new GameObject("Video", typeof(VideoPlayer), typeof(changesce)));
        KartScenes.Register();
        Host.RegisterScene("Credits", () => new GameObject("Credits"));
        // Time is paused and the cursor hidden and locked beforehand, so the later assertion shows
        // that reaching the menu restores timeScale 1 and a free, visible cursor.
        Time.timeScale = 0f;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        SceneManager.LoadScene(0);
        Host.Step();
        Host.EndVideo(Object.FindAnyObjectByType<VideoPlayer>());
        Host.Step();

        Assert.Equal(KartScenes.Menu, SceneManager.GetActiveScene().name);
        Assert.Equal((1f, CursorLockMode.None, true), (Time.timeScale, Cursor.lockState, Cursor.visible));
        MainMenuScriptUtility utility = Object.FindAnyObjectByType<MainMenuScriptUtility>();
        GameObject popup = new GameObject("Popup");
        // Unity destroys objects at the end of the frame, so the popup is checked only after the
        // Host.Step below. Unity's overloaded == then reports it as null.
        utility.DestroyGameObject(popup);
        utility.QuitApplication();
        Host.Step();
        Assert.True(popup == null);
        // The host records the quit request instead of closing the process.
        Assert.True(Host.QuitRequested);

        // The int overload goes by build index, so 0 returns to Intro. The string overload below
        // loads Credits by name.
        utility.LoadScene(0);
        Host.Step();
        Assert.Equal("Intro", SceneManager.GetActiveScene().name);
        Host.EndVideo(Object.FindAnyObjectByType<VideoPlayer>());
        Host.Step();
        // A new lookup is needed because the earlier utility went away with the menu scene it
        // belonged to.
        Object.FindAnyObjectByType<MainMenuScriptUtility>().LoadScene("Credits");
        Host.Step();
        Assert.NotNull(GameObject.Find("Credits"));
    }

    [Fact]
    public void M2_SettingsTabShowsItsPanelAndColoursItsTab()
    {
        GameObject settings = new GameObject("Settings", typeof(Canvas), typeof(SettingsSceneSwap));
        SettingsSceneSwap swap = settings.GetComponent<SettingsSceneSwap>();
        var panels = new List<GameObject>();
        var tabs = new List<Button>();
        for (int i = 0; i < 3; i++)
        {
            panels.Add(settings.Child("Panel" + i));
            tabs.Add(settings.Child("Tab" + i, typeof(Image), typeof(Button)).GetComponent<Button>());
            // The copy gives each lambda its own index. Capturing i directly would share the one
            // loop variable, and every tab would pass 3.
            int tab = i;
            tabs[i].onClick.AddListener(() => swap.SetSettingsScene(tab));
        }
        // The panels go into gameList and the tab images into bouton, both in the same index order
        // as the listeners.
        swap.Set("gameList", panels).Set("bouton", tabs.ConvertAll(t => t.GetComponent<Image>()));

        // Clicking tab 2 first, then tab 0, checks that leaving a tab hides its panel and resets
        // its colour, not just that the first click works.
        foreach (int tab in new[] { 2, 0 })
        {
            Assert.True(Host.Click(tabs[tab]));
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(i == tab, panels[i].activeSelf);
                // The active tab turns white and the others black.
                Assert.Equal(i == tab ? Color.white : Color.black, tabs[i].GetComponent<Image>().color);
            }
        }
    }

    [Fact]
    public void M3_MapScreenCarouselBackgroundDropdownPadMouseAndWarmup()
    {
        SceneManager.LoadScene(MapSelect);
        Host.Step();
        // Warm-up has already happened during the load step.
        Assert.True(shaders.isWarmedUp);
        // Map 0 starts selected.
        Assert.Equal((Vector3.one, Small, Small), (Scale(0), Scale(1), Scale(2)));

        // Navigation is held for one frame only, and the 0.6 s run then lets the transition
        // finish, so a single press moves exactly one map.
        Host.SetAction("Navigate", new Vector2(1, 0));
        Host.Step();
        Host.SetAction("Navigate", Vector2.zero);
        Host.Run(0.6f);
        Assert.Equal((Small, Vector3.one, Small), (Scale(0), Scale(1), Scale(2)));
        // The middle of three maps gives 1 / 2 = 0.5.
        Assert.Equal(0.5f, ScrollbarValue);

        Rect uv = GameObject.Find("Background").GetComponent<RawImage>().uvRect;
        // Checked to 4 decimals against Time.time after the run.
        Assert.Equal(0.1f * Time.time, uv.x, 4);
        Assert.Equal(-0.05f * Time.time, uv.y, 4);
        // Only the offset moves; the size stays at 1 by 1.
        Assert.Equal(new Vector2(1, 1), uv.size);

        GameObject.Find("Mode").GetComponent<TMP_Dropdown>().value = 1;
        GameObject.Find("Laps").GetComponent<TMP_Dropdown>().value = 2;
        Host.Click(GameObject.Find("Check").GetComponent<Button>());
        Assert.Equal("Selected values:\n1 - 2", GameObject.Find("Result").GetComponent<TextMeshProUGUI>().text);

        // Pad: cursor hidden and locked. Mouse: cursor back, selection cleared. Pad again: the button is reselected.
        Button play = GameObject.Find("Play").GetComponent<Button>();
        // Vertical axis input counts as the pad and hides and locks the cursor.
        Host.SetLegacyAxis("Vertical", -1f);
        Host.Step();
        Assert.Equal((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));
        Host.SetLegacyAxis("Vertical", 0f);
        // Play is selected first, so clearing the selection on mouse input can be observed.
        play.Select();
        Host.SetLegacyMousePosition(new Vector3(200, 100, 0));
        Host.Step();
        Assert.Equal((true, CursorLockMode.None), (Cursor.visible, Cursor.lockState));
        Assert.Null(EventSystem.current.currentSelectedGameObject);
        // Pad input again brings back the previously selected Play button.
        Host.SetLegacyAxis("Horizontal", 1f);
        Host.Step();
        Assert.False(Cursor.visible);
        Assert.Same(play.gameObject, EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void M3_HeldNavigateStepsOneMapPerTransitionAndStopsAtTheEnds()
    {
        SceneManager.LoadScene(MapSelect);
        Host.Step();
        // Pushing left on the first map keeps map 0 selected and the scrollbar at 0.
        Host.SetAction("Navigate", new Vector2(-1, 0));
        Host.Run(0.2f);
        Assert.Equal((Vector3.one, 0f), (Scale(0), ScrollbarValue));

        // A diagonal with a positive x still steps right. After 0.25 s the scrollbar is mid-way
        // between 0 and 0.5.
        Host.SetAction("Navigate", new Vector2(0.3f, 0.9f));
        Host.Run(0.25f);
        Assert.InRange(ScrollbarValue, 0.01f, 0.49f);
        Host.SetAction("Navigate", Vector2.zero);
        // After release the transition finishes on map 1 and does not go further.
        Host.Run(0.3f);
        Assert.Equal((Small, Vector3.one), (Scale(0), Scale(1)));
        Host.SetAction("Navigate", new Vector2(1, 0));
        // Held right for 2 s, the carousel steps through to map 2, stops there and leaves the
        // scrollbar at 1.
        Host.Run(2f);
        Assert.Equal((Small, Small, Vector3.one, 1f), (Scale(0), Scale(1), Scale(2), ScrollbarValue));

        Host.SetAction("Navigate", new Vector2(-1, 0));
        // Held left, it returns to map 0 and stops at scrollbar 0.
        Host.Run(2f);
        Assert.Equal((Vector3.one, Small, Small, 0f), (Scale(0), Scale(1), Scale(2), ScrollbarValue));
    }

    [Fact]
    public void M3_ClickInTheSameFrameAsAPadButtonKeepsMouseMode()
    {
        SceneManager.LoadScene(MapSelect);
        Host.Step();
        // A pad button and a mouse click land in the same frame, and mouse mode wins that frame.
        Host.SetLegacyKey(KeyCode.JoystickButton0, true);
        Host.LegacyMouseDown(0);
        Host.Step();
        Assert.Equal((true, CursorLockMode.None), (Cursor.visible, Cursor.lockState));
        // The button is still held, so the next frame switches to pad mode.
        Host.Step();
        Assert.Equal((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));
    }

    [Fact]
    public void M3_DropdownSampleAsksForAChoiceWhileThePlaceholderShows()
    {
        SceneManager.LoadScene(MapSelect);
        Host.Step();
        // A value of -1 leaves the placeholder showing.
        GameObject.Find("Laps").GetComponent<TMP_Dropdown>().value = -1;
        Host.Click(GameObject.Find("Check").GetComponent<Button>());
        Assert.Equal("Error: Please make a selection", GameObject.Find("Result").GetComponent<TextMeshProUGUI>().text);
    }
}
