/*
 * Checks the car's visual effects from start to finish. The constructor adds smoke, trail, petal,
 * nitro and impact components to the shared car prefab, and each one is pointed at its own FX_Key.
 * The X1 tests build an FX_Manager directly to check pooling. The other tests start a solo time
 * trial and drive the car so the effects fire during play. Drive creates the manager after the
 * scene starts and before the countdown. Most tests read the result through Playing, which finds
 * active effects by key and by whether the host reports them running.
 */
using System;
using System.Linq;
using Stubs;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.VFX;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Jobs X1-X7: the effect pool, and the car's effects on the car prefab with its VFX parts, driven
/// on the map through the FX_Manager the map holds.
/// </summary>
public class VfxTests : GameTest
{
    /// <summary>
    /// Flower and Tunnel are the start colours of the FlowerField and FlowerFieldTunnel entries, so
    /// comparing an effect's colour against them shows which colour set is in use.
    /// </summary>
    static readonly Color Flower = Color.green, Tunnel = Color.blue;
    /// <summary>
    /// Each key is a separate ScriptableObject instance, and Playing matches keys by reference, so
    /// two keys never collide even if their names did.
    /// </summary>
    readonly FX_Key smoke = NewKey("Smoke"), trail = NewKey("Trail"), petals = NewKey("Petals"), nitro = NewKey("Nitro"),
        impact = NewKey("Impact"), firework = NewKey("Firework");

    /// <summary>The car prefab's VFX parts: smoke and trail at the rear wheels, petals, two exhaust flames, the impact.</summary>
    public VfxTests()
    {
        // These components go onto the prefab itself, so every car that Drive spawns carries them;
        // X2 and X4 change the prefab further before driving.
        GameObject car = KartScenes.CarPrefab;
        CarController controller = car.GetComponent<CarController>();
        LayerMask ground = LayerMask.GetMask("Ground");
        // wheelMesh entries 2 and 3 serve as the rear emit points; X2 and X3 compare the smoke and
        // trail positions against exactly these transforms.
        Transform[] rear = { controller.wheelMesh[2], controller.wheelMesh[3] };
        // There are two colour sets keyed by id: X2 and X3 expect the FlowerField colours on the
        // open map, and X6 expects FlowerFieldTunnel inside a TunnelZone.
        SmokeColorCollection smokeColors = ScriptableObject.CreateInstance<SmokeColorCollection>().Set("colors", new[] {
            new SmokeColorCollection.ColorEntry { id = "FlowerField", startColor = Flower, endColor = Color.red, highlightColor = Color.white, halftoneColor = Color.black },
            new SmokeColorCollection.ColorEntry { id = "FlowerFieldTunnel", startColor = Tunnel, endColor = Color.magenta, highlightColor = Color.black, halftoneColor = Color.white } });
        car.AddComponent<SmokeVFX>().Set("smokeColorCollection", smokeColors).Set("key", smoke).Set("emitPoints", rear);
        // The smoke controller gets every wheel transform as its ground points;
        // X2_SmokeNeedsOneGroundedPointOrAllOfThem replaces this list with a roof point and one
        // wheel.
        car.AddComponent<SmokeControllerVFX>().Set("groundMask", ground).Set("pitch", controller.wheelMesh);
        TrailColorCollection trailColors = ScriptableObject.CreateInstance<TrailColorCollection>().Set("colors", new[] {
            new TrailColorCollection.ColorEntry { id = "FlowerField", color = Flower },
            new TrailColorCollection.ColorEntry { id = "FlowerFieldTunnel", color = Tunnel } });
        car.AddComponent<ConstantTrailVFX>().Set("trailColorCollection", trailColors).Set("fxKey", trail).Set("emitPoints", rear);
        // The trail controller uses the same ground mask and points as the smoke controller, with
        // its ground-ray drawing switched off.
        car.AddComponent<ConstantTrailControllerVFX>().Set("groundMask", ground).Set("pitch", controller.wheelMesh).Set("drawGroundRays", false);
        car.AddComponent<FlowerTrailVFX>().Set("key", petals).Set("emitPoints", rear);
        // One NitroVFX goes on each of two exhaust children, 0.3 m either side of centre, 0.2 m up
        // and 1 m behind; X5 checks that the flames' parents are these Exhaust objects.
        NitroVFX[] flames = new NitroVFX[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject pipe = car.Child("Exhaust" + i, new Vector3(i == 0 ? -0.3f : 0.3f, 0.2f, -1f));
            flames[i] = pipe.AddComponent<NitroVFX>().Set("fxKey", nitro).Set("pitchNitro", pipe.transform).Set("enableLogs", false);
        }
        // The controller receives the flames in index order: Exhaust0, at x -0.3, is the left one.
        car.AddComponent<NitroVFXController>().Set("carController", controller).Set("leftNitro", flames[0]).Set("rightNitro", flames[1]);
        car.AddComponent<GroundImpactVFX>().Set("fxKey", impact);
    }

    /// <summary>
    /// The key's name also names its prefab in Entry, so Impact gives ImpactFX, whose pooled copy
    /// X1 finds as ImpactFX(Clone).
    /// </summary>
    static FX_Key NewKey(string name)
    {
        FX_Key key = ScriptableObject.CreateInstance<FX_Key>();
        key.name = name;
        return key;
    }

    /// <summary>
    /// Builds a library entry whose prefab carries a VisualEffect wired into a
    /// VisualEffectInstance. By default it is a Play entry with two pre-warmed copies and a 2 s
    /// fallback lifetime. X1 shortens the lifetime to 0.5 s so it can time the release.
    /// </summary>
    static FX_Entry Entry(FX_Key key, FX_PlayMode mode = FX_PlayMode.Play, int preWarm = 2, float life = 2f)
    {
        GameObject prefab = Host.MakePrefab(key.name + "FX");
        VisualEffect effect = prefab.AddComponent<VisualEffect>();
        FX_Instance instance = prefab.AddComponent<VisualEffectInstance>().Set("visualEffect", effect);
        return new FX_Entry { key = key, prefab = instance, playMode = mode, preWarmCount = preWarm, fallBackLifeTime = life };
    }

    /// <summary>The FX_Manager object as a scene holds it: its library set before it wakes.</summary>
    static FX_Manager Manager(params FX_Entry[] entries)
    {
        FX_Library library = ScriptableObject.CreateInstance<FX_Library>();
        library.entries = entries.ToList();
        GameObject go = new GameObject("FX_Manager");
        // Unity holds back Awake for a component added to an inactive object, so the library can
        // be set by reflection first; activating the object then wakes the manager with its
        // library in place.
        go.SetActive(false);
        FX_Manager manager = go.AddComponent<FX_Manager>().Set("library", library);
        go.SetActive(true);
        return manager;
    }

    /// <summary>Solo time trial on the map with its FX_Manager; after the countdown the car drives straight on.</summary>
    CarController Drive()
    {
        Assert.True(Program.StartSolo("TimeTrial"));
        // Impact and firework are Final entries; the other four use the default Play mode, with
        // two copies each.
        Manager(Entry(smoke), Entry(trail), Entry(petals), Entry(nitro), Entry(impact, FX_PlayMode.Final), Entry(firework, FX_PlayMode.Final));
        Program.PlayCountdown();
        // Full throttle straight ahead; the Move value stays set for the rest of the test unless
        // Steer changes it.
        Host.SetAction("Move", new Vector2(0, 1));
        return Object.FindAnyObjectByType<CarController>();
    }

    /// <summary>
    /// A drift is full right steer with throttle and the brake held; releasing the brake and
    /// centring the steer ends it.
    /// </summary>
    static void Steer(bool drift)
    {
        Host.SetAction("Move", new Vector2(drift ? 1 : 0, 1));
        if (drift) Host.Press("Brake"); else Host.Release("Brake");
    }

    static void RunUntil(Func<bool> done)
    {
        // Steps at most 600 frames and stops as soon as done holds; a condition that is never
        // reached fails the assert below instead of looping forever.
        for (int frame = 0; frame < 600 && !done(); frame++)
            Host.Step();
        Assert.True(done());
    }

    /// <summary>
    /// Converts metres per second to km/h, for example 20 m/s * 3.6 = 72 km/h.
    /// </summary>
    static float Kmh(CarController car) => car.GetComponent<Rigidbody>().linearVelocity.magnitude * 3.6f;

    static VisualEffect Effect(Component fx) => fx.GetComponent<VisualEffect>();

    /// <summary>
    /// FindObjectsByType skips inactive objects, so waiting pool copies are never counted; the
    /// result is the VisualEffect components, whose properties and transforms the tests then read.
    /// </summary>
    static VisualEffect[] Playing(FX_Key key) => Object.FindObjectsByType<VisualEffectInstance>(FindObjectsSortMode.None)
        .Where(i => i.key == key && Host.VfxPlaying(Effect(i))).Select(Effect).ToArray();

    /// <summary>
    /// Positions must agree to within 1 mm, and both vectors appear in the failure message.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"{expected} != {actual}");

    /// <summary>A box zone across the track from z0 to z1, left a plain collider: the zone makes itself a trigger.</summary>
    static void Zone(Type zone, float z0, float z1)
    {
        // The zone is 100 m wide across the track and 4 m tall, centred at y 1; for example,
        // Zone(..., 40, 65) is centred at z 52.5 with a depth of 25.
        GameObject go = new GameObject(zone.Name, typeof(BoxCollider), zone);
        go.transform.position = new Vector3(0, 1, (z0 + z1) / 2);
        go.GetComponent<BoxCollider>().size = new Vector3(100, 4, z1 - z0);
    }

    [Fact]
    public void X1_PoolPrewarmsPlaysReleasesFinalEffectsAndReusesThem()
    {
        // Pre-warm counts of 2 and 1 give three waiting copies; the impact entry lives 0.5 s.
        FX_Manager manager = Manager(Entry(impact, FX_PlayMode.Final, 2, 0.5f), Entry(trail, FX_PlayMode.Play, 1));
        VisualEffectInstance[] pooled = manager.GetComponentsInChildren<VisualEffectInstance>(true);
        Assert.Equal(3, pooled.Length);
        Assert.All(pooled, fx => Assert.False(fx.gameObject.activeSelf));

        // Playing a one-shot hands out one of the pre-warmed copies and moves it to the requested
        // position.
        FX_Instance shot = manager.PlayFX(impact, new Vector3(1, 2, 3), Quaternion.identity);
        Assert.Contains(shot, pooled);
        Assert.Same(impact, shot.key);
        Assert.True(shot.gameObject.activeSelf && Host.VfxPlaying(Effect(shot)));
        Near(new Vector3(1, 2, 3), shot.transform.position);
        // At 0.45 s the copy is still inside its 0.5 s lifetime; at 0.55 s it has gone back to the
        // pool: inactive, stopped and parented under the manager again.
        Host.Run(0.45f);
        Assert.True(shot.gameObject.activeSelf);
        Host.Run(0.1f);
        Assert.False(shot.gameObject.activeSelf || Host.VfxPlaying(Effect(shot)));
        Assert.Same(manager.transform, shot.transform.parent);

        // Two pooled one-shots are reused; a third grows the pool by one.
        FX_Instance[] three = Enumerable.Range(0, 3).Select(_ => manager.PlayFX(impact, Vector3.zero, Quaternion.identity)).ToArray();
        Assert.Equal(3, three.Distinct().Count());
        Assert.Equal(2, three.Count(pooled.Contains));
        // The total is two impact copies, plus the trail copy, plus the newly made impact copy,
        // which gives four.
        Assert.Equal(4, manager.GetComponentsInChildren<VisualEffectInstance>(true).Length);

        // A Play entry loops until stopped; Stop releases it a second later, StopNowFX at once.
        FX_Instance loop = manager.PlayFX(trail, Vector3.zero, Quaternion.identity);
        // Three seconds is past the entry's 2 s fallback lifetime, so a Play entry is not released
        // on a timer.
        Host.Run(3f);
        Assert.True(Host.VfxPlaying(Effect(loop)));
        manager.StopFX(loop);
        Assert.False(Host.VfxPlaying(Effect(loop)));
        // The copy is still active 0.9 s after StopFX and back in the pool by 1.05 s.
        Host.Run(0.9f);
        Assert.True(loop.gameObject.activeSelf);
        Host.Run(0.15f);
        Assert.False(loop.gameObject.activeSelf);
        // There is only one trail copy, so the pool hands that same object back.
        Assert.Same(loop, manager.PlayFX(trail, Vector3.zero, Quaternion.identity));
        manager.StopNowFX(loop);
        Assert.False(loop.gameObject.activeSelf || Host.VfxPlaying(Effect(loop)));
        // The three impact shots from earlier are long past their 0.5 s lifetime, so no copy is
        // left active.
        Assert.All(manager.GetComponentsInChildren<VisualEffectInstance>(true), fx => Assert.False(fx.gameObject.activeSelf));
    }

    [Fact]
    public void X1_LibraryKeepsTheFirstEntryOfAKeySkipsBrokenOnesAndAnUnknownKeyPlaysNothing()
    {
        // Both entries use impact; the repeated one asks for three copies and has a prefab renamed
        // Other, so any copy of it would show up under that name.
        FX_Entry first = Entry(impact, preWarm: 1), repeated = Entry(impact, preWarm: 3);
        repeated.prefab.name = "Other";
        // Before the two impact entries come a null entry, an entry with a key but no prefab, and
        // an entry with a prefab but no key.
        FX_Manager manager = Manager(null, new FX_Entry { key = trail }, new FX_Entry { prefab = Entry(petals).prefab }, first, repeated);

        // Only the first impact entry's single copy exists; the broken entries and the repeated
        // key add none.
        VisualEffectInstance pooled = Assert.Single(manager.GetComponentsInChildren<VisualEffectInstance>(true));
        Assert.Equal("ImpactFX(Clone)", pooled.name);
        Assert.Same(pooled, manager.PlayFX(impact, Vector3.zero, Quaternion.identity));
        // The trail key only has an entry without a prefab, so nothing plays; nitro has no entry
        // at all.
        Assert.Null(manager.PlayFX(trail, Vector3.zero, Quaternion.identity));
        Assert.Null(manager.StartLoopVFX<VisualEffectInstance>(nitro, Vector3.zero, Quaternion.identity));

        // A second manager destroys itself and the first stays the instance.
        FX_Manager second = Manager(Entry(nitro));
        // Unity destroys objects at the end of the frame, so the test steps once before checking;
        // Unity's == null then reports the destroyed manager.
        Host.Step();
        Assert.True(second == null);
        Assert.Same(manager, FX_Manager.instance);
    }

    [Fact]
    public void X1_ReplayingAOneShotCountsItsLifeTimeAgain()
    {
        FX_Manager manager = Manager(Entry(impact, FX_PlayMode.Final, 1, 0.5f));
        VisualEffectInstance shot = (VisualEffectInstance)manager.PlayFX(impact, Vector3.zero, Quaternion.identity);
        Host.Run(0.3f);
        // Replaying at 0.3 s restarts the 0.5 s clock. At 0.6 s in total (0.3 s after the replay)
        // the copy is still active, and at 0.85 s (0.55 s after) it is released. Counting from the
        // first play alone, it would have been released at 0.5 s.
        shot.PlayOneShot(0.5f);
        Host.Run(0.3f);
        Assert.True(shot.gameObject.activeSelf);
        Host.Run(0.25f);
        Assert.False(shot.gameObject.activeSelf);
        Assert.Same(shot, manager.PlayFX(impact, Vector3.zero, Quaternion.identity));
    }

    [Fact]
    public void X2_DriftMakesSmokeAtTheRearWheelsInTheMapColours()
    {
        CarController car = Drive();
        // One second of straight driving makes no smoke.
        Host.Run(1f);
        Assert.Empty(Playing(smoke));

        Steer(drift: true);
        Host.Run(0.5f);
        Assert.True(car.IsDrifting());
        // Sorting by local x pairs the puffs with wheelMesh[2] and wheelMesh[3] in that order.
        VisualEffect[] puffs = Playing(smoke).OrderBy(p => p.transform.localPosition.x).ToArray();
        Assert.Equal(2, puffs.Length);
        // The 0.5 m lift is along the car's own up axis, so it turns with the car's tilt.
        Vector3 lift = car.transform.TransformVector(new Vector3(0, 0.5f, 0));
        Near(car.wheelMesh[2].position + lift, puffs[0].transform.position);
        Near(car.wheelMesh[3].position + lift, puffs[1].transform.position);
        foreach (VisualEffect puff in puffs)
        {
            // Start and end colours come from the FlowerField entry; the end property is read
            // under the name "End Color", with its space.
            Assert.Equal(Flower, puff.GetVector4("StartColor"));
            Assert.Equal(Color.red, puff.GetVector4("End Color"));
            Assert.InRange(puff.GetFloat("SmokeAmount"), 0.5f, 1f);
            Assert.InRange(puff.GetFloat("FollowTime"), 0.5f, 1f); // from the speed
        }

        // Once the drift ends, both puffs stop within a second.
        Steer(drift: false);
        Host.Run(1f);
        Assert.Empty(Playing(smoke));
    }

    [Theory]
    [InlineData(false, 2)]
    [InlineData(true, 0)]
    public void X2_SmokeNeedsOneGroundedPointOrAllOfThem(bool requireAll, int puffs)
    {
        // The roof point is 3 m above the car and is paired with Wheel2. The test expects two
        // puffs when one grounded point is enough, and none when every point must be grounded.
        GameObject roof = KartScenes.CarPrefab.Child("Roof", new Vector3(0, 3, 0));
        // The prefab is changed before Drive, so the spawned car takes the new points.
        KartScenes.CarPrefab.GetComponent<SmokeControllerVFX>()
            .Set("pitch", new[] { roof.transform, KartScenes.CarPrefab.transform.Find("Wheel2") })
            .Set("requireAllPointsGrounded", requireAll);
        Drive();
        Host.Run(1f);
        Steer(drift: true);
        Host.Run(0.5f);
        Assert.Equal(puffs, Playing(smoke).Length);
    }

    [Fact]
    public void X3_SpeedAbove30KmhOnTheGroundMakesTheTrailInTheMapColour()
    {
        CarController car = Drive();
        // At 25 km/h, below the 30 km/h threshold, no trail plays yet.
        RunUntil(() => Kmh(car) > 25);
        Assert.Empty(Playing(trail));

        RunUntil(() => Kmh(car) > 60);
        VisualEffect[] trails = Playing(trail).OrderBy(t => t.transform.localPosition.x).ToArray();
        Assert.Equal(2, trails.Length);
        // Trail points sit 0.2 m above the wheel along the car's up axis, lower than the smoke's
        // 0.5 m.
        Near(car.wheelMesh[2].position + car.transform.TransformVector(new Vector3(0, 0.2f, 0)), trails[0].transform.position);
        Assert.All(trails, t => Assert.Equal(Flower, t.GetVector4("Color")));
        // At just over 60 km/h, Speed01 is expected to be small, between 0.05 and 0.2.
        Assert.All(trails, t => Assert.InRange(t.GetFloat("Speed01"), 0.05f, 0.2f));

        // A drift puts the trail out.
        Steer(drift: true);
        Host.Run(0.2f);
        Assert.Empty(Playing(trail));
    }

    [Theory]
    [InlineData(20f, 0)] // 72 km/h: too slow for petals
    [InlineData(40f, 2)] // 144 km/h
    public void X4_FlowerZoneStartsThePetalTrailAbove100Kmh(float maxSpeed, int trails)
    {
        // maxSpeed is multiplied by 3.6 for km/h in the data comments, so it caps the car in m/s.
        KartScenes.CarPrefab.GetComponent<CarController>().maxSpeed = maxSpeed;
        KartScenes.CarPrefab.GetComponent<CarController>().Set("acceleration", 30f);
        CarController car = Drive();
        // The flower zone spans z 40..65; the car is checked at z 35 (before it), z 50 (inside)
        // and z 67 (past it).
        Zone(typeof(FlowerZones), 40, 65);

        RunUntil(() => car.transform.position.z > 35);
        Assert.Empty(Playing(petals));
        RunUntil(() => car.transform.position.z > 50);
        Assert.Equal(trails, Playing(petals).Length);
        // The petal Speed property carries km/h, between 100 and 150 with the 144 km/h cap.
        Assert.All(Playing(petals), p => Assert.InRange(p.GetFloat("Speed"), 100f, 150f));
        RunUntil(() => car.transform.position.z > 67);
        Assert.Empty(Playing(petals));
    }

    [Fact]
    public void X5_DriftTiersBurstTheNitroFlamesAndTheBoostStretchesThem()
    {
        Drive();
        Host.Run(1f);
        Assert.Empty(Playing(nitro));

        Steer(drift: true);
        // Over 48 frames of drift, this records the largest SizeX seen on the first flame, which
        // catches the brief pulse that a tier burst gives.
        float pulse = 0f;
        for (int frame = 0; frame < 48; frame++)
        {
            Host.Step();
            if (Playing(nitro).Length > 0) pulse = Mathf.Max(pulse, Playing(nitro)[0].GetFloat("SizeX"));
        }
        VisualEffect[] flames = Playing(nitro);
        Assert.Equal(2, flames.Length);
        Assert.All(flames, f => Assert.StartsWith("Exhaust", f.transform.parent.name));
        // Both flames must log exactly two TierBurst events within those 48 frames.
        Assert.All(flames, f => Assert.Equal(2, Host.VfxEvents(f).Count(e => e == "TierBurst")));
        Assert.True(pulse > 1.5f, "tier pulse size " + pulse);

        Steer(drift: false);
        Host.Run(0.2f);
        Assert.All(flames, f => Assert.Contains("BoostStart", Host.VfxEvents(f)));
        // During the boost, both flames are stretched to exactly 2.75 by -10.
        Assert.All(flames, f => Assert.Equal((2.75f, -10f), (f.GetFloat("SizeX"), f.GetFloat("SizeY"))));
        Host.Run(1f);
        // By 1.2 s after the drift ends, the boost is over and neither flame plays.
        Assert.All(flames, f => Assert.Contains("BoostEnd", Host.VfxEvents(f)));
        Assert.Empty(Playing(nitro));
    }

    [Fact]
    public void X5_ADriftUnderHalfASecondGivesNoBoostAndPutsTheFlamesOut()
    {
        Drive();
        Host.Run(1f);
        Steer(drift: true);
        // A 0.3 s drift lights both flames but reaches no tier.
        Host.Run(0.3f);
        VisualEffect[] flames = Playing(nitro);
        Assert.Equal(2, flames.Length);

        Steer(drift: false);
        Host.Run(0.3f);
        Assert.Empty(Playing(nitro));
        // Neither flame logs a boost start or a tier burst.
        Assert.All(flames, f => Assert.DoesNotContain("BoostStart", Host.VfxEvents(f)));
        Assert.All(flames, f => Assert.DoesNotContain("TierBurst", Host.VfxEvents(f)));
    }

    [Fact]
    public void X6_TunnelSwitchesTrailAndSmokeToTheTunnelColoursAndBack()
    {
        CarController car = Drive();
        // The tunnel zone spans z 20..45.
        Zone(typeof(TunnelZone), 20, 45);

        // At z 24 the car is inside the tunnel, and both trails take the tunnel blue.
        RunUntil(() => car.transform.position.z > 24);
        Assert.Equal(2, Playing(trail).Length);
        Assert.All(Playing(trail), t => Assert.Equal(Tunnel, t.GetVector4("Color")));
        Steer(drift: true);
        Host.Run(0.3f);
        Assert.Equal(2, Playing(smoke).Length);
        Assert.All(Playing(smoke), p => Assert.Equal((Vector4)Tunnel, p.GetVector4("StartColor")));
        Assert.All(Playing(smoke), p => Assert.Equal((Vector4)Color.magenta, p.GetVector4("End Color")));

        Steer(drift: false);
        // The wait covers both the tunnel's end at z 45 and the trails returning after the drift
        // put them out.
        RunUntil(() => car.transform.position.z > 48 && Playing(trail).Length == 2);
        Assert.All(Playing(trail), t => Assert.Equal(Flower, t.GetVector4("Color")));
        Steer(drift: true);
        Host.Run(0.3f);
        Assert.Equal(2, Playing(smoke).Length);
        Assert.All(Playing(smoke), p => Assert.Equal((Vector4)Flower, p.GetVector4("StartColor")));
    }

    [Fact]
    public void X7_SpacePlaysTheGroundImpactAndFTheFirework()
    {
        // There is no Drive here, so the car gets no Move input and stays where it starts.
        Assert.True(Program.StartSolo("TimeTrial"));
        Manager(Entry(impact, FX_PlayMode.Final, 1, 1f), Entry(firework, FX_PlayMode.Final, 1, 1f));
        // The firework source sits on its own object at (0, 10, 80), and its effect must appear
        // there.
        GameObject show = new GameObject("Fireworks", typeof(FireWorkVFX));
        show.GetComponent<FireWorkVFX>().Set("fxKey", firework);
        show.transform.position = new Vector3(0, 10, 80);
        Transform car = Object.FindAnyObjectByType<CarController>().transform;
        // One frame with no key pressed plays nothing.
        Host.Step();
        Assert.Empty(Playing(impact));

        Host.PressKey(Key.Space);
        Host.Step();
        // Space plays a single impact at the car's position, and no firework.
        Near(car.position, Assert.Single(Playing(impact)).transform.position);
        Assert.Empty(Playing(firework));

        Host.ReleaseKey(Key.Space);
        Host.PressKey(Key.F);
        Host.Step();
        Near(show.transform.position, Assert.Single(Playing(firework)).transform.position);
        // Both are Final entries with 1 s lifetimes, so after 1.1 s both have been released.
        Host.Run(1.1f);
        Assert.Empty(Playing(impact));
        Assert.Empty(Playing(firework));
    }
}
