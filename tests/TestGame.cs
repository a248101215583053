// Starts the plugin once per test run, as the example does, in a fresh game folder, and keeps
// what it logs so that tests can read the lines written since a point.
using System;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestGame
{
    private static readonly StringBuilder s_log = new();
    private static readonly object s_lock = new();

    public static string GameFolder { get; } = Path.Combine(Path.GetTempPath(), "lotrstuff-tests-" + Guid.NewGuid().ToString("N"));
    public static string ConfigFolder => Path.Combine(GameFolder, "BepInEx", "config");
    public static string YamlFolder => Path.Combine(ConfigFolder, "WelriDor", "LoTRStuff");

    /// <summary>What the plugin logged while it started, before the world loaded.</summary>
    public static string StartLog { get; }

    static TestGame()
    {
        System.Console.SetOut(new StringWriter(s_log));
        Host.StartPlugin(GameFolder);
        StartLog = s_log.ToString();
        Host.ShowMainMenu();
        Host.LoadWorld();
        Host.SpawnPlayer();
    }

    public static void EnsureStarted()
    {
    }

    public static int LogMark()
    {
        lock (s_lock) return s_log.Length;
    }

    public static string LogSince(int mark)
    {
        lock (s_lock) return s_log.ToString(mark, s_log.Length - mark);
    }

    public static string YamlPath(string fileName) => Path.Combine(YamlFolder, fileName);
}
