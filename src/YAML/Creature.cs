/*
 * Holds per-prefab creature settings in a dictionary backed by a commented YAML file in the
 * BepInEx config folder, and mirrors them from server to clients through a ServerSync custom
 * synced value. Initialize creates the synced value and loads the file. RegisterCreature collects
 * built-in defaults, and FinalizeAndSave merges them under whatever the file already holds, saving
 * only when something new was added. On the server, loading or saving publishes YAML text to the
 * synced value. Clients apply received text in OnYamlDataChanged, and consumers read entries
 * through GetConfig and react to OnConfigReloaded.
 */
using BepInEx;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using ServerSync;
using UnityEngine;

namespace LoTRStuff.YAML
{
    public static class Creature
    {
        /// <summary>
        /// Raised after ReloadAndApply has reloaded the file and after a client has applied synced
        /// data. Handlers should re-read values through GetConfig, because the dictionary object
        /// itself is replaced.
        /// </summary>
        public static event Action OnConfigReloaded;
        /// <summary>
        /// LoadConfig creates this folder when it is absent. SaveConfig writes into it without
        /// creating it, so it relies on LoadConfig having run first.
        /// </summary>
        private static readonly string ConfigFolderPath = Path.Combine(Paths.ConfigPath, "WelriDor", "LoTRStuff");
        private static readonly string ConfigFileName = "Creatures.yml";
        private static readonly string ConfigFilePath = Path.Combine(ConfigFolderPath, ConfigFileName);

        /// <summary>
        /// Live settings keyed by prefab name. Loads and syncs replace this whole dictionary rather
        /// than merging into it, so code must not keep a reference to an old instance. The initial
        /// instance compares keys case-sensitively.
        /// </summary>
        private static Dictionary<string, CreatureConfig> _creatureConfigs = new Dictionary<string, CreatureConfig>();
        /// <summary>
        /// Stays null until Initialize runs. The null checks in LoadConfig, SaveConfig and
        /// OnYamlDataChanged let those methods run earlier without publishing anything.
        /// </summary>
        private static CustomSyncedValue<string> _syncedYamlData;
        /// <summary>
        /// True only while OnYamlDataChanged runs, including while OnConfigReloaded handlers
        /// execute. While it is set, LoadConfig and SaveConfig skip publishing, so data just
        /// received from the server is not pushed back into the synced value.
        /// </summary>
        private static bool _isUpdatingFromSync = false;

        /// <summary>
        /// The underscored convention maps a property such as StaminaRegen to stamina_regen, which
        /// matches the keys GenerateFormattedYaml writes by hand. This serializer produces only the
        /// sync payload and never the file.
        /// </summary>
        private static readonly ISerializer _serializer = Utils.YamlHelper.CreateSerializerBuilder()
            .WithNamingConvention(UnderscoredNamingConvention.Instance)
            .Build();

        /// <summary>
        /// IgnoreUnmatchedProperties lets a hand-edited file with unknown keys still load instead
        /// of throwing. The same naming convention lets this one deserializer read both the
        /// formatted file text and the compact sync payload.
        /// </summary>
        private static readonly IDeserializer _deserializer = Utils.YamlHelper.CreateDeserializerBuilder()
            .WithNamingConvention(UnderscoredNamingConvention.Instance)
            .IgnoreUnmatchedProperties()
            .Build();

        /// <summary>
        /// Subscribing before LoadConfig means a server publish during that load also raises
        /// ValueChanged. OnYamlDataChanged ignores that call because it returns early on the
        /// server.
        /// </summary>
        public static void Initialize(ConfigSync configSync)
        {
            // Server and clients pair this value by the identifier string, so the string must stay
            // the same on both sides.
            _syncedYamlData = new CustomSyncedValue<string>(configSync, "CreatureConfigYaml", "# LoTRStuff Config");
            _syncedYamlData.ValueChanged += OnYamlDataChanged;

            LoadConfig();
        }

        /// <summary>
        /// The first registration for a prefab wins and later duplicates are ignored. An entry that
        /// LoadConfig already read from the file is also kept in place of the registered one.
        /// </summary>
        public static void RegisterCreature(string prefabName, CreatureConfig config)
        {
            if (!_creatureConfigs.ContainsKey(prefabName))
            {
                _creatureConfigs[prefabName] = config;
            }
        }

        /// <summary>
        /// Merges registered defaults with the file. Worked example: registered A and B, and the
        /// file holds an edited A plus C. The result keeps the file's A, keeps C, and adds B, so
        /// configsAdded is 1 and the file is saved. The method does nothing when nothing has been
        /// registered.
        /// </summary>
        public static void FinalizeAndSave()
        {
            if (_creatureConfigs.Count > 0)
            {
                // This snapshot is required because _creatureConfigs is reassigned below, and the
                // registered defaults would otherwise be lost before the merge.
                var hardcodedConfigs = new Dictionary<string, CreatureConfig>(_creatureConfigs);

                bool fileExists = File.Exists(ConfigFilePath);
                if (fileExists)
                {
                    // This read is outside the try, so an I/O exception here is not caught by the
                    // handlers below and reaches the caller.
                    string existingContent = File.ReadAllText(ConfigFilePath);
                    try
                    {
                        var yamlConfigs = _deserializer.Deserialize<Dictionary<string, CreatureConfig>>(existingContent);
                        // A file that is empty or holds only comments deserializes to null.
                        // Treating that like an empty mapping lets every registered default be
                        // added back and the file be rewritten.
                        if (yamlConfigs != null && yamlConfigs.Count > 0)
                        {
                            _creatureConfigs = yamlConfigs;
                        }
                        else
                        {
                            // The registered entries leave the live dictionary here only briefly,
                            // because the merge loop below restores them from hardcodedConfigs.
                            _creatureConfigs = new Dictionary<string, CreatureConfig>();
                        }
                    }
                    catch (YamlException ex)
                    {
                        LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Creature.yml] YAML PARSE ERROR!");
                        LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Creature.yml] File: {ConfigFilePath}");
                        // ex.Start is the position where the parser stopped, which points the user
                        // at the broken part of their edit.
                        LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Creature.yml] Location: Line {ex.Start.Line}, Column {ex.Start.Column}");
                        LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Creature.yml] Error: {ex.Message}");
                        // Returning before the merge leaves the in-memory entries as they were and
                        // leaves the file untouched, so a user's broken edit is not overwritten by
                        // a regenerated file.
                        return;
                    }
                    catch (Exception ex)
                    {
                        LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Creature.yml] Error loading config!");
                        LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Creature.yml] File: {ConfigFilePath}");
                        LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Creature.yml] Error: {ex.Message}");
                        return;
                    }
                }

                int configsAdded = 0;
                // Only keys missing from the file are filled in. Values present in the file always
                // take precedence over the registered defaults.
                foreach (var hardcodedConfig in hardcodedConfigs)
                {
                    if (!_creatureConfigs.ContainsKey(hardcodedConfig.Key))
                    {
                        _creatureConfigs[hardcodedConfig.Key] = hardcodedConfig.Value;
                        configsAdded++;
                    }
                }

                // SaveConfig regenerates the whole file from the dictionary, which replaces the
                // user's own layout and comments. Saving only when entries were added or no file
                // existed keeps an unchanged file as the user wrote it.
                if (configsAdded > 0 || !fileExists)
                {
                    SaveConfig();
                }
            }
        }

        public static void ReloadAndApply()
        {
            // Clients in a session return here because their settings come from the server. When
            // ZNet.instance is null, for example outside a world, the file is still reloaded.
            if (ZNet.instance != null && !ZNet.instance.IsServer())
                return;

            LoadConfig();

            // The event is raised even if LoadConfig failed, because LoadConfig logs its errors
            // and does not rethrow them. Handlers then see the settings that were in place before.
            OnConfigReloaded?.Invoke();

            if (Utils.Reload.PlayerHasSpawned)
            {
                LoTRStuffPlugin.LoTRStuffLogger.LogInfo("[Creatures.yml] ✔ Config reloaded successfully");
            }
        }

        /// <summary>
        /// Returns null for an unknown prefab. The object returned is the live entry, so changing
        /// it alters the settings until the dictionary is next replaced.
        /// </summary>
        public static CreatureConfig GetConfig(string prefabName)
        {
            return _creatureConfigs.TryGetValue(prefabName, out var config) ? config : null;
        }

        private static void LoadConfig()
        {
            try
            {
                if (!Directory.Exists(ConfigFolderPath))
                {
                    Directory.CreateDirectory(ConfigFolderPath);
                }

                if (File.Exists(ConfigFilePath))
                {
                    string yamlContent = "";
                    int retries = 3;
                    // The file is read up to three times, 100 ms apart, stopping early once a read
                    // returns more than 50000 characters. Otherwise the last read is used. For
                    // example, a 30000-character file is read three times with 200 ms of total
                    // sleep.
                    for (int attempt = 0; attempt < retries; attempt++)
                    {
                        yamlContent = File.ReadAllText(ConfigFilePath);
                        if (yamlContent.Length > 50000)
                        {
                            break;
                        }
                        if (attempt < retries - 1)
                        {
                            Thread.Sleep(100);
                        }
                    }
                    // An empty read keeps the previous settings and publishes nothing.
                    if (yamlContent.Length == 0) return;
                    // If this throws, the catch below logs the error and _creatureConfigs keeps
                    // its old value, because the assignment happens only after a successful parse.
                    // A comment-only file yields an empty dictionary, so every GetConfig call
                    // returns null.
                    _creatureConfigs = _deserializer.Deserialize<Dictionary<string, CreatureConfig>>(yamlContent)
                        ?? new Dictionary<string, CreatureConfig>();

                    // Only the server publishes, and only when the text differs from the current
                    // synced value, which avoids a redundant sync round. The raw file text,
                    // comments included, is sent and parses with the same deserializer on clients.
                    if (!_isUpdatingFromSync && _syncedYamlData != null && ZNet.instance?.IsServer() == true && _syncedYamlData.Value != yamlContent)
                    {
                        _syncedYamlData.Value = yamlContent;
                    }
                }
                else
                {
                    // With no file present, this writes the current dictionary. If nothing has
                    // been loaded or registered yet, that produces only the header.
                    SaveConfig();
                }
            }
            catch (Exception ex)
            {
                LoTRStuffPlugin.LoTRStuffLogger.LogError($"Error loading creature config: {ex}");
            }
        }

        /// <summary>
        /// Writes the commented layout to disk and publishes a compact serialization instead of the
        /// file text. Errors are logged with only their message, and nothing is rethrown.
        /// </summary>
        public static void SaveConfig()
        {
            try
            {
                string yamlContent = GenerateFormattedYaml();
                File.WriteAllText(ConfigFilePath, yamlContent);

                // The serializer output differs from the file text, so the inequality check
                // compares against this string rather than the file contents.
                string serializedYaml = _serializer.Serialize(_creatureConfigs);
                if (!_isUpdatingFromSync && _syncedYamlData != null && ZNet.instance?.IsServer() == true && _syncedYamlData.Value != serializedYaml)
                {
                    _syncedYamlData.Value = serializedYaml;
                }
            }
            catch (Exception ex)
            {
                LoTRStuffPlugin.LoTRStuffLogger.LogError($"Error saving creature config: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds the file text: a header, then creatures grouped by Utils.Category.GetCategory and
        /// emitted in Utils.Category.CategoryOrder order. Only categories in that list are written,
        /// so a prefab whose category is not listed is left out of the text. Within a category,
        /// entries appear in dictionary enumeration order.
        /// </summary>
        private static string GenerateFormattedYaml()
        {
            var sb = new StringBuilder();

            sb.AppendLine("# ========================================");
            sb.AppendLine("# LoTRStuff - Creature Configuration");
            sb.AppendLine("# ========================================");
            sb.AppendLine("# Configure stats, spawning, taming, and drops for all creatures");
            sb.AppendLine("# Singleplayer: Changes take effect immediately on save");
            sb.AppendLine("# Multiplayer: Server config syncs to all clients immediately on save");
            sb.AppendLine();

            var grouped = new Dictionary<string, List<KeyValuePair<string, CreatureConfig>>>();
            foreach (var kvp in _creatureConfigs)
            {
                // Each prefab is mapped to one category label, and the label is then used as a
                // grouping key.
                string category = Utils.Category.GetCategory(kvp.Key);
                if (!grouped.ContainsKey(category)) grouped[category] = new List<KeyValuePair<string, CreatureConfig>>();
                grouped[category].Add(kvp);
            }

            foreach (string category in Utils.Category.CategoryOrder)
            {
                if (!grouped.ContainsKey(category)) continue;

                sb.AppendLine($"# ===== {category.ToUpper()} =====");
                sb.AppendLine();

                foreach (var kvp in grouped[category])
                {
                    // The prefab name becomes a top-level mapping key, and all of its settings
                    // follow at two-space indentation.
                    sb.AppendLine($"{kvp.Key}:");
                    var config = kvp.Value;

                    sb.AppendLine("  # ===== DISPLAY =====");
                    // The Default column repeats the current value rather than a separately stored
                    // default, so after a user edit it shows the edited value. PadToColumn aligns
                    // every comment at column 100.
                    sb.AppendLine($"{PadToColumn($"  name: {F(config.Name)}", 100)}# Default: {F(config.Name)} | Display name for this creature");
                    sb.AppendLine();

                    sb.AppendLine("  # ===== CREATURE STATS =====");
                    // A null value prints nothing after the colon, which YAML reads back as null.
                    // InvariantCulture keeps a dot as the decimal separator in every locale, so
                    // 1.5 never becomes 1,5.
                    sb.AppendLine($"{PadToColumn($"  health: {config.Health?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.Health?.ToString(CultureInfo.InvariantCulture)} | Creature health (1-10000)");
                    sb.AppendLine($"{PadToColumn($"  stamina: {config.Stamina?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.Stamina?.ToString(CultureInfo.InvariantCulture)} | Max stamina when mounted (1-1000)");
                    sb.AppendLine($"{PadToColumn($"  stamina_regen: {config.StaminaRegen?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.StaminaRegen?.ToString(CultureInfo.InvariantCulture)} | Stamina regen per second (0.1-100.0)");
                    sb.AppendLine($"{PadToColumn($"  stamina_regen_hungry: {config.StaminaRegenHungry?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.StaminaRegenHungry?.ToString(CultureInfo.InvariantCulture)} | Stamina regen when hungry (0.1-50.0)");
                    sb.AppendLine();

                    sb.AppendLine("  # ===== DAMAGE RESISTANCES =====");
                    sb.AppendLine($"{PadToColumn("  damage_modifiers:", 100)}# Damage type resistances");
                    // All ten damage types are always written, and absent ones are filled in as
                    // Normal, so they come back as explicit entries on the next load. Keys in
                    // DamageModifiers that are not among these ten are not written.
                    var defaultModifiers = new[] { "Blunt", "Slash", "Pierce", "Chop", "Pickaxe", "Fire", "Frost", "Lightning", "Poison", "Spirit" };
                    foreach (var modType in defaultModifiers)
                    {
                        string defaultValue = "Normal";
                        if (config.DamageModifiers != null && config.DamageModifiers.ContainsKey(modType))
                        {
                            defaultValue = config.DamageModifiers[modType];
                        }
                        sb.AppendLine($"{PadToColumn($"    {modType}: {defaultValue}", 100)}# Default: {defaultValue} | Options: Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak | Damage resistance type");
                    }
                    sb.AppendLine();

                    sb.AppendLine("  # ===== MOVEMENT - GROUND =====");
                    sb.AppendLine($"{PadToColumn($"  crouch_speed: {config.CrouchSpeed?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.CrouchSpeed?.ToString(CultureInfo.InvariantCulture)} | Crouching speed (0.1-5.0)");
                    sb.AppendLine($"{PadToColumn($"  walk_speed: {config.WalkSpeed?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.WalkSpeed?.ToString(CultureInfo.InvariantCulture)} | Walking speed (0.1-10.0)");
                    sb.AppendLine($"{PadToColumn($"  speed: {config.Speed?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.Speed?.ToString(CultureInfo.InvariantCulture)} | Base movement speed (0.1-10.0)");
                    sb.AppendLine($"{PadToColumn($"  run_speed: {config.RunSpeed?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.RunSpeed?.ToString(CultureInfo.InvariantCulture)} | Running speed (0.1-20.0)");
                    sb.AppendLine($"{PadToColumn($"  turn_speed: {config.TurnSpeed?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.TurnSpeed?.ToString(CultureInfo.InvariantCulture)} | Turn speed while walking (1-500)");
                    sb.AppendLine($"{PadToColumn($"  run_turn_speed: {config.RunTurnSpeed?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.RunTurnSpeed?.ToString(CultureInfo.InvariantCulture)} | Turn speed while running (1-500)");
                    sb.AppendLine($"{PadToColumn($"  acceleration: {config.Acceleration?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.Acceleration?.ToString(CultureInfo.InvariantCulture)} | Movement acceleration (0.1-10.0)");
                    sb.AppendLine();

                    sb.AppendLine("  # ===== MOVEMENT - JUMPING =====");
                    sb.AppendLine($"{PadToColumn($"  jump_force: {config.JumpForce?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.JumpForce?.ToString(CultureInfo.InvariantCulture)} | Vertical jump force (0-20)");
                    sb.AppendLine($"{PadToColumn($"  jump_force_forward: {config.JumpForceForward?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.JumpForceForward?.ToString(CultureInfo.InvariantCulture)} | Forward momentum when jumping (0-10)");
                    sb.AppendLine($"{PadToColumn($"  jump_force_tired_factor: {config.JumpForceTiredFactor?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.JumpForceTiredFactor?.ToString(CultureInfo.InvariantCulture)} | Jump force multiplier when tired (0-1)");
                    sb.AppendLine($"{PadToColumn($"  jump_stamina_usage: {config.JumpStaminaUsage?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.JumpStaminaUsage?.ToString(CultureInfo.InvariantCulture)} | Stamina cost per jump (0-50)");
                    sb.AppendLine($"{PadToColumn($"  air_control: {config.AirControl?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.AirControl?.ToString(CultureInfo.InvariantCulture)} | Air control while jumping (0-1)");
                    sb.AppendLine();

                    sb.AppendLine("  # ===== MOVEMENT - SWIMMING =====");
                    // bool.ToString yields True or False, and lowering the result produces true or
                    // false to match the Options text.
                    sb.AppendLine($"{PadToColumn($"  can_swim: {config.CanSwim?.ToString().ToLower()}", 100)}# Default: {config.CanSwim?.ToString().ToLower()} | Options: true, false | Can swim in water");
                    sb.AppendLine($"{PadToColumn($"  swim_depth: {config.SwimDepth?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.SwimDepth?.ToString(CultureInfo.InvariantCulture)} | Minimum water depth to swim (0.1-5.0)");
                    sb.AppendLine($"{PadToColumn($"  swim_speed: {config.SwimSpeed?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.SwimSpeed?.ToString(CultureInfo.InvariantCulture)} | Swimming speed (0.1-10.0)");
                    sb.AppendLine($"{PadToColumn($"  swim_turn_speed: {config.SwimTurnSpeed?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.SwimTurnSpeed?.ToString(CultureInfo.InvariantCulture)} | Turn speed while swimming (1-200)");
                    sb.AppendLine($"{PadToColumn($"  swim_acceleration: {config.SwimAcceleration?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.SwimAcceleration?.ToString(CultureInfo.InvariantCulture)} | Swimming acceleration (0.01-1.0)");
                    sb.AppendLine();

                    sb.AppendLine("  # ===== AI - DETECTION =====");
                    sb.AppendLine($"{PadToColumn($"  view_range: {config.ViewRange?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.ViewRange?.ToString(CultureInfo.InvariantCulture)} | How far creature can see (5-100)");
                    sb.AppendLine($"{PadToColumn($"  view_angle: {config.ViewAngle?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.ViewAngle?.ToString(CultureInfo.InvariantCulture)} | Field of view angle (10-180)");
                    sb.AppendLine($"{PadToColumn($"  hear_range: {config.HearRange?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.HearRange?.ToString(CultureInfo.InvariantCulture)} | How far creature can see (5-100)");
                    sb.AppendLine($"{PadToColumn($"  mist_vision: {config.MistVision?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.MistVision?.ToString(CultureInfo.InvariantCulture)} | Can see through mist (0-1)");
                    sb.AppendLine();

                    sb.AppendLine("  # ===== AI - AGGRESSION =====");
                    sb.AppendLine($"{PadToColumn($"  alert_range: {config.AlertRange?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.AlertRange?.ToString(CultureInfo.InvariantCulture)} | Alert range for nearby creatures (5-100)");
                    sb.AppendLine($"{PadToColumn($"  flee_if_low_health: {config.FleeIfLowHealth?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.FleeIfLowHealth?.ToString(CultureInfo.InvariantCulture)} | Flee when health below this (0-1)");
                    sb.AppendLine($"{PadToColumn($"  max_chase_distance: {config.MaxChaseDistance?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.MaxChaseDistance?.ToString(CultureInfo.InvariantCulture)} | Max distance to chase target (0-500)");
                    sb.AppendLine($"{PadToColumn($"  attack_player_objects: {config.AttackPlayerObjects?.ToString().ToLower()}", 100)}# Default: {config.AttackPlayerObjects?.ToString().ToLower()} | Options: true, false | Attacks player-built structures");
                    sb.AppendLine($"{PadToColumn($"  enable_hunt_player: {config.EnableHuntPlayer?.ToString().ToLower()}", 100)}# Default: {config.EnableHuntPlayer?.ToString().ToLower()} | Options: true, false | Actively hunts players");
                    sb.AppendLine($"{PadToColumn($"  circulate_while_charging: {config.CirculateWhileCharging?.ToString().ToLower()}", 100)}# Default: {config.CirculateWhileCharging?.ToString().ToLower()} | Options: true, false | Circles target while charging attack");
                    sb.AppendLine($"{PadToColumn($"  aggravatable: {config.Aggravatable?.ToString().ToLower()}", 100)}# Default: {config.Aggravatable?.ToString().ToLower()} | Options: true, false | Can be aggravated by nearby combat");
                    sb.AppendLine();

                    sb.AppendLine("  # ===== ENVIRONMENTAL TOLERANCES =====");
                    sb.AppendLine($"{PadToColumn($"  tolerate_fire: {config.TolerateFire?.ToString().ToLower()}", 100)}# Default: {config.TolerateFire?.ToString().ToLower()} | Options: true, false | Immune to fire damage");
                    sb.AppendLine($"{PadToColumn($"  tolerate_water: {config.TolerateWater?.ToString().ToLower()}", 100)}# Default: {config.TolerateWater?.ToString().ToLower()} | Options: true, false | Immune to water damage");
                    sb.AppendLine($"{PadToColumn($"  tolerate_smoke: {config.TolerateSmoke?.ToString().ToLower()}", 100)}# Default: {config.TolerateSmoke?.ToString().ToLower()} | Options: true, false | Immune to smoke damage");
                    sb.AppendLine($"{PadToColumn($"  tolerate_tar: {config.TolerateTar?.ToString().ToLower()}", 100)}# Default: {config.TolerateTar?.ToString().ToLower()} | Options: true, false | Immune to tar damage");
                    sb.AppendLine();

                    sb.AppendLine("  # ===== ENVIRONMENTAL AVOIDANCE =====");
                    sb.AppendLine($"{PadToColumn($"  avoid_fire: {config.AvoidFire?.ToString().ToLower()}", 100)}# Default: {config.AvoidFire?.ToString().ToLower()} | Options: true, false | Avoids fire when pathfinding");
                    sb.AppendLine($"{PadToColumn($"  afraid_of_fire: {config.AfraidOfFire?.ToString().ToLower()}", 100)}# Default: {config.AfraidOfFire?.ToString().ToLower()} | Options: true, false | Flees from fire sources");
                    sb.AppendLine($"{PadToColumn($"  avoid_water: {config.AvoidWater?.ToString().ToLower()}", 100)}# Default: {config.AvoidWater?.ToString().ToLower()} | Options: true, false | Avoids water when pathfinding");
                    sb.AppendLine();

                    sb.AppendLine("  # ===== TAMING =====");
                    sb.AppendLine($"{PadToColumn($"  can_be_tamed: {config.CanBeTamed?.ToString().ToLower()}", 100)}# Default: {config.CanBeTamed?.ToString().ToLower()} | Options: true, false | Creature can be tamed");
                    // An empty faction is written as None. After a reload the field therefore
                    // holds the literal string None rather than null or empty.
                    var fac = string.IsNullOrEmpty(config.Faction) ? "None" : config.Faction;
                    sb.AppendLine($"{PadToColumn($"  faction: {fac}", 100)}# Default: {fac} | Faction name");
                    // The same rule applies as for faction: an empty food list round-trips as the
                    // literal text None.
                    var foods = string.IsNullOrEmpty(config.FoodItems) ? "None" : config.FoodItems;
                    sb.AppendLine($"{PadToColumn($"  food_items: {foods}", 100)}# Default: {foods} | Comma-separated list of food items");
                    sb.AppendLine($"{PadToColumn($"  fed_duration: {config.FedDuration?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.FedDuration?.ToString(CultureInfo.InvariantCulture)} | Duration creature stays fed in seconds (1-7200)");
                    sb.AppendLine($"{PadToColumn($"  taming_time: {config.TamingTime?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.TamingTime?.ToString(CultureInfo.InvariantCulture)} | Time in seconds to tame (1-7200)");
                    sb.AppendLine($"{PadToColumn($"  spawns_tamed: {config.SpawnsTamed?.ToString().ToLower()}", 100)}# Default: {config.SpawnsTamed?.ToString().ToLower()} | Options: true, false | Spawns already tamed");
                    sb.AppendLine();

                    sb.AppendLine("  # ===== SPAWNING =====");
                    sb.AppendLine($"{PadToColumn($"  can_spawn: {config.CanSpawn?.ToString().ToLower()}", 100)}# Default: {config.CanSpawn?.ToString().ToLower()} | Options: true, false | Spawns naturally in world");
                    sb.AppendLine($"{PadToColumn($"  biome: {config.Biome}", 100)}# Default: {config.Biome} | Options: Meadows, BlackForest, Swamp, Mountain, Plains, Mistlands, AshLands, DeepNorth, Ocean | Biome where creature spawns");
                    sb.AppendLine($"{PadToColumn($"  specific_spawn_time: {config.SpecificSpawnTime}", 100)}# Default: {config.SpecificSpawnTime} | Options: Always, Day, Night | Time of day when creature can spawn");
                    sb.AppendLine($"{PadToColumn($"  spawn_chance: {config.SpawnChance?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.SpawnChance?.ToString(CultureInfo.InvariantCulture)} | Spawn chance percentage (0.0-100.0)");
                    sb.AppendLine($"{PadToColumn($"  maximum: {config.Maximum}", 100)}# Default: {config.Maximum} | Max creatures in area (1-100)");
                    sb.AppendLine($"{PadToColumn($"  check_spawn_interval: {config.CheckSpawnInterval}", 100)}# Default: {config.CheckSpawnInterval} | Spawn check interval in seconds (1-3600)");
                    sb.AppendLine($"{PadToColumn($"  spawn_altitude: {config.SpawnAltitude?.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.SpawnAltitude?.ToString(CultureInfo.InvariantCulture)} | Height from ground to spawn (-100.0-100.0)");
                    sb.AppendLine($"{PadToColumn($"  can_have_stars: {config.CanHaveStars}", 100)}# Default: {config.CanHaveStars} | Options: true, false | Can spawn with star levels");
                    sb.AppendLine($"{PadToColumn($"  attack_immediately: {config.AttackImmediately}", 100)}# Default: {config.AttackImmediately} | Options: true, false | Attacks on sight without hesitation");
                    sb.AppendLine($"{PadToColumn($"  forest_spawn: {config.ForestSpawn}", 100)}# Default: {config.ForestSpawn} | Options: Both, ForestOnly, OutsideForest | Forest spawn requirement");
                    sb.AppendLine($"{PadToColumn($"  specific_spawn_area: {config.SpecificSpawnArea}", 100)}# Default: {config.SpecificSpawnArea} | Options: Everywhere, Center, Edge | Area within biome where creature spawns");

                    // When a range is set, its min and max lines use fixed spacing instead of
                    // PadToColumn. When it is null, the key is written commented out, so the
                    // option stays visible but still parses as null.
                    if (config.RequiredAltitude != null)
                    {
                        sb.AppendLine($"{PadToColumn("  required_altitude:", 100)}# Default: min-max range | Altitude range required (-100 to 1000)");
                        sb.AppendLine($"    min: {config.RequiredAltitude.Min.ToString(CultureInfo.InvariantCulture)}                                                                                                    # Default: {config.RequiredAltitude.Min.ToString(CultureInfo.InvariantCulture)} | Minimum altitude");
                        sb.AppendLine($"    max: {config.RequiredAltitude.Max.ToString(CultureInfo.InvariantCulture)}                                                                                                    # Default: {config.RequiredAltitude.Max.ToString(CultureInfo.InvariantCulture)} | Maximum altitude");
                    }
                    else sb.AppendLine($"{PadToColumn("  # required_altitude:", 100)}# Altitude range required (-100 to 1000)");

                    if (config.RequiredOceanDepth != null)
                    {
                        sb.AppendLine($"{PadToColumn("  required_ocean_depth:", 100)}# Default: min-max range | Ocean depth range required (0 to 100)");
                        sb.AppendLine($"    min: {config.RequiredOceanDepth.Min.ToString(CultureInfo.InvariantCulture)}                                                                                                    # Default: {config.RequiredOceanDepth.Min.ToString(CultureInfo.InvariantCulture)} | Minimum ocean depth");
                        sb.AppendLine($"    max: {config.RequiredOceanDepth.Max.ToString(CultureInfo.InvariantCulture)}                                                                                                    # Default: {config.RequiredOceanDepth.Max.ToString(CultureInfo.InvariantCulture)} | Maximum ocean depth");
                    }
                    else sb.AppendLine($"{PadToColumn("  # required_ocean_depth:", 100)}# Ocean depth range required (0 to 100)");

                    if (config.GroupSize != null)
                    {
                        sb.AppendLine($"{PadToColumn("  group_size:", 100)}# Default: min-max range | Group size range (1 to 10)");
                        sb.AppendLine($"    min: {config.GroupSize.Min.ToString(CultureInfo.InvariantCulture)}                                                                                                    # Default: {config.GroupSize.Min.ToString(CultureInfo.InvariantCulture)} | Minimum group size");
                        sb.AppendLine($"    max: {config.GroupSize.Max.ToString(CultureInfo.InvariantCulture)}                                                                                                    # Default: {config.GroupSize.Max.ToString(CultureInfo.InvariantCulture)} | Maximum group size");
                    }
                    else sb.AppendLine($"{PadToColumn("  # group_size:", 100)}# Group size range (1 to 10)");

                    // As with faction, a missing key is written as the literal None, which is what
                    // the next load reads back.
                    var gkey = string.IsNullOrEmpty(config.RequiredGlobalKey) ? "None" : config.RequiredGlobalKey;
                    sb.AppendLine($"{PadToColumn($"  required_global_key: {gkey}", 100)}# Default: {gkey} | Options: None, defeated_eikthyr, defeated_gdking, defeated_bonemass, defeated_dragon, defeated_goblinking, defeated_queen, defeated_fader, defeated_serpent, KilledTroll, killed_surtling, KilledBat | Global key required for spawning");
                    var weather = string.IsNullOrEmpty(config.RequiredWeather) ? "None" : config.RequiredWeather;
                    sb.AppendLine($"{PadToColumn($"  required_weather: {weather}", 100)}# Default: {weather} | Options: None, Clear, Heath clear, LightRain, Rain, ThunderStorm, nofogts, SwampRain, Darklands_dark, Ashrain, Snow, SnowStorm, DeepForest Mist, Misty, Twilight_Snow, Twilight_SnowStorm, Twilight_Clear, Eikthyr, GDKing, Bonemass, Moder, GoblinKing, Crypt, SunkenCrypt | Weather required for spawning");
                    sb.AppendLine();

                    sb.AppendLine("  # ===== DROPS =====");
                    // Each drop writes an amount range and a drop chance. A null Amount writes 1.0
                    // for both bounds, and a null DropChance leaves the value empty, which parses
                    // back as null.
                    if (config.Drops != null && config.Drops.Count > 0)
                    {
                        sb.AppendLine($"{PadToColumn("  drops:", 100)}# Drops configuration for this creature ({config.Drops.Count} items configured)");
                        foreach (var kv in config.Drops)
                        {
                            string amtMin = kv.Value.Amount?.Min.ToString(CultureInfo.InvariantCulture) ?? "1.0";
                            string amtMax = kv.Value.Amount?.Max.ToString(CultureInfo.InvariantCulture) ?? "1.0";
                            string dropChance = kv.Value.DropChance?.ToString(CultureInfo.InvariantCulture);

                            sb.AppendLine($"{PadToColumn($"    {kv.Key}:", 100)}# Default: {kv.Key} | Drop item configuration");
                            sb.AppendLine($"{PadToColumn($"      amount:", 100)}# Default: min-max range | Amount range for this drop");
                            sb.AppendLine($"{PadToColumn($"        min: {amtMin}", 100)}# Default: {amtMin} | Minimum drop amount");
                            sb.AppendLine($"{PadToColumn($"        max: {amtMax}", 100)}# Default: {amtMax} | Maximum drop amount");
                            sb.AppendLine($"{PadToColumn($"      drop_chance: {dropChance}", 100)}# Default: {dropChance} | Drop chance (0.0-1.0, where 1.0 = 100%)");
                        }
                    }
                    else
                    {
                        // The empty flow mapping {} reads back as an empty drops dictionary, not
                        // null.
                        sb.AppendLine($"{PadToColumn("  drops: {}", 100)}# No drops configured for this creature");
                    }
                    sb.AppendLine();
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Appends spaces until the text reaches the column. For example, a 12-character line gets
        /// 88 spaces, so its comment starts at column 100. Text already at or beyond the column
        /// gets one space, so the following # still has the whitespace a YAML comment needs.
        /// </summary>
        private static string PadToColumn(string text, int column)
        {
            return text.Length < column ? text + new string(' ', column - text.Length) : text + " ";
        }

        private static string F(object value)
        {
            // Numbers are formatted with InvariantCulture, booleans are lowered, and null becomes
            // an empty string. For example, 2.5f becomes 2.5, true becomes true, and a null name
            // leaves the value blank.
            string result = value switch
            {
                float f => f.ToString(CultureInfo.InvariantCulture),
                double d => d.ToString(CultureInfo.InvariantCulture),
                decimal m => m.ToString(CultureInfo.InvariantCulture),
                bool b => b.ToString().ToLower(),
                _ => value?.ToString() ?? ""
            };
            return result;
        }

        private static string FB(bool? value) => value?.ToString().ToLower() ?? "false";

        private static string FN(float? value) => value?.ToString(CultureInfo.InvariantCulture) ?? "0";

        /// <summary>
        /// Runs on clients when the synced YAML changes. It replaces the local settings with
        /// the received ones, rewrites the local file in the grouped, commented layout, and then
        /// fires OnConfigReloaded. An empty value, or one the server published itself, is ignored,
        /// and the current settings stay in place.
        /// </summary>
        private static void OnYamlDataChanged()
        {
            // The server is the source of the data, so it skips its own updates, and an empty
            // value would clear every entry.
            if (_syncedYamlData == null || string.IsNullOrEmpty(_syncedYamlData.Value) || ZNet.instance?.IsServer() == true) return;
            try
            {
                // The flag is set before any write or event, so SaveConfig or LoadConfig called
                // from an OnConfigReloaded handler does not republish.
                _isUpdatingFromSync = true;
                // If parsing throws, the catch logs the error, the previous dictionary stays, and
                // neither the file nor the event is touched.
                _creatureConfigs = _deserializer.Deserialize<Dictionary<string, CreatureConfig>>(_syncedYamlData.Value)
                    ?? new Dictionary<string, CreatureConfig>();

                string yamlContent = GenerateFormattedYaml();
                // Any local edits the client made to its file are overwritten here with the
                // server's data.
                File.WriteAllText(ConfigFilePath, yamlContent);

                OnConfigReloaded?.Invoke();
            }
            catch (Exception ex)
            {
                LoTRStuffPlugin.LoTRStuffLogger.LogError($"Error applying synced creature config: {ex}");
            }
            finally
            {
                // Resetting in finally, even after an exception, lets later local loads and saves
                // publish normally again.
                _isUpdatingFromSync = false;
            }
        }
    }
}
