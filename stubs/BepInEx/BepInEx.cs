// Stand-in for the BepInEx mod loader: the plugin attribute and base class, paths, the loader
// that adds plugins to a manager GameObject, main-thread marshalling, and keyboard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public static class Paths
    {
        /// <summary>Set by the host before any plugin type is touched.</summary>
        public static string ConfigPath { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = Logging.Logger.CreateLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), false, info);
        }

        public ConfigFile Config { get; }

        protected ManualLogSource Logger { get; }
    }

    /// <summary>Loads plugins the way the loader does: one manager GameObject that carries them all.</summary>
    public static class Chainloader
    {
        public static BaseUnityPlugin LoadPlugin(Type pluginType)
        {
            if (ThreadingHelper.Instance == null)
            {
                new UnityLogSource();
                GameObject manager = new("BepInEx_Manager");
                ThreadingHelper.Instance = manager.AddComponent<ThreadingHelper>();
            }
            BepInPlugin info = pluginType.GetCustomAttribute<BepInPlugin>();
            Logging.Logger.CreateLogSource("BepInEx").LogInfo($"Loading [{info.Name} {info.Version}]");
            return (BaseUnityPlugin)ThreadingHelper.Instance.gameObject.AddComponent(pluginType);
        }
    }

    /// <summary>Runs work queued from other threads on the main thread, once per frame.</summary>
    public sealed class ThreadingHelper : MonoBehaviour, ISynchronizeInvoke
    {
        private readonly ConcurrentQueue<Action> m_queue = new();
        private Thread m_mainThread;

        public static ThreadingHelper Instance { get; internal set; }

        public static ISynchronizeInvoke SynchronizingObject => Instance;

        private void Awake() => m_mainThread = Thread.CurrentThread;

        private void Update()
        {
            while (m_queue.TryDequeue(out Action action)) action();
        }

        public bool InvokeRequired => Thread.CurrentThread != m_mainThread;

        /// <summary>
        /// Always queues the call for the next Update and returns null, even on the main thread;
        /// BepInEx's helper returns an IAsyncResult that EndInvoke can wait on.
        /// </summary>
        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            m_queue.Enqueue(() => method.DynamicInvoke(args));
            return null;
        }

        public object EndInvoke(IAsyncResult result) => null;

        /// <summary>
        /// Runs the delegate at once on the calling thread, even off the main thread, whereas
        /// BepInEx's Invoke waits for the main thread to run it.
        /// </summary>
        public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);
    }

    public interface IInputSystem
    {
        IEnumerable<KeyCode> SupportedKeyCodes { get; }
    }

    public static class UnityInput
    {
        private sealed class LegacyInput : IInputSystem
        {
            public IEnumerable<KeyCode> SupportedKeyCodes => Enum.GetValues<KeyCode>();
        }

        public static IInputSystem Current { get; } = new LegacyInput();
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// A plain sequence here; BepInEx's LogLevel is a flags enum that also has None and All.
    /// </summary>
    public enum LogLevel { Fatal, Error, Warning, Message, Info, Debug }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        /// <summary>Written to standard output in the loader's console layout.</summary>
        public void Log(LogLevel level, object data) =>
            System.Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");

        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }

    /// <summary>Carries the engine's log messages into the loader's log.</summary>
    public class UnityLogSource
    {
        private static readonly ManualLogSource s_source = new("Unity Log");

        public UnityLogSource() => Application.logMessageReceived += OnUnityLogMessageReceived;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void OnUnityLogMessageReceived(string message, string stackTrace, LogType type) =>
            s_source.Log(type switch
            {
                LogType.Error or LogType.Assert or LogType.Exception => LogLevel.Error,
                LogType.Warning => LogLevel.Warning,
                _ => LogLevel.Info
            }, message);
    }
}
