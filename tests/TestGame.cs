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

    /// <summary>Writes a settings file as a player would; disposing puts the old text back.</summary>
    public static IDisposable EditYaml(string fileName, string text)
    {
        string path = YamlPath(fileName);
        string old = File.ReadAllText(path);
        File.WriteAllText(path, text);
        return new Restore(() => File.WriteAllText(path, old));
    }

    /// <summary>The value written for a key of an entry in a settings file, without its comment.</summary>
    public static string YamlValue(string fileName, string entry, string key)
    {
        string[] lines = File.ReadAllLines(YamlPath(fileName));
        int start = Array.IndexOf(lines, entry + ":");
        for (int i = start + 1; start >= 0 && i < lines.Length && (lines[i].Length == 0 || lines[i][0] == ' '); i++)
            if (lines[i].TrimStart().StartsWith(key + ":"))
                return lines[i].Split('#')[0].Substring(lines[i].IndexOf(':') + 1).Trim();
        return null;
    }

    /// <summary>Wakes a new ObjectDB holding the current items, as the game does when a scene loads.</summary>
    public static ObjectDB AwakeObjectDB()
    {
        UnityEngine.GameObject go = new("ObjectDB");
        go.SetActive(false);
        ObjectDB objectDB = go.AddComponent<ObjectDB>();
        objectDB.m_items.AddRange(ObjectDB.instance.m_items);
        objectDB.m_StatusEffects.AddRange(ObjectDB.instance.m_StatusEffects);
        go.SetActive(true);
        return objectDB;
    }

    /// <summary>Runs frames of 0.1 s, waiting a little between them, until the condition holds.</summary>
    public static bool RunFramesUntil(Func<bool> condition, int maxFrames = 100)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            Host.RunFrames(1);
            if (condition()) return true;
            System.Threading.Thread.Sleep(50);
        }
        return false;
    }

    private sealed class Restore : IDisposable
    {
        private readonly Action m_action;

        public Restore(Action action) => m_action = action;

        public void Dispose() => m_action();
    }
}
