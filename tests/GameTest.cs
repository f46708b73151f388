using System;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the program afresh in its own save folder and drives it as the host does.
/// </summary>
public abstract class GameTest : IDisposable
{
    private readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Engine.Reset();
        SteamClient.Reset();
        Directory.CreateDirectory(dataPath);
        Application.persistentDataPath = dataPath;
        PlayerPrefs.Reload();
        SceneBuilders.RegisterAll();
    }

    public void Dispose()
    {
        if (Environment.GetEnvironmentVariable("TEST_LOG") != null) File.AppendAllLines(Environment.GetEnvironmentVariable("TEST_LOG"), Engine.Output);
        Engine.Reset();
        Directory.Delete(dataPath, true);
    }

    /// <summary>Writes a save as the game would, then loads the scene.</summary>
    protected void Start(string scene, Action<PlayerData> save = null)
    {
        var data = new PlayerData { maxStage = 1, currentStage = 1, pilot = 1, musicSound = 1f, sfxSound = 1f, isKeyAni = true, typeOfResolution = 2 };
        save?.Invoke(data);
        File.WriteAllText(Path.Combine(dataPath, "save.json"), JsonUtility.ToJson(data));
        // The achievement manager has its stats before any screen, as after the title.
        for (int i = 0; i < 10 && !SteamAchievementManager.Instance.IsReady; i++) Engine.RunFrames(1);
        Engine.LoadNow(scene);
        Engine.RunFrames(3);
    }

    protected static void Do(string command) => Program.Run(command);

    /// <summary>Clicks a map tile and lets the teleport finish.</summary>
    protected static void Tile(int row, int col)
    {
        Do($"tile {row} {col}");
        Engine.RunSeconds(1.5f);
    }

    protected static int Played(string clip) { lock (Engine.Output) return Engine.Output.Count(l => l.StartsWith("[speaker]") && l.Contains($" plays {clip} ")); }

    // The network clients log from their own threads, so the output is read under its lock.
    protected static bool Logged(string text) { lock (Engine.Output) return Engine.Output.Any(l => l.Contains(text)); }

    protected static bool Unlocked(string id) => SteamUserStats.GetAchievement(id, out bool done) && done;

    protected static T Find<T>(string name = null) where T : Component =>
        UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(c => name == null || c.name == name);

    protected static string Scene => Engine.ActiveScene;
}
