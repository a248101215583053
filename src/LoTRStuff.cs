/*
 * Loads the mod: Awake binds server-synced config entries, sets up the YAML data, caches the
 * embedded asset bundle, registers items, attacks, creatures, effects and pieces from it, applies
 * Harmony patches and starts file watchers. The watchers feed ReadConfigValues, which reloads the
 * .cfg file or re-applies the matching YAML file, each kind throttled to once per second. On every
 * new connection both peers send ModVersion over a custom RPC. A mismatch stores a message that
 * the connect-error screen shows, and the server keeps the peers whose version matched until they
 * disconnect.
 */
using System;
using BepInEx;
using HarmonyLib;
using BepInEx.Configuration;
using System.IO;
using BepInEx.Logging;
using JetBrains.Annotations;
using LoTRStuff.Utils;
using ServerSync;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace LoTRStuff
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class LoTRStuffPlugin : BaseUnityPlugin
    {
        internal const string ModName = "LoTRStuff";
        internal const string ModVersion = "1.0.8";
        internal const string Author = "WelriDor";
        private const string ModGUID = Author + "." + ModName;
        private static string ConfigFileName = ModGUID + ".cfg";
        /// <summary>
        /// Full path of the .cfg file; ReadConfigValues checks that it exists before reloading.
        /// </summary>
        private static string ConfigFileFullPath = BepInEx.Paths.ConfigPath + Path.DirectorySeparatorChar + ConfigFileName;

        /// <summary>
        /// Set by RPC_LoTRStuff_Version on a version mismatch and appended to the failure text by
        /// ShowConnectionError; it stays empty until a mismatch occurs.
        /// </summary>
        internal static string ConnectionError = "";

        internal static LoTRStuffPlugin context;

        public static readonly ManualLogSource LoTRStuffLogger =
            BepInEx.Logging.Logger.CreateLogSource(ModName);

        /// <summary>
        /// MinimumRequiredVersion equals CurrentVersion, so the sync check accepts no version other
        /// than this exact one.
        /// </summary>
        private static readonly ConfigSync ConfigSync = new(ModGUID) { DisplayName = ModName, CurrentVersion = ModVersion, MinimumRequiredVersion = ModVersion, ModRequired = true };

        public const string bundleName = "lotrs_bundle";

        #region Fields

        private readonly Harmony _harmony = new(ModGUID);
        private readonly object _reloadLock = new();

        // Caching
        private static readonly Dictionary<string, AssetBundle> _assetBundleCache = new();

        // Watchers
        private FileSystemWatcher _configWatcher;
        private FileSystemWatcher _yamlWatcher;

        // Reload timers
        private DateTime _lastConfigReloadTime;
        /// <summary>
        /// Starts at MinValue so the first YAML event is never throttled.
        /// </summary>
        private static DateTime _lastYamlReload = DateTime.MinValue;
        /// <summary>
        /// A DateTime tick is 100 nanoseconds, so 10,000,000 ticks make one second;
        /// ReadConfigValues compares this against raw tick differences.
        /// </summary>
        private const long RELOAD_DELAY = 10000000; // 1 second ticks
        #endregion Fields

        #region YAMLS

        /// <summary>
        /// Created in Awake with the shared ConfigSync; ReloadAndApply runs on it when a file
        /// ending in Items.yml changes.
        /// </summary>
        public static YAML.Item ItemYaml;
        
        #endregion
        
        /// <summary>
        /// Order matters here: saving is paused while entries are bound, and the bundle is cached
        /// before VanillaShaders and each Registration call receive its name. Harmony patches and
        /// watchers start only after every registration step.
        /// </summary>
        public void Awake()
        {
            // With SaveOnConfigSet on, binding each new entry would write the file once per entry,
            // so it is switched off here and one Config.Save runs at the end.
            bool saveOnConfigSet = Config.SaveOnConfigSet;
            Config.SaveOnConfigSet = false;
            context = this;
            // Bound first and registered as the locking entry, so ConfigSync uses its value to
            // decide who may change synced settings.
            _serverConfigLocked = config("01 - General", "01 - Lock Configuration", true, "Whether to enable or disable if the configuration is locked in which only server admins can change");
            ConfigSync.AddLockingConfigEntry(_serverConfigLocked);
            
            // Register all config entries
            Registration.Config.RegisterAll(Config, ModGUID);
            
            
            // Define your YAML file
            ItemYaml = new("Items", ConfigSync);

            // set initial values for these and update them later this avoid unhandled errors on game load due to yaml not loaded
            YAML.Piece.Initialize(ConfigSync);
            YAML.Attack.Initialize(ConfigSync);
            YAML.Creature.Initialize(ConfigSync);

            // cache the bundle we have
            GetAssetBundle(bundleName);
            
            // Log silent warnings to ignore "failed to internalize" and "shader global dependency"
            // should be first configured
            VanillaShaders.InitLogFilter();
            // used to do some initial stuff for vanilla shaders and material replacer to avoid crashes on game start
            VanillaShaders.RegisterAssetBundle(bundleName);
            // Register item assets from asset bundle
            Registration.Item.RegisterAll(bundleName);
            // Register attacks assets from asset bundle
            Registration.Attack.RegisterAll(bundleName);
            // Register creatures
            Registration.Creature.RegisterAll(bundleName);
            // Registering Effects
            Registration.Effect.RegisterAll(bundleName);
            // Register pieces
            Registration.Piece.RegisterAll(bundleName);
            
            Assembly assembly = Assembly.GetExecutingAssembly();
            _harmony.PatchAll(assembly);
            SetupWatcher();
            
            Config.Save();
            // The flag is restored only if it was on before; if it started off, it stays off.
            if (saveOnConfigSet)
            {
                Config.SaveOnConfigSet = saveOnConfigSet;
            }
        }

        private void OnDestroy()
        {
            // Flushes the config with the flag paused, then stops both watchers; the
            // null-conditional calls cover a destroy before SetupWatcher ran.
            SaveWithRespectToConfigSet();
            _configWatcher?.Dispose();
            _yamlWatcher?.Dispose();
        }

        #region  AssetBundles

        /// <summary>
        /// Looks in three places in order: the static cache, bundles Unity already has loaded under
        /// the same name, and then a manifest resource of this assembly whose name ends with
        /// filename. Hits from the second and third lookups are added to the cache. Single throws
        /// when zero or several resources match; the catch turns that, or any load error, into a
        /// null return without touching the cache, so a later call tries again.
        /// </summary>
        public static AssetBundle GetAssetBundle(string filename)
        {
            // Return cached bundle
            if (_assetBundleCache.TryGetValue(filename, out AssetBundle cached))
                return cached;

            // Check loaded bundles
            AssetBundle loaded = Resources.FindObjectsOfTypeAll<AssetBundle>()
                .FirstOrDefault(a => a.name == filename);

            if (loaded != null)
            {
                _assetBundleCache[filename] = loaded;
                return loaded;
            }

            // Load from embedded resources
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                string resourceName = assembly.GetManifestResourceNames()
                    .Single(str => str.EndsWith(filename));
                
                using Stream stream = assembly.GetManifestResourceStream(resourceName);
                AssetBundle bundle = AssetBundle.LoadFromStream(stream);
                _assetBundleCache[filename] = bundle;
                return bundle;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion AssetBundles

        #region Config 

        /// <summary>
        /// Both watchers share one handler: one watches the .cfg file and the other watches *.yml
        /// files in a folder built from Author and ModName, which is created if absent.
        /// SynchronizingObject sends the events through BepInEx's ThreadingHelper instead of
        /// running the handler on the watcher's own thread.
        /// </summary>
        private void SetupWatcher()
        {
            // Config file watcher
            _configWatcher = new FileSystemWatcher(BepInEx.Paths.ConfigPath, ConfigFileName);
            _configWatcher.Changed += ReadConfigValues;
            _configWatcher.Created += ReadConfigValues;
            _configWatcher.Renamed += ReadConfigValues;
            _configWatcher.IncludeSubdirectories = false;
            _configWatcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
            _configWatcher.EnableRaisingEvents = true;

            // YAML file watcher
            string yamlPath = Path.Combine(BepInEx.Paths.ConfigPath, Author, ModName);
            if (!Directory.Exists(yamlPath)) Directory.CreateDirectory(yamlPath);
            
            _yamlWatcher = new FileSystemWatcher(yamlPath, "*.yml");
            _yamlWatcher.Changed += ReadConfigValues;
            _yamlWatcher.Created += ReadConfigValues;
            _yamlWatcher.Renamed += ReadConfigValues;
            _yamlWatcher.IncludeSubdirectories = false;
            _yamlWatcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
            _yamlWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Dispatches on the changed file's name. Names ending in .cfg reload the BepInEx config,
        /// names ending in .yml go to the matching YAML reloader, and all other names are ignored;
        /// the two kinds are throttled separately.
        /// </summary>
        private void ReadConfigValues(object sender, FileSystemEventArgs e)
        {
            if (e.Name == null) return;

            if (e.Name.EndsWith(".cfg"))
            {
                // Throttle config reloads
                DateTime now = DateTime.Now;
                // Example: after a reload at time T, an event 0.4 s later gives a delta of
                // 4,000,000, which is below RELOAD_DELAY, so it returns. The field starts at
                // default(DateTime), so the first event always passes.
                long delta = now.Ticks - _lastConfigReloadTime.Ticks;
                if (delta < RELOAD_DELAY)
                {
                    return;
                }

                lock (_reloadLock)
                {
                    // Returning here leaves _lastConfigReloadTime unchanged, so the next event is
                    // not throttled.
                    if (!File.Exists(ConfigFileFullPath))
                    {
                        LoTRStuffLogger.LogWarning("Config file does not exist. Skipping reload.");
                        return;
                    }

                    try
                    {
                        SaveWithRespectToConfigSet(reload: true);
                    }
                    catch (Exception ex)
                    {
                        LoTRStuffLogger.LogError($"Error reloading configuration: {ex.Message}");
                    }
                }

                // Stamped after the attempt even if it threw, so a broken file is retried at most
                // once per second.
                _lastConfigReloadTime = now;
                return;
            }

            // Handle YAML files
            try
            {
                if (e.Name.EndsWith(".yml"))
                {
                    // Throttle YAML reloads
                    DateTime now = DateTime.Now;
                    // Unlike the .cfg branch, this stamps the time before reloading, and one
                    // window covers all .yml files: if Attacks.yml and Items.yml change within a
                    // second, only the first is reloaded.
                    if ((now - _lastYamlReload).TotalSeconds < 1) return;
                    _lastYamlReload = now;
                    
                    // Matching uses EndsWith. A .yml file matching none of the four suffixes still
                    // resets the one-second window but triggers nothing.
                    if (e.Name.EndsWith("Attacks.yml"))
                    {
                        YAML.Attack.ReloadAndApply();
                    }
                    else if (e.Name.EndsWith("Creatures.yml"))
                    {
                        YAML.Creature.ReloadAndApply();
                    }
                    else if (e.Name.EndsWith("Items.yml"))
                    {
                        // ItemYaml is an instance field, unlike the static Attack, Creature and
                        // Piece handlers, so the call is skipped while it is unset.
                        ItemYaml?.ReloadAndApply();
                    }
                    else if (e.Name.EndsWith("Pieces.yml"))
                    {
                        YAML.Piece.ReloadAndApply();
                    }
                }
            }
            catch (Exception exception)
            {
                LoTRStuffLogger.LogError($"There was an issue loading your config: {exception.Message}");
                LoTRStuffLogger.LogError("Please check your config entries for spelling and format!");
            }
        }

        /// <summary>
        /// Helper to respect SaveOnConfigSet setting when saving or reloading config
        /// </summary>
        private void SaveWithRespectToConfigSet(bool reload = false)
        {
            // With the flag off, entries set during Reload do not write the file themselves; one
            // explicit Save follows, and the flag is restored only if it was on.
            bool saveOnConfigSet = Config.SaveOnConfigSet;
            Config.SaveOnConfigSet = false;
            if (reload)
                Config.Reload();
            Config.Save();
            if (saveOnConfigSet)
            {
                Config.SaveOnConfigSet = saveOnConfigSet;
            }
        }

        /// <summary>
        /// Appends the sync tag to the description while keeping its acceptable values and tags,
        /// binds the entry, then registers it with ConfigSync and sets whether it is synchronized.
        /// Example: the lock entry's description gains " [Synced with Server]".
        /// </summary>
        public ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description,
            bool synchronizedSetting = true)
        {
            ConfigDescription extendedDescription =
                new(
                    description.Description +
                    (synchronizedSetting ? " [Synced with Server]" : " [Not Synced with Server]"),
                    description.AcceptableValues, description.Tags);
               
            ConfigEntry<T> configEntry = Config.Bind(group, name, value, extendedDescription);

            SyncedConfigEntry<T> syncedConfigEntry = ConfigSync.AddConfigEntry(configEntry);
            syncedConfigEntry.SynchronizedConfig = synchronizedSetting;

            return configEntry;
        }

        private ConfigEntry<T> config<T>(string group, string name, T value, string description,
            bool synchronizedSetting = true)
        {
            return config(group, name, value, new ConfigDescription(description), synchronizedSetting);
        }

        private class ConfigurationManagerAttributes
        {
            // We have to implement every one of these as a separate object.
            // Configuration Manager does not take an extended class.
            [UsedImplicitly] public int? Order = null;
            [UsedImplicitly] public bool? Browsable = null;
            [UsedImplicitly] public string Category = null;
            [UsedImplicitly] public Action<ConfigEntryBase> CustomDrawer = null;
        }

        // Shortcuts

        /// <summary>
        /// Use this to set what shortcut keys are available for use.
        /// </summary>
        private class AcceptableShortcuts : AcceptableValueBase
        {
            public AcceptableShortcuts() : base(typeof(KeyboardShortcut))
            {
            }

            /// <summary>
            /// Clamp returns the value unchanged and IsValid accepts any value, so the class only
            /// contributes the list of supported key codes to the description.
            /// </summary>
            public override object Clamp(object value) => value;

            public override bool IsValid(object value) => true;

            public override string ToDescriptionString() =>
                "# Acceptable values: " + string.Join(", ", UnityInput.Current.SupportedKeyCodes);
        }

        #endregion Config

        /// <summary>
        /// You can only use the server config... if you are the server... sorry :(
        /// </summary>
        private static ConfigEntry<bool> _serverConfigLocked = null!;
    }

    /// <summary>
    /// IsKeyDown is true only on the frame the main key goes down while every modifier is held;
    /// IsKeyHeld is true on each frame the main key is held with the modifiers. A main key of None
    /// never fires, and an empty modifier set counts as held because All over no items is true.
    /// </summary>
    public static class KeyboardExtensions
    {
        public static bool IsKeyDown(this KeyboardShortcut shortcut)
        {
            return shortcut.MainKey != KeyCode.None && Input.GetKeyDown(shortcut.MainKey) &&
                   shortcut.Modifiers.All(Input.GetKey);
        }

        public static bool IsKeyHeld(this KeyboardShortcut shortcut)
        {
            return shortcut.MainKey != KeyCode.None && Input.GetKey(shortcut.MainKey) &&
                   shortcut.Modifiers.All(Input.GetKey);
        }
    }

    //show connection error
    [HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.ShowConnectError))]
    public class ShowConnectionError
    {
        /// <summary>
        /// When the failure panel is visible, this narrows the auto-size font range and appends
        /// ConnectionError on a new line, which is blank if no mismatch was recorded.
        /// </summary>
        private static void Postfix(FejdStartup __instance)
        {
            if (__instance.m_connectionFailedPanel.activeSelf)
            {
                __instance.m_connectionFailedError.fontSizeMax = 25f;
                __instance.m_connectionFailedError.fontSizeMin = 15f;
                __instance.m_connectionFailedError.text +=
                    "\n" + LoTRStuffPlugin.ConnectionError; //Adding version # mismatch to help with connection issues.
            }
        }
    }

    [HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
    public static class RegisterAndCheckVersion
    {
        private static void Prefix(ZNetPeer peer)
        {
            // Both sides register the handler and send their own version on each new connection.
            peer.m_rpc.Register("LoTRStuff_VersionCheck", RpcHandlers.RPC_LoTRStuff_Version);
            ZPackage zpackage = new();
            zpackage.Write(LoTRStuffPlugin.ModVersion);
            peer.m_rpc.Invoke("LoTRStuff_VersionCheck", zpackage);
        }
    }

    [HarmonyPatch(typeof(ZNet), nameof(ZNet.Disconnect))]
    public static class RemoveDisconnectedPeerFromVerified
    {
        private static void Prefix(ZNetPeer peer, ref ZNet __instance)
        {
            // Only the server keeps ValidatedPeers, so clients return here.
            if (!__instance.IsServer()) return;
            LoTRStuffPlugin.LoTRStuffLogger.LogInfo(
                $"Peer ({peer.m_rpc.m_socket.GetHostName()}) disconnected, removing from validated list");
            // Removes the first matching ZRpc, and does nothing if the peer was never validated.
            RpcHandlers.ValidatedPeers.Remove(peer.m_rpc);
        }
    }

    public static class RpcHandlers
    {
        public static readonly List<ZRpc> ValidatedPeers = new();

        /// <summary>
        /// Compares the remote version with ModVersion by exact string equality. Example: with
        /// local 1.0.8 and remote 1.0.9, this side's ConnectionError reads Installed 1.0.8 and
        /// Needed 1.0.9. A client then returns, while the server logs and invokes the peer's Error
        /// RPC with 3. On a match, the client only logs and the server adds the connection to
        /// ValidatedPeers.
        /// </summary>
        public static void RPC_LoTRStuff_Version(ZRpc rpc, ZPackage pkg)
        {
            var remoteVersion = pkg.ReadString();
            LoTRStuffPlugin.LoTRStuffLogger.LogInfo(
                $"Version check, local: {LoTRStuffPlugin.ModVersion},  remote: {remoteVersion}");
            if (remoteVersion != LoTRStuffPlugin.ModVersion)
            {
                LoTRStuffPlugin.ConnectionError =
                    $"LoTRStuff Installed: {LoTRStuffPlugin.ModVersion}\n Needed: {remoteVersion}";
                if (!ZNet.instance.IsServer()) return;
                LoTRStuffPlugin.LoTRStuffLogger.LogWarning(
                    $"Peer ({rpc.m_socket.GetHostName()}) has incompatible version, disconnecting...");
                rpc.Invoke("Error", 3);
            }
            else
            {
                if (!ZNet.instance.IsServer())
                {
                    LoTRStuffPlugin.LoTRStuffLogger.LogInfo("Received same version from server!");
                }
                else
                {
                    LoTRStuffPlugin.LoTRStuffLogger.LogInfo(
                        $"Adding peer ({rpc.m_socket.GetHostName()}) to validated list");
                    ValidatedPeers.Add(rpc);
                }
            }
        }
    }
}
