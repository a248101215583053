/*
 * Keeps one category of item settings in a YAML file named after the category, keyed by prefab
 * name, and pushes those settings onto the game's item data, recipes and creature drops. The
 * constructor loads the file. Code then registers items with their default settings through
 * RegisterItem, and FinalizeAndSave merges those defaults under any values already in the file,
 * rewriting it when the file is missing or gains entries. ApplyItemSettings walks the shared
 * settings dictionary and writes the set stat, damage and resistance fields to each item prefab;
 * for registered items it also updates recipes, drops and tracked instances. SaveConfig
 * regenerates the whole file as commented, column-aligned YAML, grouped by each entry's category,
 * with sections chosen by item type. On a server the settings are published through a synced
 * value, and clients receive them in OnYamlDataChanged, merge them, rewrite their local file and
 * apply them, while a flag keeps that path from publishing back.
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
using ItemManager;
using LoTRStuff.YAML.Utils;
using ServerSync;
using UnityEngine;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace LoTRStuff.YAML
{
    /// <summary>
    /// One instance handles one category: its file, its channel in the synced data and its settings
    /// dictionary. Construction loads the file immediately. RegisterItem calls that follow then
    /// overwrite any file value for the same prefab with the registered default, until
    /// FinalizeAndSave reads the file again and lets the file win.
    /// </summary>
    public class Item
    {
        /// <summary>
        /// Every category shares this folder under the BepInEx config path, and files differ only
        /// by the category name given to the constructor. Two instances built with the same
        /// category would read and write the same file.
        /// </summary>
        private static readonly string ConfigFolderPath = Path.Combine(Paths.ConfigPath, "WelriDor", "LoTRStuff");
        
        /// <summary>
        /// Used only by SaveConfig to build the string published to clients, never for the file on
        /// disk. The underscored naming turns a property such as MaxStackSize into the key
        /// max_stack_size, which matches the keys GenerateFormattedYaml writes by hand.
        /// </summary>
        private static readonly ISerializer _serializer = YamlHelper.CreateSerializerBuilder()
            .WithNamingConvention(UnderscoredNamingConvention.Instance).Build();
            
        /// <summary>
        /// Reads both the local file and the synced string. The same naming convention maps keys
        /// like max_stack_size back to properties. IgnoreUnmatchedProperties makes unknown or
        /// misspelled keys drop silently instead of failing the whole parse, so a typo leaves that
        /// field null rather than raising an error.
        /// </summary>
        private static readonly IDeserializer _deserializer = YamlHelper.CreateDeserializerBuilder()
            .WithNamingConvention(UnderscoredNamingConvention.Instance)
            .IgnoreUnmatchedProperties()
            .Build();
        
        /// <summary>
        /// File name and full path are fixed at construction from the category; for example,
        /// category "Weapons" gives Weapons.yml inside ConfigFolderPath. The category name also
        /// tags log messages and appears in the file header.
        /// </summary>
        private readonly string _configFileName;
        private readonly string _configFilePath;
        private readonly string _categoryName;
        /// <summary>
        /// Carries the category's YAML text from the server to clients. It is assigned in the
        /// constructor, and the null checks elsewhere guard only against use before that.
        /// </summary>
        private CustomSyncedValue<string>? _syncedYamlData;
        
        /// <summary>
        /// The working set of settings, keyed by prefab name. LoadConfig and OnYamlDataChanged
        /// merge into it key by key, RegisterItem overwrites single keys, and FinalizeAndSave may
        /// replace it outright. GenerateFormattedYaml and ApplyItemSettings both read from it, so
        /// whatever is here is what gets saved and applied.
        /// </summary>
        private Dictionary<string, ItemConfig> _itemConfigs = new Dictionary<string, ItemConfig>();
        /// <summary>
        /// Only prefabs present here get recipe, drop and instance updates in ApplyItemSettings. A
        /// settings entry without a registered item changes the prefab's shared data alone.
        /// </summary>
        private Dictionary<string, ItemManager.Item> _registeredItems = new Dictionary<string, ItemManager.Item>();
        /// <summary>
        /// True only while OnYamlDataChanged runs. LoadConfig and SaveConfig check it, so nothing
        /// they do inside that window republishes the data that just arrived.
        /// </summary>
        private bool _isUpdatingFromSync = false;
        /// <summary>
        /// Raised at the end of ReloadAndApply and of a successful synced update, after the new
        /// values are already on the items.
        /// </summary>
        public event Action? OnConfigReloaded;

        public Item(string category, ConfigSync configSync)
        {
            _categoryName = category;
            _configFileName = $"{category}.yml";
            _configFilePath = Path.Combine(ConfigFolderPath, _configFileName);

            // The synced key joins the category with a fixed suffix, so every category gets its
            // own channel on the shared ConfigSync. The initial value is an empty string, which
            // OnYamlDataChanged ignores.
            _syncedYamlData = new CustomSyncedValue<string>(configSync, $"{category}ConfigYaml", "", 0);
            // The handler is attached before the file is loaded, so it is already in place for any
            // change to the value. Changes made on a server are ignored by the handler itself.
            _syncedYamlData.ValueChanged += OnYamlDataChanged;

            // No items are registered yet at this point, so if the file is missing, SaveConfig
            // writes a file holding only the header. FinalizeAndSave later finds no entries in
            // that file and fills it with the registered defaults.
            LoadConfig();
        }

        /// <summary>
        /// Stores the item and its default settings under the prefab's name; a second call for the
        /// same prefab replaces both. Calls must come before FinalizeAndSave, which merges only
        /// what is registered by then.
        /// </summary>
        public void RegisterItem(ItemManager.Item item, ItemConfig config)
        {
            string prefabName = item.Prefab.name;
            _itemConfigs[prefabName] = config;
            _registeredItems[prefabName] = item;
        }

        /// <summary>
        /// Merges registered defaults with the file. For a key in both, the file's entry wins; keys
        /// only in the file are kept; keys only registered are added. Example: registered A and B,
        /// with a file holding an edited A and an extra C, gives A from the file, C, and B's
        /// default. That is one new item, so the file is rewritten. With nothing registered, the
        /// method does nothing.
        /// </summary>
        public void FinalizeAndSave()
        {
            if (_itemConfigs.Count > 0)
            {
                // A copy is needed because _itemConfigs is replaced below. Without it, the
                // registered defaults would be gone before the merge loop reads them.
                var registeredConfigs = new Dictionary<string, ItemConfig>(_itemConfigs);
                
                if (File.Exists(_configFilePath))
                {
                    // This read sits outside the try, so an I/O error here reaches the caller
                    // instead of being logged.
                    var yamlContent = File.ReadAllText(_configFilePath);
                    
                    try
                    {
                        var loadedConfigs = _deserializer.Deserialize<Dictionary<string, ItemConfig>>(yamlContent);
                        // A file that yields no entries, such as one holding only comments or an
                        // empty map, counts as empty. Every registered default then becomes new
                        // and the file is rewritten.
                        if (loadedConfigs != null && loadedConfigs.Count > 0)
                        {
                            _itemConfigs = loadedConfigs;
                        }
                        else
                        {
                            _itemConfigs = new Dictionary<string, ItemConfig>();
                        }
                    }
                    catch (YamlDotNet.Core.YamlException yamlEx)
                    {
                        // Each message is tagged with the category's file name, so errors from
                        // several category files can be told apart in the log. The position line
                        // that follows is logged only when the exception reports a line above
                        // zero.
                        LoTRStuffPlugin.LoTRStuffLogger.LogError($"[{_categoryName}.yml] YAML PARSE ERROR!");
                        LoTRStuffPlugin.LoTRStuffLogger.LogError($"[{_categoryName}.yml] File: {_configFilePath}");
                        if (yamlEx.Start.Line > 0)
                            LoTRStuffPlugin.LoTRStuffLogger.LogError($"[{_categoryName}.yml] Location: Line {yamlEx.Start.Line}, Column {yamlEx.Start.Column}");
                        LoTRStuffPlugin.LoTRStuffLogger.LogError($"[{_categoryName}.yml] Error: {yamlEx.Message}");
                        // Returning here leaves _itemConfigs holding the registered defaults and
                        // skips SaveConfig. A broken hand-edited file is reported but not
                        // overwritten.
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Any other exception from reading the settings takes the same exit: it is
                        // logged, the file is kept, and the defaults stay in memory.
                        LoTRStuffPlugin.LoTRStuffLogger.LogError($"[{_categoryName}.yml] Error loading config!");
                        LoTRStuffPlugin.LoTRStuffLogger.LogError($"[{_categoryName}.yml] File: {_configFilePath}");
                        LoTRStuffPlugin.LoTRStuffLogger.LogError($"[{_categoryName}.yml] Error: {ex.Message}");
                        return;
                    }
                    
                    int newItemsAdded = 0;
                    // Counts only keys absent from the file. Existing file entries are never
                    // overwritten by defaults, even when the two differ.
                    foreach (var kvp in registeredConfigs)
                    {
                        if (!_itemConfigs.ContainsKey(kvp.Key))
                        {
                            _itemConfigs[kvp.Key] = kvp.Value;
                            newItemsAdded++;
                        }
                    }
                    
                    // An unchanged file is left alone. When a save does happen, SaveConfig
                    // regenerates the whole file from _itemConfigs, so hand-written comments and
                    // layout are replaced by the generated ones.
                    if (newItemsAdded > 0)
                    {
                        SaveConfig();
                    }
                }
                else
                {
                    // With no file yet, the registered defaults are written as they are, and on a
                    // server SaveConfig publishes them too.
                    SaveConfig();
                }
            }
        }

        /// <summary>
        /// Re-reads the file, applies every entry and notifies listeners. On a server, LoadConfig
        /// also publishes the new text, which is how clients learn of an edit. Because LoadConfig
        /// merges, a key deleted from the file keeps its old settings in memory.
        /// </summary>
        public void ReloadAndApply()
        {
            // A connected client returns at once, since its values arrive through
            // OnYamlDataChanged. When no network instance exists yet, the reload still runs.
            if (ZNet.instance != null && !ZNet.instance.IsServer())
                return;
            
            LoadConfig();
            
            ApplyItemSettings();
            
            OnConfigReloaded?.Invoke();
            
            // The success message is logged only once the spawn flag in YAML.Utils.Reload is set.
            if (YAML.Utils.Reload.PlayerHasSpawned)
            {
                LoTRStuffPlugin.LoTRStuffLogger.LogInfo($"[Items.yml] ✔ Config reloaded successfully");
            }
        }

        /// <summary>
        /// Returns null for a prefab with no entry, so callers must handle that case.
        /// </summary>
        public ItemConfig? GetConfig(string prefabName)
        {
            return _itemConfigs.TryGetValue(prefabName, out var config) ? config : null;
        }

        /// <summary>
        /// For each entry, finds the prefab in ObjectDB, writes the set fields onto its shared data
        /// and adjusts resistances; for registered items it also updates recipe, drops and
        /// instances. A null or empty setting leaves the game's current value in place. Removing a
        /// key from the file therefore does not bring back an earlier value; it only stops
        /// overriding it.
        /// </summary>
        private void ApplyItemSettings()
        {
            foreach (var kvp in _itemConfigs)
            {
                var prefabName = kvp.Key;
                var config = kvp.Value;

                // With no ObjectDB instance, or a prefab name the database doesn't know, the entry
                // is skipped. Calling this before ObjectDB exists therefore applies nothing.
                var itemPrefab = ObjectDB.instance?.GetItemPrefab(prefabName);
                if (itemPrefab == null)
                {
                    continue;
                }

                var itemDrop = itemPrefab.GetComponent<ItemDrop>();
                // Prefabs without an ItemDrop, or without its item data, are skipped, since every
                // stat below lives on that data.
                if (itemDrop == null || itemDrop.m_itemData == null)
                    continue;

                // The fields below are written on the prefab's shared data. Instances that
                // ItemManager tracks get the same values through ApplyToAllInstances further down.
                var shared = itemDrop.m_itemData.m_shared;

                // Strings apply only when non-empty and numbers only when present, so a blank or
                // missing value keeps whatever the item already has. A zero is still applied; for
                // example, weight: 0 sets the weight to 0.
                if (!string.IsNullOrEmpty(config.Name))
                    shared.m_name = config.Name;
                if (!string.IsNullOrEmpty(config.Description))
                    shared.m_description = config.Description;
                if (config.MaxStackSize.HasValue)
                    shared.m_maxStackSize = config.MaxStackSize.Value;
                if (config.Weight.HasValue)
                    shared.m_weight = config.Weight.Value;
                if (config.MaxQuality.HasValue)
                    shared.m_maxQuality = config.MaxQuality.Value;
                if (config.Value.HasValue)
                    shared.m_value = config.Value.Value;
                if (config.Teleportable.HasValue)
                    shared.m_teleportable = config.Teleportable.Value;
                if (config.Durability.HasValue)
                    shared.m_maxDurability = config.Durability.Value;
                if (config.DurabilityPerLevel.HasValue)
                    shared.m_durabilityPerLevel = config.DurabilityPerLevel.Value;
                if (config.MovementSpeedModifier.HasValue)
                    shared.m_movementModifier = config.MovementSpeedModifier.Value;
                if (config.BlockArmor.HasValue)
                    shared.m_blockPower = config.BlockArmor.Value;
                if (config.BlockArmorPerLevel.HasValue)
                    shared.m_blockPowerPerLevel = config.BlockArmorPerLevel.Value;
                if (config.BlockForce.HasValue)
                    shared.m_deflectionForce = config.BlockForce.Value;
                if (config.BlockForcePerLevel.HasValue)
                    shared.m_deflectionForcePerLevel = config.BlockForcePerLevel.Value;
                if (config.ParryBonus.HasValue)
                    shared.m_timedBlockBonus = config.ParryBonus.Value;
                if (config.Armor.HasValue)
                    shared.m_armor = config.Armor.Value;
                if (config.ArmorPerLevel.HasValue)
                    shared.m_armorPerLevel = config.ArmorPerLevel.Value;
                if (config.ToolTier.HasValue)
                    shared.m_toolTier = config.ToolTier.Value;
                if (config.FoodHealth.HasValue)
                    shared.m_food = config.FoodHealth.Value;
                if (config.FoodStamina.HasValue)
                    shared.m_foodStamina = config.FoodStamina.Value;
                if (config.FoodEitr.HasValue)
                    shared.m_foodEitr = config.FoodEitr.Value;
                if (config.FoodDuration.HasValue)
                    shared.m_foodBurnTime = config.FoodDuration.Value;
                if (config.FoodHealthRegen.HasValue)
                    shared.m_foodRegen = config.FoodHealthRegen.Value;
                // The health, eitr and stamina costs are written to the m_attack object, while
                // knockback and backstab bonus sit on the shared data directly.
                if (config.HealthCost.HasValue)
                    shared.m_attack.m_attackHealth = config.HealthCost.Value;
                if (config.HealthCostPercentage.HasValue)
                    shared.m_attack.m_attackHealthPercentage = config.HealthCostPercentage.Value;
                if (config.EitrCost.HasValue)
                    shared.m_attack.m_attackEitr = config.EitrCost.Value;
                if (config.Knockback.HasValue)
                    shared.m_attackForce = config.Knockback.Value;
                if (config.BackstabBonus.HasValue)
                    shared.m_backstabBonus = config.BackstabBonus.Value;
                if (config.AttackStamina.HasValue)
                    shared.m_attack.m_attackStamina = config.AttackStamina.Value;
                
                // Each damage type has a base value and a per-level value, set independently. A
                // file giving damage_slash: 40 alone leaves the slash per-level value as the item
                // had it.
                if (config.DamageTrue.HasValue)
                    shared.m_damages.m_damage = config.DamageTrue.Value;
                if (config.DamageTruePerLevel.HasValue)
                    shared.m_damagesPerLevel.m_damage = config.DamageTruePerLevel.Value;
                if (config.DamageSlash.HasValue)
                    shared.m_damages.m_slash = config.DamageSlash.Value;
                if (config.DamageSlashPerLevel.HasValue)
                    shared.m_damagesPerLevel.m_slash = config.DamageSlashPerLevel.Value;
                if (config.DamagePierce.HasValue)
                    shared.m_damages.m_pierce = config.DamagePierce.Value;
                if (config.DamagePiercePerLevel.HasValue)
                    shared.m_damagesPerLevel.m_pierce = config.DamagePiercePerLevel.Value;
                if (config.DamageBlunt.HasValue)
                    shared.m_damages.m_blunt = config.DamageBlunt.Value;
                if (config.DamageBluntPerLevel.HasValue)
                    shared.m_damagesPerLevel.m_blunt = config.DamageBluntPerLevel.Value;
                if (config.DamageChop.HasValue)
                    shared.m_damages.m_chop = config.DamageChop.Value;
                if (config.DamageChopPerLevel.HasValue)
                    shared.m_damagesPerLevel.m_chop = config.DamageChopPerLevel.Value;
                if (config.DamagePickaxe.HasValue)
                    shared.m_damages.m_pickaxe = config.DamagePickaxe.Value;
                if (config.DamagePickaxePerLevel.HasValue)
                    shared.m_damagesPerLevel.m_pickaxe = config.DamagePickaxePerLevel.Value;
                if (config.DamageFire.HasValue)
                    shared.m_damages.m_fire = config.DamageFire.Value;
                if (config.DamageFirePerLevel.HasValue)
                    shared.m_damagesPerLevel.m_fire = config.DamageFirePerLevel.Value;
                if (config.DamagePoison.HasValue)
                    shared.m_damages.m_poison = config.DamagePoison.Value;
                if (config.DamagePoisonPerLevel.HasValue)
                    shared.m_damagesPerLevel.m_poison = config.DamagePoisonPerLevel.Value;
                if (config.DamageFrost.HasValue)
                    shared.m_damages.m_frost = config.DamageFrost.Value;
                if (config.DamageFrostPerLevel.HasValue)
                    shared.m_damagesPerLevel.m_frost = config.DamageFrostPerLevel.Value;
                if (config.DamageLightning.HasValue)
                    shared.m_damages.m_lightning = config.DamageLightning.Value;
                if (config.DamageLightningPerLevel.HasValue)
                    shared.m_damagesPerLevel.m_lightning = config.DamageLightningPerLevel.Value;
                if (config.DamageSpirit.HasValue)
                    shared.m_damages.m_spirit = config.DamageSpirit.Value;
                if (config.DamageSpiritPerLevel.HasValue)
                    shared.m_damagesPerLevel.m_spirit = config.DamageSpiritPerLevel.Value;

                // Resistances are stored as strings and go through ApplyDamageResistance, which
                // parses them and edits the modifier list. An unparseable string leaves that
                // damage type untouched.
                ApplyDamageResistance(shared, HitData.DamageType.Blunt, config.BluntResistance);
                ApplyDamageResistance(shared, HitData.DamageType.Slash, config.SlashResistance);
                ApplyDamageResistance(shared, HitData.DamageType.Pierce, config.PierceResistance);
                ApplyDamageResistance(shared, HitData.DamageType.Fire, config.FireResistance);
                ApplyDamageResistance(shared, HitData.DamageType.Frost, config.FrostResistance);
                ApplyDamageResistance(shared, HitData.DamageType.Lightning, config.LightningResistance);
                ApplyDamageResistance(shared, HitData.DamageType.Poison, config.PoisonResistance);

                // Recipe, drops and instances are updated only for items registered through
                // RegisterItem, because those calls need the ItemManager item and not just the
                // prefab.
                if (_registeredItems.TryGetValue(prefabName, out var managerItem))
                {
                    ApplyRecipeSettings(managerItem, config);
                    ApplyDropSettings(managerItem, config);
                    // Each instance that ItemManager enumerates has its own shared data passed
                    // through the same per-field rules, so the values reach those instances and
                    // not only the prefab.
                    managerItem.ApplyToAllInstances(itemData =>
                    {
                        ApplyStatsToSharedData(itemData.m_shared, config);
                    });
                }
            }
        }

        /// <summary>
        /// Writes the set fields of one config onto the given shared data with the same rules as
        /// the prefab pass: strings only when non-empty, numbers only when present, resistances
        /// through ApplyDamageResistance. It is the per-instance callback used by
        /// ApplyItemSettings.
        /// </summary>
        private void ApplyStatsToSharedData(ItemDrop.ItemData.SharedData shared, ItemConfig config)
        {
            if (!string.IsNullOrEmpty(config.Name))
                shared.m_name = config.Name;
            if (!string.IsNullOrEmpty(config.Description))
                shared.m_description = config.Description;
            if (config.MaxStackSize.HasValue)
                shared.m_maxStackSize = config.MaxStackSize.Value;
            if (config.Weight.HasValue)
                shared.m_weight = config.Weight.Value;
            if (config.MaxQuality.HasValue)
                shared.m_maxQuality = config.MaxQuality.Value;
            if (config.Value.HasValue)
                shared.m_value = config.Value.Value;
            if (config.Teleportable.HasValue)
                shared.m_teleportable = config.Teleportable.Value;
            if (config.Durability.HasValue)
                shared.m_maxDurability = config.Durability.Value;
            if (config.DurabilityPerLevel.HasValue)
                shared.m_durabilityPerLevel = config.DurabilityPerLevel.Value;
            if (config.MovementSpeedModifier.HasValue)
                shared.m_movementModifier = config.MovementSpeedModifier.Value;
            if (config.BlockArmor.HasValue)
                shared.m_blockPower = config.BlockArmor.Value;
            if (config.BlockArmorPerLevel.HasValue)
                shared.m_blockPowerPerLevel = config.BlockArmorPerLevel.Value;
            if (config.BlockForce.HasValue)
                shared.m_deflectionForce = config.BlockForce.Value;
            if (config.BlockForcePerLevel.HasValue)
                shared.m_deflectionForcePerLevel = config.BlockForcePerLevel.Value;
            if (config.ParryBonus.HasValue)
                shared.m_timedBlockBonus = config.ParryBonus.Value;
            if (config.Armor.HasValue)
                shared.m_armor = config.Armor.Value;
            if (config.ArmorPerLevel.HasValue)
                shared.m_armorPerLevel = config.ArmorPerLevel.Value;
            if (config.ToolTier.HasValue)
                shared.m_toolTier = config.ToolTier.Value;
            if (config.FoodHealth.HasValue)
                shared.m_food = config.FoodHealth.Value;
            if (config.FoodStamina.HasValue)
                shared.m_foodStamina = config.FoodStamina.Value;
            if (config.FoodEitr.HasValue)
                shared.m_foodEitr = config.FoodEitr.Value;
            if (config.FoodDuration.HasValue)
                shared.m_foodBurnTime = config.FoodDuration.Value;
            if (config.FoodHealthRegen.HasValue)
                shared.m_foodRegen = config.FoodHealthRegen.Value;
            if (config.HealthCost.HasValue)
                shared.m_attack.m_attackHealth = config.HealthCost.Value;
            if (config.HealthCostPercentage.HasValue)
                shared.m_attack.m_attackHealthPercentage = config.HealthCostPercentage.Value;
            if (config.EitrCost.HasValue)
                shared.m_attack.m_attackEitr = config.EitrCost.Value;
            if (config.Knockback.HasValue)
                shared.m_attackForce = config.Knockback.Value;
            if (config.BackstabBonus.HasValue)
                shared.m_backstabBonus = config.BackstabBonus.Value;
            if (config.AttackStamina.HasValue)
                shared.m_attack.m_attackStamina = config.AttackStamina.Value;
            
            if (config.DamageTrue.HasValue)
                shared.m_damages.m_damage = config.DamageTrue.Value;
            if (config.DamageTruePerLevel.HasValue)
                shared.m_damagesPerLevel.m_damage = config.DamageTruePerLevel.Value;
            if (config.DamageSlash.HasValue)
                shared.m_damages.m_slash = config.DamageSlash.Value;
            if (config.DamageSlashPerLevel.HasValue)
                shared.m_damagesPerLevel.m_slash = config.DamageSlashPerLevel.Value;
            if (config.DamagePierce.HasValue)
                shared.m_damages.m_pierce = config.DamagePierce.Value;
            if (config.DamagePiercePerLevel.HasValue)
                shared.m_damagesPerLevel.m_pierce = config.DamagePiercePerLevel.Value;
            if (config.DamageBlunt.HasValue)
                shared.m_damages.m_blunt = config.DamageBlunt.Value;
            if (config.DamageBluntPerLevel.HasValue)
                shared.m_damagesPerLevel.m_blunt = config.DamageBluntPerLevel.Value;
            if (config.DamageChop.HasValue)
                shared.m_damages.m_chop = config.DamageChop.Value;
            if (config.DamageChopPerLevel.HasValue)
                shared.m_damagesPerLevel.m_chop = config.DamageChopPerLevel.Value;
            if (config.DamagePickaxe.HasValue)
                shared.m_damages.m_pickaxe = config.DamagePickaxe.Value;
            if (config.DamagePickaxePerLevel.HasValue)
                shared.m_damagesPerLevel.m_pickaxe = config.DamagePickaxePerLevel.Value;
            if (config.DamageFire.HasValue)
                shared.m_damages.m_fire = config.DamageFire.Value;
            if (config.DamageFirePerLevel.HasValue)
                shared.m_damagesPerLevel.m_fire = config.DamageFirePerLevel.Value;
            if (config.DamagePoison.HasValue)
                shared.m_damages.m_poison = config.DamagePoison.Value;
            if (config.DamagePoisonPerLevel.HasValue)
                shared.m_damagesPerLevel.m_poison = config.DamagePoisonPerLevel.Value;
            if (config.DamageFrost.HasValue)
                shared.m_damages.m_frost = config.DamageFrost.Value;
            if (config.DamageFrostPerLevel.HasValue)
                shared.m_damagesPerLevel.m_frost = config.DamageFrostPerLevel.Value;
            if (config.DamageLightning.HasValue)
                shared.m_damages.m_lightning = config.DamageLightning.Value;
            if (config.DamageLightningPerLevel.HasValue)
                shared.m_damagesPerLevel.m_lightning = config.DamageLightningPerLevel.Value;
            if (config.DamageSpirit.HasValue)
                shared.m_damages.m_spirit = config.DamageSpirit.Value;
            if (config.DamageSpiritPerLevel.HasValue)
                shared.m_damagesPerLevel.m_spirit = config.DamageSpiritPerLevel.Value;
            
            ApplyDamageResistance(shared, HitData.DamageType.Blunt, config.BluntResistance);
            ApplyDamageResistance(shared, HitData.DamageType.Slash, config.SlashResistance);
            ApplyDamageResistance(shared, HitData.DamageType.Pierce, config.PierceResistance);
            ApplyDamageResistance(shared, HitData.DamageType.Fire, config.FireResistance);
            ApplyDamageResistance(shared, HitData.DamageType.Frost, config.FrostResistance);
            ApplyDamageResistance(shared, HitData.DamageType.Lightning, config.LightningResistance);
            ApplyDamageResistance(shared, HitData.DamageType.Poison, config.PoisonResistance);
            
            if (config.Durability.HasValue)
                shared.m_maxDurability = config.Durability.Value;
            if (config.DurabilityPerLevel.HasValue)
                shared.m_durabilityPerLevel = config.DurabilityPerLevel.Value;
            if (config.MovementSpeedModifier.HasValue)
                shared.m_movementModifier = config.MovementSpeedModifier.Value;
            if (config.BlockArmor.HasValue)
                shared.m_blockPower = config.BlockArmor.Value;
            if (config.BlockArmorPerLevel.HasValue)
                shared.m_blockPowerPerLevel = config.BlockArmorPerLevel.Value;
            if (config.BlockForce.HasValue)
                shared.m_deflectionForce = config.BlockForce.Value;
            if (config.BlockForcePerLevel.HasValue)
                shared.m_deflectionForcePerLevel = config.BlockForcePerLevel.Value;
            if (config.ParryBonus.HasValue)
                shared.m_timedBlockBonus = config.ParryBonus.Value;
            if (config.Armor.HasValue)
                shared.m_armor = config.Armor.Value;
            if (config.ArmorPerLevel.HasValue)
                shared.m_armorPerLevel = config.ArmorPerLevel.Value;
            if (config.ToolTier.HasValue)
                shared.m_toolTier = config.ToolTier.Value;
            if (config.FoodHealth.HasValue)
                shared.m_food = config.FoodHealth.Value;
            if (config.FoodStamina.HasValue)
                shared.m_foodStamina = config.FoodStamina.Value;
            if (config.FoodEitr.HasValue)
                shared.m_foodEitr = config.FoodEitr.Value;
            if (config.FoodDuration.HasValue)
                shared.m_foodBurnTime = config.FoodDuration.Value;
            if (config.FoodHealthRegen.HasValue)
                shared.m_foodRegen = config.FoodHealthRegen.Value;
            if (config.HealthCost.HasValue)
                shared.m_attack.m_attackHealth = config.HealthCost.Value;
            if (config.HealthCostPercentage.HasValue)
                shared.m_attack.m_attackHealthPercentage = config.HealthCostPercentage.Value;
            if (config.EitrCost.HasValue)
                shared.m_attack.m_attackEitr = config.EitrCost.Value;
            if (config.Knockback.HasValue)
                shared.m_attackForce = config.Knockback.Value;
            if (config.BackstabBonus.HasValue)
                shared.m_backstabBonus = config.BackstabBonus.Value;
            if (config.AttackStamina.HasValue)
                shared.m_attack.m_attackStamina = config.AttackStamina.Value;
            
            if (config.DamageTrue.HasValue)
                shared.m_damages.m_damage = config.DamageTrue.Value;
            if (config.DamageTruePerLevel.HasValue)
                shared.m_damagesPerLevel.m_damage = config.DamageTruePerLevel.Value;
            if (config.DamageSlash.HasValue)
                shared.m_damages.m_slash = config.DamageSlash.Value;
            if (config.DamageSlashPerLevel.HasValue)
                shared.m_damagesPerLevel.m_slash = config.DamageSlashPerLevel.Value;
            if (config.DamagePierce.HasValue)
                shared.m_damages.m_pierce = config.DamagePierce.Value;
            if (config.DamagePiercePerLevel.HasValue)
                shared.m_damagesPerLevel.m_pierce = config.DamagePiercePerLevel.Value;
            if (config.DamageBlunt.HasValue)
                shared.m_damages.m_blunt = config.DamageBlunt.Value;
            if (config.DamageBluntPerLevel.HasValue)
                shared.m_damagesPerLevel.m_blunt = config.DamageBluntPerLevel.Value;
            if (config.DamageChop.HasValue)
                shared.m_damages.m_chop = config.DamageChop.Value;
            if (config.DamageChopPerLevel.HasValue)
                shared.m_damagesPerLevel.m_chop = config.DamageChopPerLevel.Value;
            if (config.DamagePickaxe.HasValue)
                shared.m_damages.m_pickaxe = config.DamagePickaxe.Value;
            if (config.DamagePickaxePerLevel.HasValue)
                shared.m_damagesPerLevel.m_pickaxe = config.DamagePickaxePerLevel.Value;
            if (config.DamageFire.HasValue)
                shared.m_damages.m_fire = config.DamageFire.Value;
            if (config.DamageFirePerLevel.HasValue)
                shared.m_damagesPerLevel.m_fire = config.DamageFirePerLevel.Value;
            if (config.DamagePoison.HasValue)
                shared.m_damages.m_poison = config.DamagePoison.Value;
            if (config.DamagePoisonPerLevel.HasValue)
                shared.m_damagesPerLevel.m_poison = config.DamagePoisonPerLevel.Value;
            if (config.DamageFrost.HasValue)
                shared.m_damages.m_frost = config.DamageFrost.Value;
            if (config.DamageFrostPerLevel.HasValue)
                shared.m_damagesPerLevel.m_frost = config.DamageFrostPerLevel.Value;
            if (config.DamageLightning.HasValue)
                shared.m_damages.m_lightning = config.DamageLightning.Value;
            if (config.DamageLightningPerLevel.HasValue)
                shared.m_damagesPerLevel.m_lightning = config.DamageLightningPerLevel.Value;
            if (config.DamageSpirit.HasValue)
                shared.m_damages.m_spirit = config.DamageSpirit.Value;
            if (config.DamageSpiritPerLevel.HasValue)
                shared.m_damagesPerLevel.m_spirit = config.DamageSpiritPerLevel.Value;


            ApplyDamageResistance(shared, HitData.DamageType.Blunt, config.BluntResistance);
            ApplyDamageResistance(shared, HitData.DamageType.Slash, config.SlashResistance);
            ApplyDamageResistance(shared, HitData.DamageType.Pierce, config.PierceResistance);
            ApplyDamageResistance(shared, HitData.DamageType.Fire, config.FireResistance);
            ApplyDamageResistance(shared, HitData.DamageType.Frost, config.FrostResistance);
            ApplyDamageResistance(shared, HitData.DamageType.Lightning, config.LightningResistance);
            ApplyDamageResistance(shared, HitData.DamageType.Poison, config.PoisonResistance);
        }

        /// <summary>
        /// Parses the text case-insensitively as a HitData.DamageModifier name, so "resistant" and
        /// "Resistant" both work. Null, empty or unknown text returns with no change. Enum.TryParse
        /// also accepts numeric text. A parsed Normal removes the entry for the type, so having no
        /// entry and having Normal are treated alike; any other modifier replaces the existing
        /// entry or is appended.
        /// </summary>
        private void ApplyDamageResistance(ItemDrop.ItemData.SharedData shared, HitData.DamageType damageType, string? resistanceValue)
        {
            if (string.IsNullOrEmpty(resistanceValue))
                return;

            if (!Enum.TryParse<HitData.DamageModifier>(resistanceValue, true, out var modifier))
                return;

            // Only the first entry for the type is changed, and the method then returns, so a list
            // holding two entries for one type keeps the second. Example: {Blunt: Weak, Fire:
            // Resistant} with Resistant for Blunt becomes {Blunt: Resistant, Fire: Resistant};
            // with Normal it becomes {Fire: Resistant}.
            for (int i = 0; i < shared.m_damageModifiers.Count; i++)
            {
                if (shared.m_damageModifiers[i].m_type == damageType)
                {
                    // RemoveAt is followed directly by the return, so the index shift it causes
                    // never reaches the loop.
                    if (modifier == HitData.DamageModifier.Normal)
                        shared.m_damageModifiers.RemoveAt(i);
                    else
                        shared.m_damageModifiers[i] = new HitData.DamageModPair 
                        { 
                            m_type = damageType, 
                            m_modifier = modifier 
                        };
                    return;
                }
            }
            
            // No entry for the type was found. Normal adds nothing, and any other modifier is
            // appended; for example, Immune for Poison on an empty list gives {Poison: Immune}.
            if (modifier != HitData.DamageModifier.Normal)
            {
                shared.m_damageModifiers.Add(new HitData.DamageModPair
                {
                    m_type = damageType,
                    m_modifier = modifier
                });
            }
        }

        /// <summary>
        /// Pushes crafting settings from the config into the ItemManager item. Each part runs only
        /// when its setting is present, so absent keys keep the item's current recipe. Nothing runs
        /// unless both ObjectDB and ZNetScene exist.
        /// </summary>
        private void ApplyRecipeSettings(ItemManager.Item item, ItemConfig config)
        {
            if (ObjectDB.instance == null || ZNetScene.instance == null) return;

            if (!string.IsNullOrEmpty(config.CraftingStation))
            {
                // ParseCraftingTable matches the station text case-insensitively. The third
                // argument, however, is the text itself only when it equals "Custom" exactly; any
                // other spelling passes an empty string there.
                var craftingTable = ParseCraftingTable(config.CraftingStation);
                item.UpdateItemTableConfig("", craftingTable, config.CraftingStation == "Custom" ? config.CraftingStation : "");
            }

            if (config.StationLevel.HasValue)
            {
                item.UpdateStationLevel("", config.StationLevel.Value);
            }

            // The craft update runs only when required_items has at least one entry, so upgrade
            // items without required items change nothing. Each ingredient becomes a Requirement
            // with its amount from the file and quality set to 0.
            if (config.RequiredItems is not null && config.RequiredItems.Count > 0)
            {
                var requirements = new ItemManager.Item.SerializedRequirements(
                    config.RequiredItems.Select(kvp => new Requirement
                    {
                        itemName = kvp.Key,
                        amount = kvp.Value,
                        quality = 0
                    }).ToList()
                );
                
                // Without upgrade items, upgrades reuse the craft list. For example, required
                // {Wood: 10, Iron: 5} with no upgrade items gives both lists as Wood 10 and Iron
                // 5.
                ItemManager.Item.SerializedRequirements upgradeRequirements = config.RequiredUpgradeItems is not null && config.RequiredUpgradeItems.Count > 0
                    ? new ItemManager.Item.SerializedRequirements(
                        config.RequiredUpgradeItems.Select(kvp => new Requirement
                        {
                            itemName = kvp.Key,
                            amount = kvp.Value,
                            quality = 0
                        }).ToList()
                      )
                    : requirements;

                // Both lists are passed together, so this one call replaces the craft and the
                // upgrade requirements.
                item.UpdateCraftConfig(
                    "",
                    requirements,
                    upgradeRequirements
                );
            }

            // Craft amount, one-ingredient mode and quality multiplier are each updated only when
            // the file gives a value; null keeps the current setting.
            if (config.CraftAmount.HasValue)
            {
                item.UpdateCraftAmount("", config.CraftAmount.Value);
            }

            if (config.RequireOneIngredient.HasValue)
            {
                item.UpdateRequireOneIngredient("", config.RequireOneIngredient.Value);
            }

            if (config.QualityMultiplier.HasValue)
            {
                item.UpdateQualityMultiplier("", config.QualityMultiplier.Value);
            }
        }

        /// <summary>
        /// Lower-cases the name and maps it to a CraftingTable. "none", "disabled", null and any
        /// unknown name all map to Disabled, so a typo such as "Workbnch" turns crafting off rather
        /// than failing. Example: "ArtisanTable" becomes "artisantable" and maps to ArtisanTable.
        /// </summary>
        private static CraftingTable ParseCraftingTable(string stationName)
        {
            return stationName?.ToLower() switch
            {
                "none" => CraftingTable.Disabled,
                "inventory" => CraftingTable.Inventory,
                "workbench" => CraftingTable.Workbench,
                "forge" => CraftingTable.Forge,
                "cauldron" => CraftingTable.Cauldron,
                "artisantable" => CraftingTable.ArtisanTable,
                "stonecutter" => CraftingTable.StoneCutter,
                "magetable" => CraftingTable.MageTable,
                "blackforge" => CraftingTable.BlackForge,
                "custom" => CraftingTable.Custom,
                "disabled" => CraftingTable.Disabled,
                _ => CraftingTable.Disabled
            };
        }

        /// <summary>
        /// A null drops setting leaves the item's drops alone. Any non-null map, including an empty
        /// one, first clears every existing drop, so drops: {} removes them all. Each configured
        /// creature is then added, and UpdateCharacterDrop is called once the list is rebuilt.
        /// </summary>
        private void ApplyDropSettings(ItemManager.Item item, ItemConfig config)
        {
            if (config.Drops is not null)
            {
                item.DropsFrom.Drops.Clear();
                
                foreach (var kvp in config.Drops)
                {
                    // The key is the creature name and the value the chance from the file; the
                    // remaining arguments are the same for every drop.
                    item.DropsFrom.Add(kvp.Key, kvp.Value, 1, null, true);
                }
                
                item.UpdateCharacterDrop();
            }
        }

        /// <summary>
        /// Reads the file into _itemConfigs, creating the folder first and writing a new file when
        /// none exists. Entries merge key by key: the file wins for its keys, and other keys stay
        /// as they were. On a server, unless a sync is being applied, the raw file text is
        /// published when it differs from the current synced value. Errors are logged, and a parse
        /// error leaves the dictionary unchanged.
        /// </summary>
        private void LoadConfig()
        {
            try
            {
                if (!Directory.Exists(ConfigFolderPath))
                {
                    Directory.CreateDirectory(ConfigFolderPath);
                }
                
                if (File.Exists(_configFilePath))
                {
                    var yamlContent = "";
                    // The file is read up to three times, 100 milliseconds apart, stopping early
                    // only once the text exceeds 80000 characters; the last read is the one used.
                    // For a 5000-character file the steps are read, sleep, read, sleep, read, then
                    // parse, so the calling thread blocks for about 200 ms. A file over that
                    // length is read once, with no sleep.
                    var maxRetries = 3;
                    
                    for (int retry = 0; retry < maxRetries; retry++)
                    {
                        yamlContent = File.ReadAllText(_configFilePath);
                        
                        if (yamlContent.Length > 80000)
                        {
                            break;
                        }
                        
                        if (retry < maxRetries - 1)
                        {
                            Thread.Sleep(100);
                        }
                    }
                    
                    // An empty file ends the load here: nothing is merged, published or rewritten.
                    if (yamlContent.Length == 0)
                        return;
                    
                    // A null result is replaced by an empty map, so the merge below does nothing.
                    var configs = _deserializer.Deserialize<Dictionary<string, ItemConfig>>(yamlContent) ?? new Dictionary<string, ItemConfig>();
                    
                    // Merging rather than replacing means keys deleted from the file keep their
                    // previous settings in memory.
                    foreach (var kvp in configs)
                    {
                        _itemConfigs[kvp.Key] = kvp.Value;
                    }
                    
                    // The published string is the file text exactly, comments included, and
                    // clients parse it with the same deserializer. Comparing with the current
                    // value keeps unchanged text from being published again.
                    if (!_isUpdatingFromSync && _syncedYamlData != null && ZNet.instance?.IsServer() == true && _syncedYamlData.Value != yamlContent)
                    {
                        _syncedYamlData.Value = yamlContent;
                    }
                }
                else
                {
                    // With no file, the current dictionary is written out. At construction time
                    // that means a header with no entries.
                    SaveConfig();
                }
            }
            catch (Exception ex)
            {
                LoTRStuffPlugin.LoTRStuffLogger.LogError($"Error loading {_categoryName} config: {ex}");
            }
        }

        /// <summary>
        /// Writes the formatted file, then on a server publishes a plain serialization of
        /// _itemConfigs rather than the formatted text, so the synced string and the file differ in
        /// form. A later LoadConfig that publishes the file text therefore counts as a change even
        /// when the settings are the same. Errors are logged, not thrown.
        /// </summary>
        public void SaveConfig()
        {
            try
            {
                var formattedYaml = GenerateFormattedYaml();
                File.WriteAllText(_configFilePath, formattedYaml);
                
                var yaml = _serializer.Serialize(_itemConfigs);
                if (!_isUpdatingFromSync && _syncedYamlData != null && ZNet.instance?.IsServer() == true && _syncedYamlData.Value != yaml)
                {
                    _syncedYamlData.Value = yaml;
                }
            }
            catch (Exception ex)
            {
                LoTRStuffPlugin.LoTRStuffLogger.LogError($"Error saving {_categoryName} config: {ex}");
            }
        }
        
        /// <summary>
        /// Builds the file text. A header comes first, then entries grouped under each entry's
        /// Category. Each entry gets display and general stats, then sections chosen by item_type,
        /// then recipe and drops. Every value is padded to column 100 and followed by a comment
        /// whose "Default" is the value being written, not a fixed default. Only keys with a line
        /// here reach the file.
        /// </summary>
        private string GenerateFormattedYaml()
        {
            var sb = new StringBuilder();
            
            sb.AppendLine("# ========================================");
            sb.AppendLine($"# LoTRStuff - {_categoryName} Configuration");
            sb.AppendLine("# ========================================");
            sb.AppendLine($"# Configure recipes, trader info, and drops for all {_categoryName.ToLower()}");
            sb.AppendLine("# Singleplayer: Changes take effect immediately on save");
            sb.AppendLine("# Multiplayer: Server config syncs to all clients immediately on save");
            sb.AppendLine();
            
            // Groups entries by Category so each group prints under one heading; each group's list
            // keeps the order in which the dictionary yielded its entries.
            var groupedItems = new Dictionary<string, List<KeyValuePair<string, ItemConfig>>>();
            foreach (var kvp in _itemConfigs)
            {
                // Entries with no Category fall into the "Items" group.
                var category = kvp.Value.Category ?? "Items";
                if (!groupedItems.ContainsKey(category))
                    groupedItems[category] = new List<KeyValuePair<string, ItemConfig>>();
                groupedItems[category].Add(kvp);
            }
            
            // Groups are sorted by name, for example "Armor" before "Items" before "Weapons", so
            // group order in the file does not follow registration order.
            foreach (var category in groupedItems.Keys.OrderBy(k => k))
            {
                sb.AppendLine($"# ===== {category.ToUpper()} =====");
                sb.AppendLine();
                
                foreach (var kvp in groupedItems[category])
                {
                    var prefabName = kvp.Key;
                    var config = kvp.Value;
                    
                    sb.AppendLine($"{prefabName}:");
                    
                    // A missing item type counts as Generic. The checks below compare exact,
                    // case-sensitive strings, so an entry typed "weapon" matches none of the typed
                    // sections and gets only the display, stats, recipe and drop blocks.
                    var itemType = config.ItemType ?? "Generic";
                    
                    sb.AppendLine("  # ===== DISPLAY =====");
                    // Name and description go through F, which prints null as nothing. An unset
                    // name therefore writes "name: " followed by padding and a comment, which
                    // parses back as null.
                    sb.AppendLine($"{PadToColumn($"  name: {F(config.Name)}", 100)}# Default: {F(config.Name)} | Display name for this item");
                    sb.AppendLine($"{PadToColumn($"  description: {F(config.Description)}", 100)}# Default: {F(config.Description)} | Description for this item");
                    sb.AppendLine();
                    
                    sb.AppendLine("  # ===== ITEM STATS =====");
                    // These stats are written for every type. A null number prints as an empty
                    // value; for example, an unset max stack size writes "max_stack_size: ", which
                    // reads back as null, so an unset value stays unset across a save and load.
                    sb.AppendLine($"{PadToColumn($"  item_type: {itemType}", 100)}# Default: {itemType} | Options: Generic, Consumable, Weapon, Shield, Armor, Tool");
                    sb.AppendLine($"{PadToColumn($"  max_stack_size: {config.MaxStackSize}", 100)}# Default: {config.MaxStackSize} | Maximum stack size (1-999)");
                    sb.AppendLine($"{PadToColumn($"  weight: {F(config.Weight)}", 100)}# Default: {F(config.Weight)} | Item weight (0.0-100.0)");
                    sb.AppendLine($"{PadToColumn($"  max_quality: {config.MaxQuality}", 100)}# Default: {config.MaxQuality} | Maximum upgrade level (1-10)");
                    sb.AppendLine($"{PadToColumn($"  value: {config.Value}", 100)}# Default: {config.Value} | Coin value (0-9999)");
                    // Booleans are lower-cased to true or false; a null one prints empty, like the
                    // numbers.
                    sb.AppendLine($"{PadToColumn($"  teleportable: {config.Teleportable?.ToString().ToLower()}", 100)}# Default: {config.Teleportable?.ToString().ToLower()} | Options: true, false | Can be teleported through portals");
                    sb.AppendLine();
                    
                    // A section prints its heading whenever the type matches, but each key only
                    // when set. A weapon with no durability fields still gets an empty DURABILITY
                    // heading.
                    if (itemType == "Weapon" || itemType == "Shield" || itemType == "Armor" || itemType == "Tool")
                    {
                        sb.AppendLine("  # ===== DURABILITY =====");
                        if (config.Durability.HasValue)
                            sb.AppendLine($"{PadToColumn($"  durability: {F(config.Durability.Value)}", 100)}# Default: {F(config.Durability.Value)} | Base durability (1.0-1000.0)");
                        if (config.DurabilityPerLevel.HasValue)
                            sb.AppendLine($"{PadToColumn($"  durability_per_level: {F(config.DurabilityPerLevel.Value)}", 100)}# Default: {F(config.DurabilityPerLevel.Value)} | Durability gained per upgrade (0.0-500.0)");
                        if (config.MovementSpeedModifier.HasValue)
                            sb.AppendLine($"{PadToColumn($"  movement_speed_modifier: {F(config.MovementSpeedModifier.Value)}", 100)}# Default: {F(config.MovementSpeedModifier.Value)} | Movement speed modifier (-1.0 to 1.0)");
                        sb.AppendLine();
                    }
                    
                    // Per-level lines are nested under their base value. block_armor_per_level is
                    // written only when block_armor is also set, and the same holds for
                    // block_force.
                    if (itemType == "Weapon" || itemType == "Shield")
                    {
                        sb.AppendLine("  # ===== BLOCKING =====");
                        if (config.BlockArmor.HasValue)
                        {
                            sb.AppendLine($"{PadToColumn($"  block_armor: {F(config.BlockArmor.Value)}", 100)}# Default: {F(config.BlockArmor.Value)} | Block power (0.0-200.0)");
                            if (config.BlockArmorPerLevel.HasValue)
                                sb.AppendLine($"{PadToColumn($"  block_armor_per_level: {F(config.BlockArmorPerLevel.Value)}", 100)}# Default: {F(config.BlockArmorPerLevel.Value)} | Block power per level (0.0-100.0)");
                        }
                        if (config.BlockForce.HasValue)
                        {
                            sb.AppendLine($"{PadToColumn($"  block_force: {F(config.BlockForce.Value)}", 100)}# Default: {F(config.BlockForce.Value)} | Deflection force (0.0-100.0)");
                            if (config.BlockForcePerLevel.HasValue)
                                sb.AppendLine($"{PadToColumn($"  block_force_per_level: {F(config.BlockForcePerLevel.Value)}", 100)}# Default: {F(config.BlockForcePerLevel.Value)} | Deflection force per level (0.0-50.0)");
                        }
                        if (config.ParryBonus.HasValue)
                            sb.AppendLine($"{PadToColumn($"  parry_bonus: {F(config.ParryBonus.Value)}", 100)}# Default: {F(config.ParryBonus.Value)} | Parry/timed block bonus (1.0-10.0)");
                        sb.AppendLine();
                    }
                    
                    // Armor and Shield entries get the armor lines; the resistance block that
                    // follows uses the same type test.
                    if (itemType == "Armor" || itemType == "Shield")
                    {
                        sb.AppendLine("  # ===== ARMOR =====");
                        if (config.Armor.HasValue)
                            sb.AppendLine($"{PadToColumn($"  armor: {F(config.Armor.Value)}", 100)}# Default: {F(config.Armor.Value)} | Armor value (0.0-200.0)");
                        if (config.ArmorPerLevel.HasValue)
                            sb.AppendLine($"{PadToColumn($"  armor_per_level: {F(config.ArmorPerLevel.Value)}", 100)}# Default: {F(config.ArmorPerLevel.Value)} | Armor per upgrade level (0.0-100.0)");
                        sb.AppendLine();
                    }
                    
                    // Resistance strings are printed as stored, without checking that they parse;
                    // ApplyDamageResistance decides whether they take effect.
                    if (itemType == "Armor" || itemType == "Shield")
                    {
                        sb.AppendLine("  # ===== DAMAGE RESISTANCES =====");
                        if (!string.IsNullOrEmpty(config.BluntResistance))
                            sb.AppendLine($"{PadToColumn($"  blunt_resistance: {config.BluntResistance}", 100)}# Default: {config.BluntResistance} | Options: Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak | Blunt damage resistance");
                        if (!string.IsNullOrEmpty(config.SlashResistance))
                            sb.AppendLine($"{PadToColumn($"  slash_resistance: {config.SlashResistance}", 100)}# Default: {config.SlashResistance} | Options: Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak | Slash damage resistance");
                        if (!string.IsNullOrEmpty(config.PierceResistance))
                            sb.AppendLine($"{PadToColumn($"  pierce_resistance: {config.PierceResistance}", 100)}# Default: {config.PierceResistance} | Options: Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak | Pierce damage resistance");
                        if (!string.IsNullOrEmpty(config.FireResistance))
                            sb.AppendLine($"{PadToColumn($"  fire_resistance: {config.FireResistance}", 100)}# Default: {config.FireResistance} | Options: Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak | Fire damage resistance");
                        if (!string.IsNullOrEmpty(config.FrostResistance))
                            sb.AppendLine($"{PadToColumn($"  frost_resistance: {config.FrostResistance}", 100)}# Default: {config.FrostResistance} | Options: Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak | Frost damage resistance");
                        if (!string.IsNullOrEmpty(config.LightningResistance))
                            sb.AppendLine($"{PadToColumn($"  lightning_resistance: {config.LightningResistance}", 100)}# Default: {config.LightningResistance} | Options: Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak | Lightning damage resistance");
                        if (!string.IsNullOrEmpty(config.PoisonResistance))
                            sb.AppendLine($"{PadToColumn($"  poison_resistance: {config.PoisonResistance}", 100)}# Default: {config.PoisonResistance} | Options: Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak | Poison damage resistance");
                        // The equip effect is written here for Armor and Shield, and again in the
                        // Weapon section. Each entry has one type, so the line appears at most
                        // once per entry.
                        if (!string.IsNullOrEmpty(config.EquipStatusEffect))
                            sb.AppendLine($"{PadToColumn($"  equip_status_effect: {config.EquipStatusEffect}", 100)}# Default: {config.EquipStatusEffect} | Status effect applied when equipped");
                        sb.AppendLine();
                    }
                    
                    // The tool tier, heading included, prints only for Tool entries that have a
                    // tier.
                    if (itemType == "Tool" && config.ToolTier.HasValue)
                    {
                        sb.AppendLine("  # ===== TOOL TIER =====");
                        sb.AppendLine($"{PadToColumn($"  tool_tier: {config.ToolTier.Value}", 100)}# Default: {config.ToolTier.Value} | Tool tier (0-10)");
                        sb.AppendLine();
                    }
                    
                    // Food values and the consume effect are written only for Consumable entries,
                    // each only when set.
                    if (itemType == "Consumable")
                    {
                        sb.AppendLine("  # ===== CONSUMABLE (FOOD) =====");
                        if (config.FoodHealth.HasValue)
                            sb.AppendLine($"{PadToColumn($"  food_health: {F(config.FoodHealth.Value)}", 100)}# Default: {F(config.FoodHealth.Value)} | Health bonus (0.0-300.0)");
                        if (config.FoodStamina.HasValue)
                            sb.AppendLine($"{PadToColumn($"  food_stamina: {F(config.FoodStamina.Value)}", 100)}# Default: {F(config.FoodStamina.Value)} | Stamina bonus (0.0-300.0)");
                        if (config.FoodEitr.HasValue)
                            sb.AppendLine($"{PadToColumn($"  food_eitr: {F(config.FoodEitr.Value)}", 100)}# Default: {F(config.FoodEitr.Value)} | Eitr bonus (0.0-300.0)");
                        if (config.FoodDuration.HasValue)
                            sb.AppendLine($"{PadToColumn($"  food_duration: {F(config.FoodDuration.Value)}", 100)}# Default: {F(config.FoodDuration.Value)} | Duration in seconds (0.0-3600.0)");
                        if (config.FoodHealthRegen.HasValue)
                            sb.AppendLine($"{PadToColumn($"  food_health_regen: {F(config.FoodHealthRegen.Value)}", 100)}# Default: {F(config.FoodHealthRegen.Value)} | Health regen per tick (0.0-10.0)");
                        if (!string.IsNullOrEmpty(config.ConsumeStatusEffect))
                            sb.AppendLine($"{PadToColumn($"  consume_status_effect: {config.ConsumeStatusEffect}", 100)}# Default: {config.ConsumeStatusEffect} | Status effect applied when consumed");
                        sb.AppendLine();
                    }
                    
                    // The modifier block, heading included, appears only when the type is
                    // Consumable, Armor or Shield and at least one of the ten modifiers is set.
                    if (itemType == "Consumable" || itemType == "Armor" || itemType == "Shield")
                    {
                        if (config.EitrRegenModifier.HasValue || config.HomeItemsStaminaModifier.HasValue ||
                            config.HeatResistanceModifier.HasValue || config.JumpStaminaModifier.HasValue ||
                            config.AttackStaminaModifier.HasValue || config.BlockStaminaModifier.HasValue ||
                            config.DodgeStaminaModifier.HasValue || config.SwimStaminaModifier.HasValue ||
                            config.SneakStaminaModifier.HasValue || config.RunStaminaModifier.HasValue)
                        {
                            sb.AppendLine("  # ===== STAT MODIFIERS =====");
                            if (config.EitrRegenModifier.HasValue)
                                sb.AppendLine($"{PadToColumn($"  eitr_regen_modifier: {F(config.EitrRegenModifier.Value)}", 100)}# Default: {F(config.EitrRegenModifier.Value)} | Eitr regen modifier (-10.0 to 10.0)");
                            if (config.HomeItemsStaminaModifier.HasValue)
                                sb.AppendLine($"{PadToColumn($"  home_items_stamina_modifier: {F(config.HomeItemsStaminaModifier.Value)}", 100)}# Default: {F(config.HomeItemsStaminaModifier.Value)} | Home items stamina modifier (-10.0 to 10.0)");
                            if (config.HeatResistanceModifier.HasValue)
                                sb.AppendLine($"{PadToColumn($"  heat_resistance_modifier: {F(config.HeatResistanceModifier.Value)}", 100)}# Default: {F(config.HeatResistanceModifier.Value)} | Heat resistance modifier (-10.0 to 10.0)");
                            if (config.JumpStaminaModifier.HasValue)
                                sb.AppendLine($"{PadToColumn($"  jump_stamina_modifier: {F(config.JumpStaminaModifier.Value)}", 100)}# Default: {F(config.JumpStaminaModifier.Value)} | Jump stamina modifier (-1.0 to 1.0)");
                            if (config.AttackStaminaModifier.HasValue)
                                sb.AppendLine($"{PadToColumn($"  attack_stamina_modifier: {F(config.AttackStaminaModifier.Value)}", 100)}# Default: {F(config.AttackStaminaModifier.Value)} | Attack stamina modifier (-1.0 to 1.0)");
                            if (config.BlockStaminaModifier.HasValue)
                                sb.AppendLine($"{PadToColumn($"  block_stamina_modifier: {F(config.BlockStaminaModifier.Value)}", 100)}# Default: {F(config.BlockStaminaModifier.Value)} | Block stamina modifier (-1.0 to 1.0)");
                            if (config.DodgeStaminaModifier.HasValue)
                                sb.AppendLine($"{PadToColumn($"  dodge_stamina_modifier: {F(config.DodgeStaminaModifier.Value)}", 100)}# Default: {F(config.DodgeStaminaModifier.Value)} | Dodge stamina modifier (-1.0 to 1.0)");
                            if (config.SwimStaminaModifier.HasValue)
                                sb.AppendLine($"{PadToColumn($"  swim_stamina_modifier: {F(config.SwimStaminaModifier.Value)}", 100)}# Default: {F(config.SwimStaminaModifier.Value)} | Swim stamina modifier (-1.0 to 1.0)");
                            if (config.SneakStaminaModifier.HasValue)
                                sb.AppendLine($"{PadToColumn($"  sneak_stamina_modifier: {F(config.SneakStaminaModifier.Value)}", 100)}# Default: {F(config.SneakStaminaModifier.Value)} | Sneak stamina modifier (-1.0 to 1.0)");
                            if (config.RunStaminaModifier.HasValue)
                                sb.AppendLine($"{PadToColumn($"  run_stamina_modifier: {F(config.RunStaminaModifier.Value)}", 100)}# Default: {F(config.RunStaminaModifier.Value)} | Run stamina modifier (-1.0 to 1.0)");
                            sb.AppendLine();
                        }
                    }
                    
                    // Weapon entries get knockback, backstab, attack costs and status effects. The
                    // effect chance prints only under a set attack effect.
                    if (itemType == "Weapon")
                    {
                        sb.AppendLine("  # ===== WEAPON STATS =====");
                        if (config.Knockback.HasValue)
                            sb.AppendLine($"{PadToColumn($"  knockback: {F(config.Knockback.Value)}", 100)}# Default: {F(config.Knockback.Value)} | Knockback force (0.0-200.0)");
                        if (config.BackstabBonus.HasValue)
                            sb.AppendLine($"{PadToColumn($"  backstab_bonus: {F(config.BackstabBonus.Value)}", 100)}# Default: {F(config.BackstabBonus.Value)} | Backstab damage multiplier (1.0-10.0)");
                        if (config.AttackStamina.HasValue)
                            sb.AppendLine($"{PadToColumn($"  attack_stamina: {F(config.AttackStamina.Value)}", 100)}# Default: {F(config.AttackStamina.Value)} | Stamina cost per attack (0.0-100.0)");
                        if (config.HealthCost.HasValue)
                            sb.AppendLine($"{PadToColumn($"  health_cost: {F(config.HealthCost.Value)}", 100)}# Default: {F(config.HealthCost.Value)} | Health cost per attack (0.0-100.0)");
                        if (config.HealthCostPercentage.HasValue)
                            sb.AppendLine($"{PadToColumn($"  health_cost_percentage: {F(config.HealthCostPercentage.Value)}", 100)}# Default: {F(config.HealthCostPercentage.Value)} | Health cost as percentage (0.0-1.0)");
                        if (config.EitrCost.HasValue)
                            sb.AppendLine($"{PadToColumn($"  eitr_cost: {F(config.EitrCost.Value)}", 100)}# Default: {F(config.EitrCost.Value)} | Eitr cost per attack (0.0-100.0)");
                        if (!string.IsNullOrEmpty(config.AttackStatusEffect))
                        {
                            sb.AppendLine($"{PadToColumn($"  attack_status_effect: {config.AttackStatusEffect}", 100)}# Default: {config.AttackStatusEffect} | Status effect applied on hit");
                            if (config.AttackStatusEffectChance.HasValue)
                                sb.AppendLine($"{PadToColumn($"  attack_status_effect_chance: {F(config.AttackStatusEffectChance.Value)}", 100)}# Default: {F(config.AttackStatusEffectChance.Value)} | Chance to apply effect (0.0-1.0)");
                        }
                        if (!string.IsNullOrEmpty(config.EquipStatusEffect))
                            sb.AppendLine($"{PadToColumn($"  equip_status_effect: {config.EquipStatusEffect}", 100)}# Default: {config.EquipStatusEffect} | Status effect applied when equipped");
                        sb.AppendLine();
                    }
                    
                    // Bow entries get their own block: knockback, backstab and stamina shared with
                    // weapons, plus the projectile settings. The spawn count prints only under a
                    // set spawn prefab.
                    if (itemType == "Bow")
                    {
                        sb.AppendLine("  # ===== BOW/PROJECTILE STATS =====");
                        if (config.Knockback.HasValue)
                            sb.AppendLine($"{PadToColumn($"  knockback: {F(config.Knockback.Value)}", 100)}# Default: {F(config.Knockback.Value)} | Knockback force (0.0-200.0)");
                        if (config.BackstabBonus.HasValue)
                            sb.AppendLine($"{PadToColumn($"  backstab_bonus: {F(config.BackstabBonus.Value)}", 100)}# Default: {F(config.BackstabBonus.Value)} | Backstab damage multiplier (1.0-10.0)");
                        if (config.AttackStamina.HasValue)
                            sb.AppendLine($"{PadToColumn($"  attack_stamina: {F(config.AttackStamina.Value)}", 100)}# Default: {F(config.AttackStamina.Value)} | Stamina cost per attack (0.0-100.0)");
                        if (config.ProjectileAOE.HasValue)
                            sb.AppendLine($"{PadToColumn($"  projectile_aoe: {F(config.ProjectileAOE.Value)}", 100)}# Default: {F(config.ProjectileAOE.Value)} | Projectile AOE radius (0.0-20.0, 0 = no AOE)");
                        if (!string.IsNullOrEmpty(config.ProjectileSpawnOnHit))
                        {
                            sb.AppendLine($"{PadToColumn($"  projectile_spawn_on_hit: {config.ProjectileSpawnOnHit}", 100)}# Default: {config.ProjectileSpawnOnHit} | Prefab to spawn on hit");
                            if (config.ProjectileSpawnCount.HasValue)
                                sb.AppendLine($"{PadToColumn($"  projectile_spawn_count: {config.ProjectileSpawnCount.Value}", 100)}# Default: {config.ProjectileSpawnCount.Value} | Number to spawn (1-10)");
                        }
                        if (config.ProjectileCount.HasValue)
                            sb.AppendLine($"{PadToColumn($"  projectile_count: {config.ProjectileCount.Value}", 100)}# Default: {config.ProjectileCount.Value} | Number of projectiles fired (1-20)");
                        if (!string.IsNullOrEmpty(config.AttackStatusEffect))
                        {
                            sb.AppendLine($"{PadToColumn($"  attack_status_effect: {config.AttackStatusEffect}", 100)}# Default: {config.AttackStatusEffect} | Status effect applied on hit");
                            if (config.AttackStatusEffectChance.HasValue)
                                sb.AppendLine($"{PadToColumn($"  attack_status_effect_chance: {F(config.AttackStatusEffectChance.Value)}", 100)}# Default: {F(config.AttackStatusEffectChance.Value)} | Chance to apply effect (0.0-1.0)");
                        }
                        sb.AppendLine();
                    }
                    
                    // The AOE block needs type Bow and either a radius or an AOE status effect.
                    // Its true/false flags print only inside this block.
                    if (itemType == "Bow" && (config.AOERadius.HasValue || !string.IsNullOrEmpty(config.AOEStatusEffect)))
                    {
                        sb.AppendLine("  # ===== AOE STATS =====");
                        if (config.AOERadius.HasValue)
                            sb.AppendLine($"{PadToColumn($"  aoe_radius: {F(config.AOERadius.Value)}", 100)}# Default: {F(config.AOERadius.Value)} | AOE radius (0.0-20.0)");
                        if (config.AOEScaleDamageByDistance.HasValue)
                            sb.AppendLine($"{PadToColumn($"  aoe_scale_damage_by_distance: {config.AOEScaleDamageByDistance.Value.ToString().ToLower()}", 100)}# Default: {config.AOEScaleDamageByDistance.Value.ToString().ToLower()} | Options: true, false | Damage scales by distance from center");
                        if (!string.IsNullOrEmpty(config.AOEStatusEffect))
                            sb.AppendLine($"{PadToColumn($"  aoe_status_effect: {config.AOEStatusEffect}", 100)}# Default: {config.AOEStatusEffect} | Status effect applied in AOE");
                        if (config.AOEHitOwner.HasValue)
                            sb.AppendLine($"{PadToColumn($"  aoe_hit_owner: {config.AOEHitOwner.Value.ToString().ToLower()}", 100)}# Default: {config.AOEHitOwner.Value.ToString().ToLower()} | Options: true, false | AOE can hit owner");
                        if (config.AOEHitFriendly.HasValue)
                            sb.AppendLine($"{PadToColumn($"  aoe_hit_friendly: {config.AOEHitFriendly.Value.ToString().ToLower()}", 100)}# Default: {config.AOEHitFriendly.Value.ToString().ToLower()} | Options: true, false | AOE can hit friendly targets");
                        if (config.AOEHitEnemy.HasValue)
                            sb.AppendLine($"{PadToColumn($"  aoe_hit_enemy: {config.AOEHitEnemy.Value.ToString().ToLower()}", 100)}# Default: {config.AOEHitEnemy.Value.ToString().ToLower()} | Options: true, false | AOE can hit enemy targets");
                        if (config.AOEHitCharacters.HasValue)
                            sb.AppendLine($"{PadToColumn($"  aoe_hit_characters: {config.AOEHitCharacters.Value.ToString().ToLower()}", 100)}# Default: {config.AOEHitCharacters.Value.ToString().ToLower()} | Options: true, false | AOE can hit characters");
                        if (config.AOEHitProps.HasValue)
                            sb.AppendLine($"{PadToColumn($"  aoe_hit_props: {config.AOEHitProps.Value.ToString().ToLower()}", 100)}# Default: {config.AOEHitProps.Value.ToString().ToLower()} | Options: true, false | AOE can hit props/structures");
                        sb.AppendLine();
                    }
                    
                    // Damage lines print for Weapon, Bow and Tool. As with blocking, each
                    // per-level value prints only under its base value.
                    if (itemType == "Weapon" || itemType == "Bow" || itemType == "Tool")
                    {
                        sb.AppendLine("  # ===== DAMAGE TYPES =====");
                        if (config.DamageTrue.HasValue)
                        {
                            sb.AppendLine($"{PadToColumn($"  damage_true: {F(config.DamageTrue.Value)}", 100)}# Default: {F(config.DamageTrue.Value)} | True damage (0.0-500.0)");
                            if (config.DamageTruePerLevel.HasValue)
                                sb.AppendLine($"{PadToColumn($"  damage_true_per_level: {F(config.DamageTruePerLevel.Value)}", 100)}# Default: {F(config.DamageTruePerLevel.Value)} | True damage per level (0.0-250.0)");
                        }
                        if (config.DamageSlash.HasValue)
                        {
                            sb.AppendLine($"{PadToColumn($"  damage_slash: {F(config.DamageSlash.Value)}", 100)}# Default: {F(config.DamageSlash.Value)} | Slash damage (0.0-500.0)");
                            if (config.DamageSlashPerLevel.HasValue)
                                sb.AppendLine($"{PadToColumn($"  damage_slash_per_level: {F(config.DamageSlashPerLevel.Value)}", 100)}# Default: {F(config.DamageSlashPerLevel.Value)} | Slash damage per level (0.0-250.0)");
                        }
                        if (config.DamagePierce.HasValue)
                        {
                            sb.AppendLine($"{PadToColumn($"  damage_pierce: {F(config.DamagePierce.Value)}", 100)}# Default: {F(config.DamagePierce.Value)} | Pierce damage (0.0-500.0)");
                            if (config.DamagePiercePerLevel.HasValue)
                                sb.AppendLine($"{PadToColumn($"  damage_pierce_per_level: {F(config.DamagePiercePerLevel.Value)}", 100)}# Default: {F(config.DamagePiercePerLevel.Value)} | Pierce damage per level (0.0-250.0)");
                        }
                        if (config.DamageBlunt.HasValue)
                        {
                            sb.AppendLine($"{PadToColumn($"  damage_blunt: {F(config.DamageBlunt.Value)}", 100)}# Default: {F(config.DamageBlunt.Value)} | Blunt damage (0.0-500.0)");
                            if (config.DamageBluntPerLevel.HasValue)
                                sb.AppendLine($"{PadToColumn($"  damage_blunt_per_level: {F(config.DamageBluntPerLevel.Value)}", 100)}# Default: {F(config.DamageBluntPerLevel.Value)} | Blunt damage per level (0.0-250.0)");
                        }
                        if (config.DamageChop.HasValue)
                        {
                            sb.AppendLine($"{PadToColumn($"  damage_chop: {F(config.DamageChop.Value)}", 100)}# Default: {F(config.DamageChop.Value)} | Chop damage (0.0-500.0)");
                            if (config.DamageChopPerLevel.HasValue)
                                sb.AppendLine($"{PadToColumn($"  damage_chop_per_level: {F(config.DamageChopPerLevel.Value)}", 100)}# Default: {F(config.DamageChopPerLevel.Value)} | Chop damage per level (0.0-250.0)");
                        }
                        if (config.DamagePickaxe.HasValue)
                        {
                            sb.AppendLine($"{PadToColumn($"  damage_pickaxe: {F(config.DamagePickaxe.Value)}", 100)}# Default: {F(config.DamagePickaxe.Value)} | Pickaxe damage (0.0-500.0)");
                            if (config.DamagePickaxePerLevel.HasValue)
                                sb.AppendLine($"{PadToColumn($"  damage_pickaxe_per_level: {F(config.DamagePickaxePerLevel.Value)}", 100)}# Default: {F(config.DamagePickaxePerLevel.Value)} | Pickaxe damage per level (0.0-250.0)");
                        }
                        if (config.DamageFire.HasValue)
                        {
                            sb.AppendLine($"{PadToColumn($"  damage_fire: {F(config.DamageFire.Value)}", 100)}# Default: {F(config.DamageFire.Value)} | Fire damage (0.0-500.0)");
                            if (config.DamageFirePerLevel.HasValue)
                                sb.AppendLine($"{PadToColumn($"  damage_fire_per_level: {F(config.DamageFirePerLevel.Value)}", 100)}# Default: {F(config.DamageFirePerLevel.Value)} | Fire damage per level (0.0-250.0)");
                        }
                        if (config.DamagePoison.HasValue)
                        {
                            sb.AppendLine($"{PadToColumn($"  damage_poison: {F(config.DamagePoison.Value)}", 100)}# Default: {F(config.DamagePoison.Value)} | Poison damage (0.0-500.0)");
                            if (config.DamagePoisonPerLevel.HasValue)
                                sb.AppendLine($"{PadToColumn($"  damage_poison_per_level: {F(config.DamagePoisonPerLevel.Value)}", 100)}# Default: {F(config.DamagePoisonPerLevel.Value)} | Poison damage per level (0.0-250.0)");
                        }
                        if (config.DamageFrost.HasValue)
                        {
                            sb.AppendLine($"{PadToColumn($"  damage_frost: {F(config.DamageFrost.Value)}", 100)}# Default: {F(config.DamageFrost.Value)} | Frost damage (0.0-500.0)");
                            if (config.DamageFrostPerLevel.HasValue)
                                sb.AppendLine($"{PadToColumn($"  damage_frost_per_level: {F(config.DamageFrostPerLevel.Value)}", 100)}# Default: {F(config.DamageFrostPerLevel.Value)} | Frost damage per level (0.0-250.0)");
                        }
                        if (config.DamageLightning.HasValue)
                        {
                            sb.AppendLine($"{PadToColumn($"  damage_lightning: {F(config.DamageLightning.Value)}", 100)}# Default: {F(config.DamageLightning.Value)} | Lightning damage (0.0-500.0)");
                            if (config.DamageLightningPerLevel.HasValue)
                                sb.AppendLine($"{PadToColumn($"  damage_lightning_per_level: {F(config.DamageLightningPerLevel.Value)}", 100)}# Default: {F(config.DamageLightningPerLevel.Value)} | Lightning damage per level (0.0-250.0)");
                        }
                        if (config.DamageSpirit.HasValue)
                        {
                            sb.AppendLine($"{PadToColumn($"  damage_spirit: {F(config.DamageSpirit.Value)}", 100)}# Default: {F(config.DamageSpirit.Value)} | Spirit damage (0.0-500.0)");
                            if (config.DamageSpiritPerLevel.HasValue)
                                sb.AppendLine($"{PadToColumn($"  damage_spirit_per_level: {F(config.DamageSpiritPerLevel.Value)}", 100)}# Default: {F(config.DamageSpiritPerLevel.Value)} | Spirit damage per level (0.0-250.0)");
                        }
                        sb.AppendLine();
                    }
                    
                    // Every entry gets a recipe block. With a station set, the station levels,
                    // ingredient maps, one-ingredient mode and multiplier follow, and each
                    // ingredient map prints as nested name-amount lines, or as {} when empty.
                    sb.AppendLine("  # ===== RECIPE =====");
                    if (!string.IsNullOrEmpty(config.CraftingStation))
                    {
                        sb.AppendLine($"{PadToColumn($"  crafting_station: {config.CraftingStation}", 100)}# Default: {config.CraftingStation} | Options: None, Inventory, Workbench, Forge, Cauldron, ArtisanTable, StoneCutter, MageTable, BlackForge");
                        sb.AppendLine($"{PadToColumn($"  station_level: {config.StationLevel}", 100)}# Default: {config.StationLevel} | Required station level (1-5)");
                        sb.AppendLine($"{PadToColumn($"  maximum_station_level: {config.MaximumStationLevel}", 100)}# Default: {config.MaximumStationLevel} | Max level for upgrades/repairs (1-5)");
                        if (config.RequiredItems is not null && config.RequiredItems.Count > 0)
                        {
                            // Nested lines are indented four spaces so YAML reads them as the map
                            // under required_items; for example, Wood with 10 becomes "    Wood:
                            // 10".
                            sb.AppendLine($"{PadToColumn("  required_items:", 100)}# Items required to craft this item ({config.RequiredItems.Count} configured)");
                            foreach (var item in config.RequiredItems)
                                sb.AppendLine($"{PadToColumn($"    {item.Key}: {item.Value}", 100)}# Default: {item.Value} | Amount required (1-999)");
                        }
                        else
                        {
                            sb.AppendLine($"{PadToColumn("  required_items: {}", 100)}# Items required to craft this item (none configured)");
                        }
                        
                        if (config.RequiredUpgradeItems is not null && config.RequiredUpgradeItems.Count > 0)
                        {
                            sb.AppendLine($"{PadToColumn("  required_upgrade_items:", 100)}# Items for upgrades ({config.RequiredUpgradeItems.Count} configured)");
                            foreach (var item in config.RequiredUpgradeItems)
                                sb.AppendLine($"{PadToColumn($"    {item.Key}: {item.Value}", 100)}# Default: {item.Value} | Amount required (1-999)");
                        }
                        else
                        {
                            sb.AppendLine($"{PadToColumn("  required_upgrade_items: {}", 100)}# Items for upgrades if different from base craft (none configured)");
                        }
                        sb.AppendLine($"{PadToColumn($"  require_one_ingredient: {config.RequireOneIngredient?.ToString().ToLower()}", 100)}# Default: {config.RequireOneIngredient?.ToString().ToLower()} | Options: true, false | Only one ingredient type needed");
                        sb.AppendLine($"{PadToColumn($"  quality_multiplier: {F(config.QualityMultiplier)}", 100)}# Default: {F(config.QualityMultiplier)} | Multiplies craft amount by resource quality (0.0-10.0)");
                    }
                    else
                    {
                        // Without a station, crafting_station is written as null and both
                        // ingredient maps as {}, whatever the config holds. The station levels,
                        // one-ingredient mode and multiplier still print their stored values.
                        sb.AppendLine($"{PadToColumn("  crafting_station: null", 100)}# Default: null | Options: null, Inventory, Workbench, Forge, Cauldron, ArtisanTable, StoneCutter, MageTable, BlackForge");
                        sb.AppendLine($"{PadToColumn($"  station_level: {config.StationLevel}", 100)}# Default: {config.StationLevel} | Required station level (1-5)");
                        sb.AppendLine($"{PadToColumn($"  maximum_station_level: {config.MaximumStationLevel}", 100)}# Default: {config.MaximumStationLevel} | Max level for upgrades/repairs (1-5)");
                        sb.AppendLine($"{PadToColumn("  required_items: {}", 100)}# Items required to craft this item (none configured)");
                        sb.AppendLine($"{PadToColumn("  required_upgrade_items: {}", 100)}# Items for upgrades if different from base craft (none configured)");
                        sb.AppendLine($"{PadToColumn($"  require_one_ingredient: {config.RequireOneIngredient?.ToString().ToLower()}", 100)}# Default: {config.RequireOneIngredient?.ToString().ToLower()} | Options: true, false | Only one ingredient type needed");
                        sb.AppendLine($"{PadToColumn($"  quality_multiplier: {F(config.QualityMultiplier)}", 100)}# Default: {F(config.QualityMultiplier)} | Multiplies craft amount by resource quality (0.0-10.0)");
                    }
                    sb.AppendLine();
                    
                    sb.AppendLine("  # ===== DROPS =====");
                    // Drops print as a nested map from creature to chance, with chances formatted
                    // by F. A null map and an empty map both print as {}.
                    if (config.Drops is not null && config.Drops.Count > 0)
                    {
                        sb.AppendLine($"{PadToColumn("  drops:", 100)}# Creatures that drop this item ({config.Drops.Count} configured)");
                        foreach (var drop in config.Drops)
                            sb.AppendLine($"{PadToColumn($"    {drop.Key}: {F(drop.Value)}", 100)}# Default: {F(drop.Value)} | Drop chance (0.0-1.0, where 1.0 = 100%)");
                    }
                    else
                    {
                        sb.AppendLine($"{PadToColumn("  drops: {}", 100)}# Creatures that drop this item (none configured)");
                    }
                    sb.AppendLine();
                }
            }
            
            return sb.ToString();
        }
        
        /// <summary>
        /// Pads with spaces so the trailing comment starts at the given column. Text already that
        /// long gets a single space, so the comment stays separated. Example: "  weight: 5" is 11
        /// characters, gets 89 spaces, and the # lands at index 100.
        /// </summary>
        private static string PadToColumn(string text, int column)
        {
            if (text.Length >= column)
                return text + " ";
            return text + new string(' ', column - text.Length);
        }
        
        /// <summary>
        /// Formats a value for the file. Float, double and decimal use the invariant culture, so
        /// the decimal point is always a dot (1.5f gives "1.5" even on a comma locale). Booleans
        /// become true or false, null becomes an empty string, and anything else uses ToString. A
        /// float? with a value boxes as a plain float and hits the float case; a null one hits the
        /// null case.
        /// </summary>
        private static string F(object? value)
        {
            return value switch
            {
                float f => f.ToString(CultureInfo.InvariantCulture),
                double d => d.ToString(CultureInfo.InvariantCulture),
                decimal dec => dec.ToString(CultureInfo.InvariantCulture),
                bool b => b.ToString().ToLower(),
                _ => value?.ToString() ?? ""
            };
        }
        
        /// <summary>
        /// Nullable helpers: FB gives "false" for null and lower-case true or false otherwise; FN
        /// gives "0" for null and invariant-culture text otherwise.
        /// </summary>
        private static string FB(bool? value) => value?.ToString().ToLower() ?? "false";
        private static string FN(float? value) => value?.ToString(CultureInfo.InvariantCulture) ?? "0";


        /// <summary>
        /// Applies settings received from the server; the server ignores its own. Entries are
        /// merged, saved to the local file, applied to items, and listeners are notified. Errors
        /// are logged instead of being thrown into the sync callback.
        /// </summary>
        private void OnYamlDataChanged()
        {
            // Returns on the server, which publishes the value, and when the value is empty, which
            // includes the initial value set in the constructor.
            if (_syncedYamlData == null || string.IsNullOrEmpty(_syncedYamlData.Value) || ZNet.instance?.IsServer() == true) return;

            try
            {
                // The flag is set before any work and cleared in finally, so even a failed parse
                // can't leave publishing switched off.
                _isUpdatingFromSync = true;
                
                var yamlContent = _syncedYamlData.Value;
                // Entries merge key by key as in LoadConfig: the server's keys overwrite local
                // ones, and keys the server lacks stay in the client's dictionary.
                var configs = _deserializer.Deserialize<Dictionary<string, ItemConfig>>(yamlContent) ?? new Dictionary<string, ItemConfig>();

                foreach (var kvp in configs)
                {
                    _itemConfigs[kvp.Key] = kvp.Value;
                }
                
                var formattedYaml = GenerateFormattedYaml();
                // The client's own file is regenerated from the merged settings, replacing local
                // edits to the keys the server sent. It writes the file directly rather than
                // through SaveConfig.
                File.WriteAllText(_configFilePath, formattedYaml);
                
                // Applying and notifying happen only after the file is written. An exception in
                // the write or the apply skips the rest and is logged below.
                ApplyItemSettings();
                OnConfigReloaded?.Invoke();
            }
            catch (Exception ex)
            {
                LoTRStuffPlugin.LoTRStuffLogger.LogError($"Error applying synced {_categoryName} config: {ex}");
            }
            finally
            {
                _isUpdatingFromSync = false;
            }
        }
    }
}
