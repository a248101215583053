/*
 * Keeps a table of attack settings keyed by item prefab name, stored as a commented YAML file in
 * the config folder and sent from the server to clients through a synced string. Initialize wires
 * up the synced value and loads the file. RegisterAttack fills the table from code, and
 * FinalizeAndSave then merges those entries under whatever the file already holds. ReloadAndApply
 * (on a server or offline only) rereads the file and copies each entry's set fields onto the
 * matching item's shared data through ApplyStats. Clients receive the server's YAML in
 * OnYamlDataChanged, which rewrites their local file and applies it, while _isUpdatingFromSync
 * keeps that path from publishing back into the synced value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BepInEx;
using HarmonyLib;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using ServerSync;
using LoTRStuff.YAML.Utils;

namespace LoTRStuff.YAML;

public static class Attack
{
    /// <summary>
    /// The folder sits under the BepInEx config directory; LoadConfig creates it when it is
    /// missing.
    /// </summary>
    private static readonly string ConfigFolderPath = Path.Combine(Paths.ConfigPath, "WelriDor", "LoTRStuff");
    private static readonly string ConfigFileName = "Attacks.yml";
    private static readonly string ConfigFilePath = Path.Combine(ConfigFolderPath, ConfigFileName);

    /// <summary>
    /// Live table read by GetStats. LoadConfig and OnYamlDataChanged replace it wholesale, so an
    /// entry added by RegisterAttack after a load survives only if it is also in the file.
    /// </summary>
    private static Dictionary<string, AttackStats> _attackConfigs = new Dictionary<string, AttackStats>();
    /// <summary>
    /// Carries YAML text to clients. The server sets it after loads and saves, and clients react to
    /// changes in OnYamlDataChanged.
    /// </summary>
    private static CustomSyncedValue<string>? _syncedYamlData;
    private static ConfigSync? _configSync;
    /// <summary>
    /// True only while OnYamlDataChanged runs. LoadConfig and SaveConfig check it so that a write
    /// driven by sync never publishes back into the synced value.
    /// </summary>
    private static bool _isUpdatingFromSync = false;

    /// <summary>
    /// Raised after settings are applied, both on a server or offline reload and on a client sync,
    /// so other code can refresh anything derived from attack stats.
    /// </summary>
    public static event Action? OnConfigReloaded;

    /// <summary>
    /// Maps C# property names to underscore-separated YAML keys, the same style that
    /// GenerateFormattedYaml writes by hand.
    /// </summary>
    private static readonly ISerializer _serializer = YamlHelper.CreateSerializerBuilder()
        .WithNamingConvention(UnderscoredNamingConvention.Instance)
        .Build();

    /// <summary>
    /// Unknown keys in the file are skipped instead of failing the parse, so a misspelled setting
    /// is silently ignored.
    /// </summary>
    private static readonly IDeserializer _deserializer = YamlHelper.CreateDeserializerBuilder()
        .WithNamingConvention(UnderscoredNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();

    /// <summary>
    /// Must run before anything relies on sync. It registers the synced value under a fixed
    /// identifier with a comment-only default and subscribes the change handler. It then loads the
    /// file, which on the server also publishes the file's text.
    /// </summary>
    public static void Initialize(ConfigSync configSync)
    {
        _configSync = configSync;

        _syncedYamlData = new CustomSyncedValue<string>(configSync, "AttackConfigYaml", "# LoTRStuff Config");
        _syncedYamlData.ValueChanged += OnYamlDataChanged;

        LoadConfig();
    }

    /// <summary>
    /// Adds or replaces an entry defined in code, so a later registration of the same prefab name
    /// wins. These entries reach the file only through FinalizeAndSave.
    /// </summary>
    public static void RegisterAttack(string prefabName, AttackStats stats)
    {
        _attackConfigs[prefabName] = stats;
    }

    /// <summary>
    /// Merges code-registered entries with the file, and the file wins for every name both contain.
    /// Example: A and B are registered and the file holds an edited A. A keeps the file's values, B
    /// is added, addedCount is 1 and the file is rewritten. With nothing registered the method does
    /// nothing.
    /// </summary>
    public static void FinalizeAndSave()
    {
        if (_attackConfigs.Count > 0)
        {
            // Snapshot taken before the table is replaced by the file's contents below.
            var discoveredConfigs = new Dictionary<string, AttackStats>(_attackConfigs);

            bool configExists = File.Exists(ConfigFilePath);

            if (configExists)
            {
                string existingYaml = File.ReadAllText(ConfigFilePath);

                try
                {
                    var loadedConfigs = _deserializer.Deserialize<Dictionary<string, AttackStats>>(existingYaml);

                    // A file that parses to nothing leaves an empty table, so every registered
                    // entry counts as new and is written back.
                    if (loadedConfigs != null && loadedConfigs.Count > 0)
                    {
                        _attackConfigs = loadedConfigs;
                    }
                    else
                    {
                        _attackConfigs = new Dictionary<string, AttackStats>();
                    }
                }
                catch (YamlDotNet.Core.YamlException yamlEx)
                {
                    // On a parse error the method returns before any write, leaving the broken
                    // file untouched and the table still holding the registered entries.
                    LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Attack.yml] YAML PARSE ERROR!");
                    LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Attack.yml] File: {ConfigFilePath}");
                    LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Attack.yml] Location: Line {yamlEx.Start.Line}, Column {yamlEx.Start.Column}");
                    LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Attack.yml] Error: {yamlEx.Message}");
                    return;
                }
                catch (Exception ex)
                {
                    LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Attack.yml] Error loading config!");
                    LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Attack.yml] File: {ConfigFilePath}");
                    LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Attack.yml] Error: {ex.Message}");
                    return;
                }
            }

            int addedCount = 0;

            foreach (var kvp in discoveredConfigs)
            {
                if (!_attackConfigs.ContainsKey(kvp.Key))
                {
                    _attackConfigs[kvp.Key] = kvp.Value;
                    addedCount++;
                }
            }

            // An existing file with nothing new is not rewritten, so the user's own layout and
            // comments stay. Any write regenerates the whole formatted file.
            if (addedCount > 0 || !configExists)
            {
                SaveConfig();
            }
        }
    }

    /// <summary>
    /// Returns at once on a connected client, which takes its settings from the synced value. With
    /// no network instance, such as before a world is joined, it runs normally.
    /// </summary>
    public static void ReloadAndApply()
    {
        if (ZNet.instance != null && !ZNet.instance.IsServer()) return;

        LoadConfig();

        ApplyAllStats();

        OnConfigReloaded?.Invoke();

        // The success message is logged only once a player exists, which keeps startup loads
        // quiet.
        if (Reload.PlayerHasSpawned)
        {
            LoTRStuffPlugin.LoTRStuffLogger.LogInfo($"[Attacks.yml] ✔ Config reloaded successfully");
        }
    }

    /// <summary>
    /// Applies every entry to the attack item of that name in ObjectDB; entries without one are
    /// skipped.
    /// </summary>
    private static void ApplyAllStats()
    {
        if (ObjectDB.instance != null)
        {
            foreach (var kvp in _attackConfigs)
            {
                var item = ObjectDB.instance.GetItemPrefab(kvp.Key);
                if (item != null)
                {
                    // ApplyStats looks the entry up again by the wrapped prefab's name.
                    var loTRItem = new ItemManager.Item(item, true);
                    ApplyStats(loTRItem);
                }
            }
        }
    }

    /// <summary>
    /// Returns null for a name with no entry, and the lookup is an exact match on the prefab name.
    /// </summary>
    public static AttackStats? GetStats(string prefabName)
    {
        return _attackConfigs.TryGetValue(prefabName, out var attackConfig) ? attackConfig : null;
    }

    /// <summary>
    /// Gives the same result as GetStats under another name.
    /// </summary>
    public static AttackStats? GetConfig(string prefabName)
    {
        return GetStats(prefabName);
    }

    /// <summary>
    /// Copies each non-null setting onto the prefab's shared item data. A null setting leaves the
    /// current game value in place, so a partial entry changes only the fields it names. The prefab
    /// must carry an ItemDrop component.
    /// </summary>
    public static void ApplyStats(ItemManager.Item item)
    {
        AttackStats? attack = GetStats(item.Prefab.name);
        if (attack == null) return;

        ItemDrop.ItemData.SharedData component = item.Prefab.GetComponent<ItemDrop>().m_itemData.m_shared;

        if (attack.Damage != null)
        {
            // The YAML key true feeds the untyped m_damage field. The other keys each map to the
            // damage type of the same name.
            if (attack.Damage.True != null) component.m_damages.m_damage = attack.Damage.True.Value;
            if (attack.Damage.Slash != null) component.m_damages.m_slash = attack.Damage.Slash.Value;
            if (attack.Damage.Pierce != null) component.m_damages.m_pierce = attack.Damage.Pierce.Value;
            if (attack.Damage.Blunt != null) component.m_damages.m_blunt = attack.Damage.Blunt.Value;
            if (attack.Damage.Chop != null) component.m_damages.m_chop = attack.Damage.Chop.Value;
            if (attack.Damage.Pickaxe != null) component.m_damages.m_pickaxe = attack.Damage.Pickaxe.Value;
            if (attack.Damage.Fire != null) component.m_damages.m_fire = attack.Damage.Fire.Value;
            if (attack.Damage.Poison != null) component.m_damages.m_poison = attack.Damage.Poison.Value;
            if (attack.Damage.Frost != null) component.m_damages.m_frost = attack.Damage.Frost.Value;
            if (attack.Damage.Lightning != null) component.m_damages.m_lightning = attack.Damage.Lightning.Value;
            if (attack.Damage.Spirit != null) component.m_damages.m_spirit = attack.Damage.Spirit.Value;
        }

        // Knockback is written to the item's attack force.
        if (attack.Knockback != null) component.m_attackForce = attack.Knockback.Value;
        if (attack.BackstabBonus != null) component.m_backstabBonus = attack.BackstabBonus.Value;
        if (attack.AttackStamina != null) component.m_attack.m_attackStamina = attack.AttackStamina.Value;
        if (attack.ToolTier != null) component.m_toolTier = attack.ToolTier.Value;

        if (attack.DamageMultiplier != null) component.m_attack.m_damageMultiplier = attack.DamageMultiplier.Value;
        if (attack.ForceMultiplier != null) component.m_attack.m_forceMultiplier = attack.ForceMultiplier.Value;
        if (attack.StaggerMultiplier != null) component.m_attack.m_staggerMultiplier = attack.StaggerMultiplier.Value;

        // The status effect is found by the stable hash of its name, so ObjectDB.instance must
        // exist whenever an entry sets this field.
        if (attack.AttackStatusEffect != null) component.m_attackStatusEffect = ObjectDB.instance.GetStatusEffect(attack.AttackStatusEffect.GetStableHashCode());
        if (attack.AttackStatusEffectChance != null) component.m_attackStatusEffectChance = attack.AttackStatusEffectChance.Value;

        if (attack.AttackRange != null) component.m_attack.m_attackRange = attack.AttackRange.Value;
        if (attack.AttackAngle != null) component.m_attack.m_attackAngle = attack.AttackAngle.Value;
        if (attack.AttackHeight != null) component.m_attack.m_attackHeight = attack.AttackHeight.Value;
        if (attack.AttackRayWidth != null) component.m_attack.m_attackRayWidth = attack.AttackRayWidth.Value;

        if (attack.AIAttackRange != null) component.m_aiAttackRange = attack.AIAttackRange.Value;
        if (attack.AIAttackRangeMin != null) component.m_aiAttackRangeMin = attack.AIAttackRangeMin.Value;
        if (attack.AIAttackInterval != null) component.m_aiAttackInterval = attack.AIAttackInterval.Value;
        if (attack.AIAttackMaxAngle != null) component.m_aiAttackMaxAngle = attack.AIAttackMaxAngle.Value;

        if (attack.SpeedFactor != null) component.m_attack.m_speedFactor = attack.SpeedFactor.Value;
    }

    /// <summary>
    /// Reads the file into the table, creating the folder and a first file when they are absent. A
    /// parse error leaves an empty table. An IO error is logged and keeps the previous table.
    /// </summary>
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
                string yamlText = "";

                // Reads up to three times, 100 ms apart, and stops early once the text exceeds
                // 20000 characters; otherwise the third read is kept. Example: a 5000-character
                // file is read three times and the last read is used.
                int maxRetries = 3;
                for (int attempt = 0; attempt < maxRetries; attempt++)
                {
                    yamlText = File.ReadAllText(ConfigFilePath);

                    if (yamlText.Length > 20000)
                    {
                        break;
                    }

                    if (attempt < maxRetries - 1)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }

                // An empty file keeps the current table and publishes nothing.
                if (yamlText.Length == 0) return;

                try
                {
                    _attackConfigs = _deserializer.Deserialize<Dictionary<string, AttackStats>>(yamlText) ?? new();
                    // Only the server publishes, and only when the raw text differs from what is
                    // already synced, so reloading an unchanged file sends nothing.
                    if (!_isUpdatingFromSync && _syncedYamlData != null && ZNet.instance?.IsServer() == true && _syncedYamlData.Value != yamlText)
                    {
                        _syncedYamlData.Value = yamlText;
                    }
                }
                catch (Exception ex)
                {
                    LoTRStuffPlugin.LoTRStuffLogger.LogError($"Error loading attack config: {ex}");
                    _attackConfigs = new();
                }
            }
            else
            {
                // With no file yet, the current table, either empty or holding registered entries,
                // is written as the first file.
                SaveConfig();
            }
        }
        catch (Exception ex)
        {
            LoTRStuffPlugin.LoTRStuffLogger.LogError($"Error loading attack config: {ex}");
        }
    }

    /// <summary>
    /// Writes the commented layout to disk but publishes the plain serializer output, so the two
    /// texts differ. Clients parse the synced text and rebuild their own commented file from it.
    /// </summary>
    public static void SaveConfig()
    {
        try
        {
            string yamlText = GenerateFormattedYaml();

            File.WriteAllText(ConfigFilePath, yamlText);

            string serialized = _serializer.Serialize(_attackConfigs);
            // A missing network instance counts as not being the server, so offline saves publish
            // nothing.
            if (!_isUpdatingFromSync && _syncedYamlData != null && (ZNet.instance?.IsServer() ?? false) && _syncedYamlData.Value != serialized)
            {
                _syncedYamlData.Value = serialized;
            }
        }
        catch (Exception ex)
        {
            LoTRStuffPlugin.LoTRStuffLogger.LogError($"Error saving attack config: {ex}");
        }
    }

    /// <summary>
    /// Builds the file by hand: a header, then the entries sorted by key, grouped by
    /// Category.GetCategory, with the groups written in Category.CategoryOrder. An entry whose
    /// category is not in that order is not written. Each setting line is padded to column 100
    /// before its comment, and the Default text repeats the entry's current value.
    /// </summary>
    private static string GenerateFormattedYaml()
    {
        var sb = new StringBuilder();

        sb.AppendLine("# ========================================");
        sb.AppendLine("# LoTRStuff - Attack Configuration");
        sb.AppendLine("# ========================================");
        sb.AppendLine("# Configure weapon and tool attack properties");
        sb.AppendLine("# Singleplayer: Changes take effect immediately on save");
        sb.AppendLine("# Multiplayer: Server config syncs to all clients immediately on save");
        sb.AppendLine();

        var categories = new Dictionary<string, List<KeyValuePair<string, AttackStats>>>();

        // Sorting before grouping keeps the entries alphabetical within each category.
        foreach (var item in _attackConfigs.OrderBy(x => x.Key))
        {
            string category = Category.GetCategory(item.Key);
            if (!categories.ContainsKey(category))
                categories[category] = new List<KeyValuePair<string, AttackStats>>();
            categories[category].Add(item);
        }

        // Iterating the fixed order rather than the dictionary makes the section order stable
        // between saves.
        foreach (var category in Category.CategoryOrder)
        {
            if (!categories.ContainsKey(category))
                continue;

            sb.AppendLine($"# ===== {category.ToUpper()} =====");
            sb.AppendLine();

            foreach (var item in categories[category])
            {
                sb.AppendLine($"{item.Key}:");
                var attack = item.Value;

                // This header is written even when the entry has no damage block.
                sb.AppendLine($"  # ===== DAMAGE =====");
                // The damage block is written whenever damage is set; unset types are left empty.
                if (attack.Damage != null)
                {
                    sb.AppendLine(PadToColumn($"  damage:", 100) + "# Base damage values for this attack");
                    sb.AppendLine(PadToColumn($"    true: {F(attack.Damage.True)}", 100) + $"# Default: {F(attack.Damage.True)} | Physical damage (0-500)");
                    sb.AppendLine(PadToColumn($"    slash: {F(attack.Damage.Slash)}", 100) + $"# Default: {F(attack.Damage.Slash)} | Slash damage (0-500)");
                    sb.AppendLine(PadToColumn($"    pierce: {F(attack.Damage.Pierce)}", 100) + $"# Default: {F(attack.Damage.Pierce)} | Pierce damage (0-500)");
                    sb.AppendLine(PadToColumn($"    blunt: {F(attack.Damage.Blunt)}", 100) + $"# Default: {F(attack.Damage.Blunt)} | Blunt damage (0-500)");
                    sb.AppendLine(PadToColumn($"    chop: {F(attack.Damage.Chop)}", 100) + $"# Default: {F(attack.Damage.Chop)} | Chop damage (0-500)");
                    sb.AppendLine(PadToColumn($"    pickaxe: {F(attack.Damage.Pickaxe)}", 100) + $"# Default: {F(attack.Damage.Pickaxe)} | Pickaxe damage (0-500)");
                    sb.AppendLine(PadToColumn($"    fire: {F(attack.Damage.Fire)}", 100) + $"# Default: {F(attack.Damage.Fire)} | Fire damage (0-500)");
                    sb.AppendLine(PadToColumn($"    frost: {F(attack.Damage.Frost)}", 100) + $"# Default: {F(attack.Damage.Frost)} | Frost damage (0-500)");
                    sb.AppendLine(PadToColumn($"    lightning: {F(attack.Damage.Lightning)}", 100) + $"# Default: {F(attack.Damage.Lightning)} | Lightning damage (0-500)");
                    sb.AppendLine(PadToColumn($"    poison: {F(attack.Damage.Poison)}", 100) + $"# Default: {F(attack.Damage.Poison)} | Poison damage (0-500)");
                    sb.AppendLine(PadToColumn($"    spirit: {F(attack.Damage.Spirit)}", 100) + $"# Default: {F(attack.Damage.Spirit)} | Spirit damage (0-500)");
                }

                // Null values print as empty text through F, which YAML reads back as null, so
                // unset settings stay unset after a round trip.
                sb.AppendLine(PadToColumn($"  knockback: {F(attack.Knockback)}", 100) + $"# Default: {F(attack.Knockback)} | Knockback force (0-200)");
                sb.AppendLine(PadToColumn($"  backstab_bonus: {F(attack.BackstabBonus)}", 100) + $"# Default: {F(attack.BackstabBonus)} | Backstab damage multiplier (1-10)");
                sb.AppendLine(PadToColumn($"  attack_stamina: {F(attack.AttackStamina)}", 100) + $"# Default: {F(attack.AttackStamina)} | Stamina cost per attack (0-100)");
                sb.AppendLine();

                sb.AppendLine($"  # ===== DAMAGE MODIFIERS =====");
                sb.AppendLine(PadToColumn($"  damage_multiplier: {F(attack.DamageMultiplier)}", 100) + $"# Default: {F(attack.DamageMultiplier)} | Overall damage multiplier (0.1-10.0)");
                sb.AppendLine(PadToColumn($"  force_multiplier: {F(attack.ForceMultiplier)}", 100) + $"# Default: {F(attack.ForceMultiplier)} | Knockback multiplier (0.1-10.0)");
                sb.AppendLine(PadToColumn($"  stagger_multiplier: {F(attack.StaggerMultiplier)}", 100) + $"# Default: {F(attack.StaggerMultiplier)} | Stagger multiplier (0.1-10.0)");
                sb.AppendLine();

                sb.AppendLine($"  # ===== STATUS EFFECTS =====");
                sb.AppendLine(PadToColumn($"  attack_status_effect: {F(attack.AttackStatusEffect)}", 100) + $"# Default: {F(attack.AttackStatusEffect)} | Status effect name (e.g., Burning, Poison, Frost)");
                sb.AppendLine(PadToColumn($"  attack_status_effect_chance: {F(attack.AttackStatusEffectChance)}", 100) + $"# Default: {F(attack.AttackStatusEffectChance)} | Chance to apply status effect (0.0-1.0)");
                sb.AppendLine();

                sb.AppendLine($"  # ===== ATTACK BEHAVIOR =====");
                sb.AppendLine(PadToColumn($"  attack_range: {F(attack.AttackRange)}", 100) + $"# Default: {F(attack.AttackRange)} | How far attack reaches (0.5-10.0)");
                sb.AppendLine(PadToColumn($"  attack_angle: {F(attack.AttackAngle)}", 100) + $"# Default: {F(attack.AttackAngle)} | Attack cone angle (0-180)");
                sb.AppendLine(PadToColumn($"  attack_height: {F(attack.AttackHeight)}", 100) + $"# Default: {F(attack.AttackHeight)} | Vertical reach (0.1-5.0)");
                sb.AppendLine(PadToColumn($"  attack_ray_width: {F(attack.AttackRayWidth)}", 100) + $"# Default: {F(attack.AttackRayWidth)} | Width of attack hitbox (0-2.0)");
                sb.AppendLine();

                sb.AppendLine($"  # ===== AI ATTACK BEHAVIOR =====");
                sb.AppendLine(PadToColumn($"  ai_attack_range: {F(attack.AIAttackRange)}", 100) + $"# Default: {F(attack.AIAttackRange)} | AI engagement range (0.5-20.0)");
                sb.AppendLine(PadToColumn($"  ai_attack_range_min: {F(attack.AIAttackRangeMin)}", 100) + $"# Default: {F(attack.AIAttackRangeMin)} | Min AI range (0-10.0)");
                sb.AppendLine(PadToColumn($"  ai_attack_interval: {F(attack.AIAttackInterval)}", 100) + $"# Default: {F(attack.AIAttackInterval)} | Time between attacks (0.1-10.0)");
                sb.AppendLine(PadToColumn($"  ai_attack_max_angle: {F(attack.AIAttackMaxAngle)}", 100) + $"# Default: {F(attack.AIAttackMaxAngle)} | Max angle for AI to attack (0-180)");
                sb.AppendLine();

                sb.AppendLine($"  # ===== MOVEMENT =====");
                sb.AppendLine(PadToColumn($"  speed_factor: {F(attack.SpeedFactor)}", 100) + $"# Default: {F(attack.SpeedFactor)} | Movement speed during attack (0.0-1.0)");
                sb.AppendLine();

                // The tool section appears only for entries that set a tier.
                if (attack.ToolTier != null)
                {
                    sb.AppendLine($"  # ===== TOOL =====");
                    sb.AppendLine(PadToColumn($"  tool_tier: {F(attack.ToolTier)}", 100) + $"# Default: {F(attack.ToolTier)} | Tool tier (0-10)");
                    sb.AppendLine();
                }

                // Blank line that separates one entry from the next.
                sb.AppendLine();
            }

        }

        string result = sb.ToString();

        return result;
    }

    /// <summary>
    /// Pads with spaces to the given width. Text already at or past the width gets one space, so
    /// the comment never touches the value. Example: a 30-character line gets 70 spaces at width
    /// 100.
    /// </summary>
    private static string PadToColumn(string text, int column)
    {
        return text.Length >= column ? text + " " : text + new string(' ', column - text.Length);
    }

    /// <summary>
    /// Formats with the invariant culture so decimals always use a dot whatever the system locale.
    /// Bools become lowercase and null becomes empty text. Example: 1.5f gives 1.5 even on a
    /// comma-decimal machine.
    /// </summary>
    private static string F(object? value)
    {
        return value switch
        {
            float f => f.ToString(CultureInfo.InvariantCulture),
            double d => d.ToString(CultureInfo.InvariantCulture),
            decimal m => m.ToString(CultureInfo.InvariantCulture),
            bool b => b.ToString().ToLower(),
            _ => value?.ToString() ?? ""
        };
    }

    /// <summary>
    /// A null value becomes false.
    /// </summary>
    private static string FB(bool? value) => value?.ToString().ToLower() ?? "false";

    /// <summary>
    /// A null value becomes 0, and numbers use the invariant culture.
    /// </summary>
    private static string FN(float? value) => value?.ToString(CultureInfo.InvariantCulture) ?? "0";

    /// <summary>
    /// Runs on clients when the server's string arrives. The local file is overwritten with the
    /// server's settings, which are then applied to the attack items.
    /// </summary>
    private static void OnYamlDataChanged()
    {
        // The server is the source and ignores its own updates, and an empty string is ignored as
        // well.
        if (_syncedYamlData == null || string.IsNullOrEmpty(_syncedYamlData.Value) || ZNet.instance?.IsServer() == true) return;

        try
        {
            // Set first so the publishing guards in LoadConfig and SaveConfig stay off while the
            // client writes the server's data. The finally block clears it even when parsing
            // throws.
            _isUpdatingFromSync = true;
            _attackConfigs = _deserializer.Deserialize<Dictionary<string, AttackStats>>(_syncedYamlData.Value) ?? new();
            // The client's file is regenerated in the commented layout from the server's data,
            // replacing any local edits.
            string yamlText = GenerateFormattedYaml();
            File.WriteAllText(ConfigFilePath, yamlText);
            ApplyAllStats();
            OnConfigReloaded?.Invoke();
        }
        catch (Exception ex)
        {
            LoTRStuffPlugin.LoTRStuffLogger.LogError($"Error applying synced attack config: {ex}");
        }
        finally
        {
            _isUpdatingFromSync = false;
        }
    }
}
