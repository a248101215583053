using BepInEx.Configuration;
using LoTRStuff;
using HarmonyLib;
using ItemManager;
using UnityEngine;

namespace LoTRStuff.Registration
{
    /// <summary>
    /// Helpers for binding BepInEx config entries in the mod's config file, either local or synced
    /// with the server.
    /// </summary>
    public static class Config
    {
        // ===== CONFIGURATION METHODS =====

        /// <summary>
        /// Creates a local client-side config (does not sync with server).
        /// Uses the mod's single config file.
        /// </summary>
        public static ConfigEntry<T> LocalConfig<T>(string section, string key, T defaultValue, string description)
        {
            // Every helper returns null when the plugin context is not set yet. Callers must check
            // the result before using it.
            if (LoTRStuffPlugin.context == null) return null;
            return LoTRStuffPlugin.context.Config.Bind<T>(section, key, defaultValue, description);
        }

        /// <summary>
        /// Creates a local client-side config with detailed description (does not sync with server).
        /// </summary>
        public static ConfigEntry<T> LocalConfig<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            // Only this overload also checks that Config itself is not null.
            if (LoTRStuffPlugin.context == null || LoTRStuffPlugin.context.Config == null) return null;
            return LoTRStuffPlugin.context.Config.Bind<T>(section, key, defaultValue, description);
        }

        /// <summary>
        /// Creates a config that is synchronized with the server.
        /// </summary>
        public static ConfigEntry<T> SyncConfig<T>(string section, string key, T defaultValue, string description)
        {
            if (LoTRStuffPlugin.context == null) return null;
            // The plain string description is wrapped in a ConfigDescription so both SyncConfig
            // overloads go through the same context.config call with synced set to true.
            return LoTRStuffPlugin.context.config<T>(section, key, defaultValue, new ConfigDescription(description), synchronizedSetting: true);
        }

        /// <summary>
        /// Creates a config with detailed description that is synchronized with the server.
        /// </summary>
        public static ConfigEntry<T> SyncConfig<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            if (LoTRStuffPlugin.context == null) return null;
            return LoTRStuffPlugin.context.config<T>(section, key, defaultValue, description, synchronizedSetting: true);
        }

        // ===== REGISTRATION METHOD =====

        public static void RegisterAll(ConfigFile config, string modGuid)
        {
            // Returns early when there is no plugin context. Apart from that, the method currently
            // registers nothing.
            if (LoTRStuffPlugin.context == null) return;
        }
    }
}
