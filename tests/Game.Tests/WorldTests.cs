/*
 * Loads a scene registered with the host to check the world components. These are terrain
 * sculpting that blends up to a map asset's colliders, loaders that place coins, items and ramps
 * on the terrain, and a cave whose sun, exit flash, volume weight and shaders react to a car. Each
 * test builds its objects inside the LoadScene callback, so they are in the scene when it loads.
 * The tests then read terrain heights, transforms, light intensities and material values. The
 * three W3 tests share MakeCave and differ in what enters the triggers and whether networking runs
 * as host or client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;
using Xunit;

/// <summary>Jobs W1-W3: terrain blending, placement on the terrain, cave lighting and world shaders.</summary>
public class WorldTests : GameTest
{
    /// <summary>
    /// These materials are fields so that W3 can read back what ShaderUpdateWall and
    /// SpeedDistortionEffect write to them.
    /// </summary>
    readonly Material wallMaterial = new Material(Shader.Find("Kart/Wall"));
    readonly Material distortion = new Material(Shader.Find("Kart/SpeedDistortion"));

    static void LoadScene(Action make)
    {
        // Registers the builder under the name World, loads that scene and steps one frame before
        // the test reads anything.
        Host.RegisterScene("World", make);
        SceneManager.LoadScene("World");
        Host.Step();
    }

    // 64 x 64 m, 20 m high, a sample every 2 m, at (100, 2, 50).
    static Terrain MakeTerrain(float[,] heights = null)
    {
        // 33 samples give 32 intervals of 64 / 32 = 2 m; heights are stored as fractions of the 20
        // m height.
        var data = new TerrainData { heightmapResolution = 33, size = new Vector3(64, 20, 64) };
        // Unity's height arrays are indexed [z, x], which is why W2's slope varies with the second
        // index.
        if (heights != null) data.SetHeights(0, 0, heights);
        GameObject go = new GameObject("Terrain", typeof(Terrain), typeof(TerrainCollider));
        go.transform.position = new Vector3(100, 2, 50);
        go.GetComponent<Terrain>().terrainData = data;
        go.GetComponent<TerrainCollider>().terrainData = data;
        return go.GetComponent<Terrain>();
    }

    static void Box(GameObject parent, Vector3 center, Vector3 size) =>
        parent.Child("Part", center, typeof(BoxCollider)).GetComponent<BoxCollider>().size = size;

    [Fact]
    public void W1_TerrainTakesNoiseAndBlendsUpToTheAssetColliders()
    {
        Terrain terrain = null;
        LoadScene(() =>
        {
            terrain = MakeTerrain();
            GameObject asset = new GameObject("MapAsset");
            Box(asset, new Vector3(132, 4.5f, 70), new Vector3(8, 5, 8)); // top 7 m, x 128..136, z 66..74
            Add<TerrainAssetConnector>("Connector")
                .Set("terrain", terrain).Set("mapAsset", asset.transform).Set("transitionDistance", 8f).Set("noiseScale", 16f);
        });

        // Noise 16 over 32 steps: even samples are on lattice points, where noise is 0.5 (* 5 m / 20 m).
        float[,] h = terrain.terrainData.GetHeights(0, 0, 33, 33);
        Assert.Equal(0.125f, h[2, 4], 5);
        Assert.Equal(0.125f, h[30, 16], 5);
        Assert.NotEqual(0.125f, h[3, 5], 3);
        // A sample index is (world - origin) / 2. For x 132 that is (132 - 100) / 2 = 16, and for
        // z 70 it is (70 - 50) / 2 = 10. The asset top at 7 m, minus the 2 m base, over 20 m gives
        // 0.25. At x 140 (index 20), halfway between 0.125 and 0.25 gives 0.1875.
        for (int x = 14; x <= 18; x++)
            Assert.Equal(0.25f, h[10, x], 5);
        // SampleHeight measures from the terrain's base, so 0.25 * 20 m = 5 m.
        Assert.Equal(5f, terrain.SampleHeight(new Vector3(132, 0, 70)), 3);
        // 4 m beside the asset (x 140): halfway, by the ease-in-out curve.
        Assert.Equal(0.1875f, h[10, 20], 5);
        // 8 m beside: no influence left.
        Assert.Equal(0.125f, h[10, 22], 5);
    }

    [Fact]
    public void W1_AHitBeatsANearerMissAndTheHighestHitWins()
    {
        Terrain terrain = null;
        LoadScene(() =>
        {
            terrain = MakeTerrain();
            GameObject asset = new GameObject("MapAsset");
            Box(asset, new Vector3(132, 10, 77), new Vector3(8, 16, 2));  // tall wall at z 76..78, beside the deck, top 18
            Box(asset, new Vector3(132, 4.5f, 82), new Vector3(8, 5, 8)); // deck under the samples, top 7
            Box(asset, new Vector3(133, 5, 83), new Vector3(4, 8, 4));    // post on the deck, x and z 131..135, top 9
            Add<TerrainAssetConnector>("Connector")
                .Set("terrain", terrain).Set("mapAsset", asset.transform).Set("transitionDistance", 8f);
        });

        // Point (130, 84) is h[17, 15], from (84 - 50) / 2 and (130 - 100) / 2; the deck top at 7
        // m minus the 2 m base over 20 m gives 0.25. Point (132, 82) is h[16, 16], where the post
        // top at 9 m gives 0.35.
        float[,] h = terrain.terrainData.GetHeights(0, 0, 33, 33);
        Assert.Equal(0.25f, h[17, 15], 5);                // (130, 84): the deck hit, not the nearer wall's top
        Assert.Equal((9f - 2f) / 20f, h[16, 16], 5);       // (132, 82): the post above the deck
    }

    /// <summary>
    /// Creates a named object with the component attached and returns that component.
    /// </summary>
    static T Add<T>(string name) where T : Component => new GameObject(name, typeof(T)).GetComponent<T>();

    [Fact]
    public void W2_CoinsItemsAndRampsArePlacedOnTheTerrainAsTheirSettingsSay()
    {
        // The slope rises along x as x / 64, reaching 32 / 64 = 0.5 (10 m) at the far edge.
        var slope = new float[33, 33];
        for (int z = 0; z < 33; z++)
            for (int x = 0; x < 33; x++)
                slope[z, x] = x / 64f;
        Terrain terrain = null;
        // A fixed seed makes the random placement repeatable.
        Random.InitState(42);
        LoadScene(() =>
        {
            terrain = MakeTerrain(slope);
            Add<LoadCoinOnMapTerrain>("Coins").Set("map", terrain.gameObject)
                .Set("coinPrefab", new List<GameObject> { Host.MakePrefab("Coin"), Host.MakePrefab("Coin") });
            Add<LoadRandomlyItemTerrain>("Items").Set("map", terrain.gameObject).Set("itemPrefab", Host.MakePrefab("Box")).countInLevel = 4;
            Transform spot = new GameObject("Spot").transform;
            spot.SetPositionAndRotation(new Vector3(1, 2, 3), Quaternion.Euler(0, 45, 0));
            LoadRandomlyItemTerrain manual = Add<LoadRandomlyItemTerrain>("ManualItems").Set("map", terrain.gameObject)
                .Set("itemPrefab", Host.MakePrefab("Box")).Set("itemsManualPos", new List<Transform> { spot });
            // Manual placement uses the listed spot; with only one spot, a single item is expected
            // even though the count is 4.
            manual.SetManualPos = true;
            manual.countInLevel = 4;
            LoadRamp listed = Add<LoadRamp>("Ramps").Set("rampPrefab", Host.MakePrefab("Ramp"));
            listed.rampsPosition = new List<Vector3> { new Vector3(5, 0, 5) };
            listed.rampsRotation = new List<Vector3> { new Vector3(0, 30, 0) };
            LoadRamp byTransform = Add<LoadRamp>("Ramps2").Set("rampPrefab", Host.MakePrefab("Ramp"));
            // This loader takes its ramp from the transform list rather than from position and
            // rotation lists.
            byTransform.UseTransformInstead = true;
            byTransform.rampsTransform = new List<Transform> { new GameObject("RampSpot").transform };
            byTransform.rampsTransform[0].rotation = Quaternion.Euler(0, 120, 0);
        });

        // Inside the 10 m border, resting half an item (2.5 m) above the ground of the terrain at y 2.
        void OnGround(Vector3 p)
        {
            // The terrain spans x 100..164 and z 50..114, so a 10 m border leaves 110..154 and
            // 60..104.
            Assert.True(p.x >= 110 && p.x <= 154 && p.z >= 60 && p.z <= 104);
            // SampleHeight is relative to the terrain, so the 2 m base is added back, then 2.5 m
            // on top.
            Assert.Equal(terrain.SampleHeight(p) + 2f + 2.5f, p.y, 4);
        }
        // GetComponentsInChildren lists the loader's own transform first, and Skip(1) drops it to
        // leave only the placed objects.
        Transform[] Placed(string loader) => GameObject.Find(loader).GetComponentsInChildren<Transform>().Skip(1).ToArray();
        // Coins form columns that share an x: five columns of 3 to 5 coins, each spaced 5 m in z
        // from the first.
        var columns = Placed("Coins").GroupBy(t => t.position.x).ToList();
        Assert.Equal(5, columns.Count);
        foreach (var column in columns)
        {
            Vector3 first = column.First().position;
            OnGround(first);
            Assert.InRange(column.Count(), 3, 5);
            Assert.Equal(Enumerable.Range(0, column.Count()).Select(k => first + new Vector3(0, 0, 5 * k)), column.Select(t => t.position));
        }
        Assert.Equal(4, Placed("Items").Length);
        Assert.All(Placed("Items"), t => OnGround(t.position));
        // The manual item keeps the spot's position and its 45° yaw.
        Transform placed = Assert.Single(Placed("ManualItems"));
        Assert.Equal(new Vector3(1, 2, 3), placed.position);
        Assert.Equal(45f, placed.eulerAngles.y, 3);

        // The listed ramp keeps its position exactly as given.
        Assert.Equal(new Vector3(5, 0, 5), Placed("Ramps")[0].position);
        Assert.Equal(300f, Placed("Ramps")[0].eulerAngles.y, 3);
        Assert.Equal(30f, Placed("Ramps2")[0].eulerAngles.y, 3);
    }

    // A cave along z 0..40 (sun dimmer, exit volume), a flash zone at its mouth (z 36..40), the car at z -10
    // with the wall shader script, the speed distortion UI and a dissolving wall.
    void MakeCave()
    {
        // The NetworkManager is part of the scene, so each W3 test can start it as host or as
        // client.
        new GameObject("NetworkManager", typeof(NetworkManager));
        Light sun = Add<Light>("Sun");
        sun.intensity = 2f;
        GameObject exit = new GameObject("Exit");
        exit.transform.position = new Vector3(0, 0, 40);
        // One trigger spanning z 0..40 carries the sun dimmer, the volume and the blend; the blend
        // measures toward Exit at z 40 over at most 40 m.
        GameObject cave = Trigger("Cave", new Vector3(0, 1, 20), new Vector3(20, 6, 40), typeof(CaveSunDimmer), typeof(Volume), typeof(VolumeAsymmetricBlend));
        cave.GetComponent<CaveSunDimmer>().Set("sunLight", sun).Set("insideIntensity", 0.25f).Set("fadeDuration", 0.5f);
        cave.GetComponent<VolumeAsymmetricBlend>().Set("exitTarget", exit.transform).Set("maxDistance", 40f);
        // The flash zone spans z 36..40, at the cave mouth.
        GameObject flash = Trigger("ExitFlash", new Vector3(0, 1, 38), new Vector3(20, 6, 4), typeof(Light), typeof(CaveExitFlash));
        flash.GetComponent<CaveExitFlash>().Set("flashLight", flash.GetComponent<Light>()).Set("maxIntensity", 1000f).Set("fadeDuration", 0.5f);

        // The car is kinematic with its controller off, so DriveTo moves it just by setting its
        // position.
        GameObject car = new GameObject("Car", typeof(Rigidbody), typeof(BoxCollider), typeof(NetworkObject), typeof(CarController), typeof(ShaderUpdateWall));
        car.transform.position = new Vector3(0, 1, -10);
        car.GetComponent<Rigidbody>().isKinematic = true;
        car.GetComponent<CarController>().enabled = false;
        car.GetComponent<ShaderUpdateWall>().targetMaterial = wallMaterial;
        Add<SpeedDistortionEffect>("SpeedFx").Set("uiMaterial", distortion);
        // The wall sits at z 80, outside every trigger, and is only dissolved through Trigger.
        new GameObject("Wall", typeof(BoxCollider), typeof(MeshRenderer), typeof(NetworkObject), typeof(TriggerDissolve)).transform.position = new Vector3(0, 1, 80);
    }

    static GameObject Trigger(string name, Vector3 center, Vector3 size, params Type[] components)
    {
        GameObject go = new GameObject(name, components);
        go.transform.position = center;
        // The box collider is added after the listed components and then made a trigger.
        BoxCollider box = go.AddComponent<BoxCollider>();
        (box.size, box.isTrigger) = (size, true);
        return go;
    }

    static void DriveTo(string car, float z, float seconds = 0.1f)
    {
        // Places the object at x 0, y 1 and the given z, then runs for the given time.
        GameObject.Find(car).transform.position = new Vector3(0, 1, z);
        Host.Run(seconds);
    }

    static float Sun => GameObject.Find("Sun").GetComponent<Light>().intensity;
    static float Flash => GameObject.Find("ExitFlash").GetComponent<Light>().intensity;
    static float Weight => GameObject.Find("Cave").GetComponent<Volume>().weight;

    [Fact]
    public void W3_ThroughTheCaveSunFlashVolumeAndShadersFollowTheCar()
    {
        LoadScene(MakeCave);
        NetworkManager.Singleton.StartHost();
        Host.Step();
        // Before the car enters, the sun is at 2, the flash is off and the volume weight is 0.
        Assert.Equal((2f, 0f, 0f), (Sun, Flash, Weight));

        // The car stays at z 10 for 0.6 s, longer than the 0.5 s fade, so the sun has reached
        // 0.25. The weight is 1 - 30 / 40 = 0.25, from 30 m left to the exit over 40 m.
        DriveTo("Car", 10, 0.6f);
        Assert.Equal(0.25f, Sun);
        Assert.Equal(0.25f, Weight, 4);
        // At z 38 the car is inside the flash zone, so the flash is at its 1000 maximum and the
        // weight is 1 - 2 / 40 = 0.95.
        DriveTo("Car", 38);
        Assert.Equal(1000f, Flash);
        Assert.Equal(0.95f, Weight, 4);
        // At z 60, 0.25 s in, both 0.5 s fades are partway, so the flash and sun lie between their
        // ends; the weight is already 0.
        DriveTo("Car", 60, 0.25f);
        Assert.InRange(Flash, 1f, 999f);
        Assert.InRange(Sun, 0.3f, 1.95f);
        Assert.Equal(0f, Weight);
        Host.Run(0.5f);
        Assert.Equal((2f, 0f), (Sun, Flash));
        // _PlayerPos holds the car position (0, 1, 60) with w 0.
        Assert.Equal(new Vector4(0, 1, 60, 0), wallMaterial.GetVector("_PlayerPos"));

        // The new strength reaches the material's _Strength after one frame.
        GameObject.Find("SpeedFx").GetComponent<SpeedDistortionEffect>().strength = 1.5f;
        Host.Step();
        Assert.Equal(1.5f, distortion.GetFloat("_Strength"));

        GameObject wall = GameObject.Find("Wall");
        wall.GetComponent<TriggerDissolve>().Trigger();
        Host.Run(0.5f);
        // Halfway through the dissolve, the collider is off, the object is still spawned and
        // _DissolveAmount in the renderer's property block is about 0.5.
        Assert.False(wall.GetComponent<BoxCollider>().enabled);
        Assert.True(wall.GetComponent<NetworkObject>().IsSpawned);
        var block = new MaterialPropertyBlock();
        wall.GetComponent<Renderer>().GetPropertyBlock(block);
        Assert.Equal(0.5f, block.GetFloat("_DissolveAmount"), 2);
        Host.Run(0.6f);
        // After 1.1 s in total, the wall has been destroyed.
        Assert.True(wall == null);
    }

    [Fact]
    public void W3_ACrateNeitherDimsNorFlashesNorBlends()
    {
        LoadScene(MakeCave);
        // A kinematic body without a CarController leaves the sun, flash and weight at rest at
        // each of the three spots.
        GameObject crate = new GameObject("Crate", typeof(Rigidbody), typeof(BoxCollider));
        crate.GetComponent<Rigidbody>().isKinematic = true;
        foreach (float z in new[] { 10f, 38f, 60f })
        {
            DriveTo("Crate", z, 0.6f);
            Assert.Equal((2f, 0f, 0f), (Sun, Flash, Weight));
        }
    }

    [Fact]
    public void W3_OnAClientTheServersCarLeavesTheWallAndTriggerDoesNothing()
    {
        LoadScene(MakeCave);
        // The network starts as a client here, not as host.
        NetworkManager.Singleton.StartClient();
        GameObject wall = GameObject.Find("Wall");
        wall.GetComponent<TriggerDissolve>().Trigger();
        // On the client, 1.5 s with the car inside the cave leaves _PlayerPos unset, and Trigger
        // neither sets isTriggered nor turns off the wall's collider.
        DriveTo("Car", 5, 1.5f);
        Assert.Equal(default(Vector4), wallMaterial.GetVector("_PlayerPos"));
        Assert.False(wall.GetComponent<TriggerDissolve>().isTriggered.Value);
        Assert.True(wall.GetComponent<BoxCollider>().enabled);
    }
}
