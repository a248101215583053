// Stand-in for Unity's runtime services: frame loop, time, input, random numbers, logging and
// math types. The host (example or test) runs frames through EngineLoop.RunFrame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>The player loop that Unity runs; a host calls RunFrame once per frame.</summary>
    public static class EngineLoop
    {
        internal static readonly List<Coroutine> s_coroutines = new();

        public static void RunFrame(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (MonoBehaviour behaviour in Object.s_alive.OfType<MonoBehaviour>().ToList())
                if (behaviour.m_awoken && behaviour.m_gameObject.activeInHierarchy)
                    MonoBehaviour.CallMessage(behaviour, "Update");
            foreach (Coroutine coroutine in s_coroutines.ToList())
                if (!coroutine.Step()) s_coroutines.Remove(coroutine);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Random
    {
        private static readonly System.Random s_random = new();

        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)s_random.NextDouble() * (maxInclusive - minInclusive);

        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : s_random.Next(minInclusive, maxExclusive);
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    /// <summary>Keys are pressed and released by the host; GetKeyDown holds for the frame of the press.</summary>
    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> s_held = new();

        public static void PressKey(KeyCode key) => s_held[key] = Time.frameCount;

        public static void ReleaseKey(KeyCode key) => s_held.Remove(key);

        public static bool GetKey(KeyCode key) => s_held.ContainsKey(key);

        public static bool GetKeyDown(KeyCode key) => s_held.TryGetValue(key, out int frame) && frame == Time.frameCount;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// The stack trace is always empty, and nothing is written to a console or log file; Unity
        /// passes the real stack trace and also writes the message to its log.
        /// </summary>
        internal static void Log(object message, LogType type) =>
            logMessageReceived?.Invoke(message?.ToString() ?? "Null", "", type);
    }

    public class Debug
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Log(object message) => Application.Log(message, LogType.Log);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogWarning(object message) => Application.Log(message, LogType.Warning);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogError(object message) => Application.Log(message, LogType.Error);
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.s_alive.OfType<T>().ToArray();
    }

    [Serializable]
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 up => new(0, 1, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        /// <summary>
        /// This compares components exactly, while Unity's Vector3 == treats vectors closer than a
        /// very small distance as equal.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    [Serializable]
    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity => new() { w = 1 };
    }

    public class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;

        public HeaderAttribute(string header) => this.header = header;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip) => this.tooltip = tooltip;
    }
}
