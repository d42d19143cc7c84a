using System;
using System.IO;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test starts on an empty engine (Host.Reset) with its own save folder, and the game's
/// scenes registered as the example registers them.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "kart-tests-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath);
        Host.Reset();
        KartScenes.Register();
    }

    public void Dispose()
    {
        Host.Reset();
        if (Directory.Exists(dataPath))
            Directory.Delete(dataPath, true);
    }
}

/// <summary>Reads what the game stored in a field, private ones included.</summary>
public static class FieldReader
{
    public static T Get<T>(this object target, string field) => (T)SceneFile.Field(target, field).GetValue(target);
}
