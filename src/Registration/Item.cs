/*
 * Registers four head items from an asset bundle and mirrors their settings into the plugin's YAML
 * item configuration. RegisterAll creates the items, then hands each one to the YAML store. Before
 * handing an item over, it turns off the item's own ItemManager configurability and copies its
 * crafting, drop and prefab stats into an ItemConfig. The YAML store is finalized and saved once,
 * after every item is registered. RefreshConfigsFromPrefabs can run later: it finds the items
 * through reflection and extracts their configs again. It fills only the null fields of configs
 * that already exist, registers items that have none, and saves.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LoTRStuff.YAML;

#endregion

namespace LoTRStuff.Registration;

/// <summary>
/// Static holder for the registered items; the public static properties below are also the set that
/// RefreshConfigsFromPrefabs discovers by reflection.
/// </summary>
public static class Item
{
    /// <summary>
    /// Each head property stays null until RegisterHeads runs. Reflection in
    /// RefreshConfigsFromPrefabs skips a property whose value is still null, because the type
    /// pattern does not match null.
    /// </summary>
    public static ItemManager.Item GoblinHead { get; private set; } = null!;
    public static ItemManager.Item OrcHead { get; private set; } = null!;
    public static ItemManager.Item UrukHead { get; private set; } = null!;
    public static ItemManager.Item GollumHead { get; private set; } = null!;

    /// <summary>
    /// The heads must be created first, because the YAML step reads these properties and would
    /// otherwise see nulls and skip them.
    /// </summary>
    public static void RegisterAll(string bundleName)
    {
        // Assigns the four public properties that the YAML registration step reads next.
        RegisterHeads(bundleName);

        // Register all items with YAML support
        RegisterAllItemsWithYaml();
    }

    /// <summary>
    /// Each item is built from the given bundle name, a prefab name and the "assets" folder, and
    /// gets only English name and description text here. Recipes, stations and drops are not set
    /// here, so the extracted config gets crafting and drop values only if ItemManager sets any
    /// itself.
    /// </summary>
    private static void RegisterHeads(string bundleName)
    {
        GoblinHead = new ItemManager.Item(bundleName, "lotrs_goblin_head", "assets");
        GoblinHead.Name.English("Goblin Head");
        GoblinHead.Description.English("Head of a Goblin");

        OrcHead = new ItemManager.Item(bundleName, "lotrs_orc_head", "assets");
        OrcHead.Name.English("Orc Head");
        OrcHead.Description.English("Head of an Orc");

        UrukHead = new ItemManager.Item(bundleName, "lotrs_uruk_head", "assets");
        UrukHead.Name.English("Uruk Head");
        UrukHead.Description.English("Head of an Uruk");

        GollumHead = new ItemManager.Item(bundleName, "lotrs_gollum_head", "assets");
        GollumHead.Name.English("Gollum Head");
        GollumHead.Description.English("Head of Gollum");
    }

    /// <summary>
    /// Registration and saving both use null-conditional calls. If LoTRStuffPlugin.ItemYaml is
    /// null, nothing is registered or saved, but the items still exist in ItemManager with
    /// configurability disabled.
    /// </summary>
    private static void RegisterAllItemsWithYaml()
    {
        // All items in the assembly should use YAML system
        RegisterItemsWithYaml(GoblinHead, OrcHead, UrukHead, GollumHead);

        // Finalize and save YAML after all registrations
        LoTRStuffPlugin.ItemYaml?.FinalizeAndSave();
    }

    /// <summary>
    /// A null array returns at once and null entries are skipped, so a partially built item list
    /// does not stop the rest from registering.
    /// </summary>
    private static void RegisterItemsWithYaml(params ItemManager.Item[] items)
    {
        if (items == null) return;

        foreach (ItemManager.Item? item in items)
        {
            // A null entry is skipped before any change. Otherwise the item's Configurable is set
            // to Disabled before its config is extracted and passed to the YAML store, so
            // ItemManager no longer handles configuration for that item.
            if (item == null)
            {
                continue;
            }

            // Disable ItemManager processing for YAML-managed items
            item.Configurable = ItemManager.Configurability.Disabled;

            // Extract config from ItemManager.Item
            ItemConfig extractedConfig = ExtractItemConfig(item);

            // Register with YAML
            LoTRStuffPlugin.ItemYaml?.RegisterItem(item, extractedConfig);
        }
    }

    /// <summary>
    /// Builds a fresh ItemConfig from the ItemManager item and its prefab. Recipe and drop groups
    /// are set only when their source has entries, so empty sources stay null. MergeConfigs relies
    /// on null meaning "not provided", and fills only those fields.
    /// </summary>
    private static ItemConfig ExtractItemConfig(ItemManager.Item item)
    {
        ItemConfig config = new();

        // Extract crafting settings
        if (item.Crafting.Stations.Count > 0)
        {
            // Only the first crafting station is read; any further stations are not carried into
            // the YAML config.
            ItemManager.CraftingStationConfig primaryStation = item.Crafting.Stations.First();
            config.CraftingStation = primaryStation.Table.ToString();
            config.StationLevel = primaryStation.level;
        }

        // Extract required items
        if (item.RequiredItems.Requirements.Count > 0)
        {
            // Requirements are keyed by item name, so two requirements for the same item collapse
            // to one entry holding the later amount.
            config.RequiredItems = new Dictionary<string, int>();
            foreach (ItemManager.Requirement requirement in item.RequiredItems.Requirements)
            {
                config.RequiredItems[requirement.itemName] = requirement.amount;
            }
        }

        // Extract required upgrade items
        if (item.RequiredUpgradeItems.Requirements.Count > 0)
        {
            config.RequiredUpgradeItems = new Dictionary<string, int>();
            foreach (ItemManager.Requirement requirement in item.RequiredUpgradeItems.Requirements)
            {
                config.RequiredUpgradeItems[requirement.itemName] = requirement.amount;
            }
        }

        // Extract craft amount
        if (item.CraftAmount > 0)
        {
            // A craft amount of zero or less leaves CraftAmount null rather than writing a zero
            // into the config.
            config.CraftAmount = item.CraftAmount;
        }

        // Extract maximum station level
        if (item.MaximumRequiredStationLevel != int.MaxValue)
        {
            // int.MaxValue is treated as "no explicit maximum", so only a real limit is copied
            // directly.
            config.MaximumStationLevel = item.MaximumRequiredStationLevel;
        }
        else if (item.Crafting.Stations.Count > 0 && item.Prefab.GetComponent<ItemDrop>()?.m_itemData?.m_shared.m_maxQuality > 1)
        {
            // For quality items, add max quality bonus to max station level
            ItemManager.CraftingStationConfig primaryStation = item.Crafting.Stations.First();
            int maxQuality = item.Prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxQuality;
            // With no explicit maximum, an item whose quality can rise gets a derived limit of
            // station level plus extra quality levels. For example, station level 2 with max
            // quality 4 gives 2 + (4 - 1) = 5.
            config.MaximumStationLevel = primaryStation.level + (maxQuality - 1);
        }

        // Extract recipe settings
        if (item.Recipes.Count > 0)
        {
            // Only the recipe stored under the empty-string key is read, for its one-ingredient
            // flag and quality multiplier; other recipe entries are ignored.
            ItemManager.ItemRecipe mainRecipe = item.Recipes[""];
            config.RequireOneIngredient = mainRecipe.RequireOnlyOneIngredient;
            config.QualityMultiplier = mainRecipe.QualityResultAmountMultiplier;
        }

        // Extract drops
        if (item.DropsFrom.Drops.Count > 0)
        {
            config.Drops = new Dictionary<string, float>();
            foreach (ItemManager.DropTarget drop in item.DropsFrom.Drops)
            {
                // Drops are keyed by creature name, so a repeated creature keeps only the last
                // chance listed.
                config.Drops[drop.creature] = drop.chance;
            }
        }

        // Extract item properties from prefab
        ItemDrop itemDrop = item.Prefab.GetComponent<ItemDrop>();
        // Without an ItemDrop component or its item data, every prefab-derived field below stays
        // null. The config then holds only the crafting and drop values gathered above.
        if (itemDrop != null && itemDrop.m_itemData != null)
        {
            ItemDrop.ItemData.SharedData shared = itemDrop.m_itemData.m_shared;

            // Basic properties
            config.Name = shared.m_name;
            config.Description = shared.m_description;
            // The game's item type is reduced to the coarse category strings produced by
            // MapValheimItemType.
            config.ItemType = MapValheimItemType(shared.m_itemType);
            config.MaxStackSize = shared.m_maxStackSize;
            config.Weight = shared.m_weight;
            config.MaxQuality = shared.m_maxQuality;
            config.Value = shared.m_value;
            config.Teleportable = shared.m_teleportable;

            // Durability
            config.Durability = shared.m_maxDurability;
            config.DurabilityPerLevel = shared.m_durabilityPerLevel;

            // Movement modifier
            config.MovementSpeedModifier = shared.m_movementModifier;

            // Block settings
            config.BlockArmor = shared.m_blockPower;
            config.BlockArmorPerLevel = shared.m_blockPowerPerLevel;
            config.BlockForce = shared.m_deflectionForce;
            config.BlockForcePerLevel = shared.m_deflectionForcePerLevel;
            config.ParryBonus = shared.m_timedBlockBonus;

            // Armor
            config.Armor = shared.m_armor;
            config.ArmorPerLevel = shared.m_armorPerLevel;

            // Damage modifiers
            if (shared.m_damageModifiers != null && shared.m_damageModifiers.Count > 0)
            {
                foreach (HitData.DamageModPair modifier in shared.m_damageModifiers)
                {
                    // Resistances are stored as the modifier enum's name string, one per damage
                    // type.
                    string? modValue = modifier.m_modifier.ToString();
                    // Only these seven damage types are recorded; a modifier for any other type is
                    // ignored. If a type appears twice, the later modifier wins.
                    switch (modifier.m_type)
                    {
                        case HitData.DamageType.Blunt: config.BluntResistance = modValue; break;
                        case HitData.DamageType.Slash: config.SlashResistance = modValue; break;
                        case HitData.DamageType.Pierce: config.PierceResistance = modValue; break;
                        case HitData.DamageType.Fire: config.FireResistance = modValue; break;
                        case HitData.DamageType.Frost: config.FrostResistance = modValue; break;
                        case HitData.DamageType.Lightning: config.LightningResistance = modValue; break;
                        case HitData.DamageType.Poison: config.PoisonResistance = modValue; break;
                    }
                }
            }

            // Tool tier
            config.ToolTier = shared.m_toolTier;

            // Food stats
            if (shared.m_food > 0)
            {
                // Food stats are written only for items with positive food health; otherwise all
                // five stay null.
                config.FoodHealth = shared.m_food;
                config.FoodStamina = shared.m_foodStamina;
                config.FoodEitr = shared.m_foodEitr;
                config.FoodDuration = shared.m_foodBurnTime;
                config.FoodHealthRegen = shared.m_foodRegen;
            }

            // Modifier properties
            config.EitrRegenModifier = shared.m_eitrRegenModifier;
            config.HomeItemsStaminaModifier = shared.m_homeItemsStaminaModifier;
            config.HeatResistanceModifier = shared.m_heatResistanceModifier;
            config.JumpStaminaModifier = shared.m_jumpStaminaModifier;
            config.AttackStaminaModifier = shared.m_attackStaminaModifier;
            config.BlockStaminaModifier = shared.m_blockStaminaModifier;
            config.DodgeStaminaModifier = shared.m_dodgeStaminaModifier;
            config.SwimStaminaModifier = shared.m_swimStaminaModifier;
            config.SneakStaminaModifier = shared.m_sneakStaminaModifier;
            config.RunStaminaModifier = shared.m_runStaminaModifier;

            // Status effects
            if (shared.m_consumeStatusEffect != null)
                config.ConsumeStatusEffect = shared.m_consumeStatusEffect.name;
            // Status effects are recorded by their object name, not by reference.
            if (shared.m_equipStatusEffect != null)
                config.EquipStatusEffect = shared.m_equipStatusEffect.name;
            if (shared.m_attackStatusEffect != null)
            {
                config.AttackStatusEffect = shared.m_attackStatusEffect.name;
                // The attack effect chance is stored only together with an attack effect, so the
                // chance is never written without a name.
                config.AttackStatusEffectChance = shared.m_attackStatusEffectChance;
            }

            // Attack properties from m_attack
            config.Knockback = shared.m_attackForce;
            config.BackstabBonus = shared.m_backstabBonus;
            if (shared.m_attack != null)
            {
                // Attack costs come from the primary attack object. When it is null these stay
                // null, while knockback and backstab above are always read from shared data.
                config.AttackStamina = shared.m_attack.m_attackStamina;
                config.HealthCost = shared.m_attack.m_attackHealth;
                config.HealthCostPercentage = shared.m_attack.m_attackHealthPercentage;
                config.EitrCost = shared.m_attack.m_attackEitr;
            }

            // Extract from attack projectile prefab
            if (shared.m_attack != null && shared.m_attack.m_attackProjectile != null)
            {
                // Extract from Projectile component
                Projectile projectile = shared.m_attack.m_attackProjectile.GetComponent<Projectile>();
                if (projectile != null)
                {
                    // The projectile prefab may carry a Projectile component, an Aoe component,
                    // both or neither. Each is read independently.
                    config.ProjectileAOE = projectile.m_aoe;

                    if (projectile.m_spawnOnHit != null)
                    {
                        config.ProjectileSpawnOnHit = projectile.m_spawnOnHit.name;
                        // Spawn count is stored only when a spawn-on-hit prefab exists, and is
                        // recorded alongside its name.
                        config.ProjectileSpawnCount = projectile.m_spawnCount;
                    }
                }

                // Extract from AOE component
                Aoe aoe = shared.m_attack.m_attackProjectile.GetComponent<Aoe>();
                if (aoe != null)
                {
                    config.AOERadius = aoe.m_radius;
                    config.AOEScaleDamageByDistance = aoe.m_scaleDamageByDistance;
                    // An empty or missing AOE status effect name leaves AOEStatusEffect null
                    // instead of storing an empty string.
                    if (!string.IsNullOrEmpty(aoe.m_statusEffect))
                        config.AOEStatusEffect = aoe.m_statusEffect;
                    config.AOEHitOwner = aoe.m_hitOwner;
                    config.AOEHitFriendly = aoe.m_hitFriendly;
                    config.AOEHitEnemy = aoe.m_hitEnemy;
                    config.AOEHitCharacters = aoe.m_hitCharacters;
                    config.AOEHitProps = aoe.m_hitProps;
                }
            }

            // ProjectileCount is from attack, not projectile
            if (shared.m_attack != null)
            {
                // The projectile count is read whenever the attack exists, even when it has no
                // projectile prefab.
                config.ProjectileCount = shared.m_attack.m_projectiles;
            }
            // All eleven damage types are copied as base and per-level pairs, whatever their
            // values, so zero damage is stored as 0 rather than left null.
            config.DamageTrue = shared.m_damages.m_damage;
            config.DamageTruePerLevel = shared.m_damagesPerLevel.m_damage;
            config.DamageSlash = shared.m_damages.m_slash;
            config.DamageSlashPerLevel = shared.m_damagesPerLevel.m_slash;
            config.DamagePierce = shared.m_damages.m_pierce;
            config.DamagePiercePerLevel = shared.m_damagesPerLevel.m_pierce;
            config.DamageBlunt = shared.m_damages.m_blunt;
            config.DamageBluntPerLevel = shared.m_damagesPerLevel.m_blunt;
            config.DamageChop = shared.m_damages.m_chop;
            config.DamageChopPerLevel = shared.m_damagesPerLevel.m_chop;
            config.DamagePickaxe = shared.m_damages.m_pickaxe;
            config.DamagePickaxePerLevel = shared.m_damagesPerLevel.m_pickaxe;
            config.DamageFire = shared.m_damages.m_fire;
            config.DamageFirePerLevel = shared.m_damagesPerLevel.m_fire;
            config.DamagePoison = shared.m_damages.m_poison;
            config.DamagePoisonPerLevel = shared.m_damagesPerLevel.m_poison;
            config.DamageFrost = shared.m_damages.m_frost;
            config.DamageFrostPerLevel = shared.m_damagesPerLevel.m_frost;
            config.DamageLightning = shared.m_damages.m_lightning;
            config.DamageLightningPerLevel = shared.m_damagesPerLevel.m_lightning;
            config.DamageSpirit = shared.m_damages.m_spirit;
            config.DamageSpiritPerLevel = shared.m_damagesPerLevel.m_spirit;
        }

        // The returned config is new on every call. Callers either register it or use it only as a
        // source for MergeConfigs.
        return config;
    }

    /// <summary>
    /// Rebuilds the YAML entries from the live prefabs. Only public static properties whose
    /// declared type is exactly ItemManager.Item are collected, and a property whose value is null
    /// is skipped.
    /// </summary>
    public static void RefreshConfigsFromPrefabs()
    {
        // Collect all ItemManager.Item instances from this class
        List<ItemManager.Item> items = new();

        PropertyInfo[] itemProperties = typeof(Item).GetProperties(BindingFlags.Public | BindingFlags.Static);
        foreach (PropertyInfo property in itemProperties)
        {
            if (property.PropertyType == typeof(ItemManager.Item))
            {
                if (property.GetValue(null) is ItemManager.Item item)
                    items.Add(item);
            }
        }

        // The plugin's YAML instance may be null; RefreshItemConfigs then returns without touching
        // anything.
        RefreshItemConfigs(LoTRStuffPlugin.ItemYaml, items.ToArray());
    }

    /// <summary>
    /// For each item with a prefab, looks up the YAML config by prefab name, then either merges
    /// into it or registers the fresh extraction. The config is saved once after the loop.
    /// </summary>
    private static void RefreshItemConfigs(YAML.Item yamlInstance, params ItemManager.Item[] items)
    {
        if (yamlInstance == null) return;

        foreach (ItemManager.Item? item in items)
        {
            // Items without a prefab are skipped, because both the lookup key and the extraction
            // depend on the prefab.
            if (item == null || item.Prefab == null)
            {
                continue;
            }

            // Get existing config or create new one
            ItemConfig? existingConfig = yamlInstance.GetConfig(item.Prefab.name);
            // Extraction runs for every item, but its result is used in only one of two ways. For
            // an existing config it serves purely as a source of fallback values; otherwise it is
            // registered as is.
            ItemConfig extractedConfig = ExtractItemConfig(item);

            if (existingConfig != null)
            {
                // Merge extracted config with defaults for missing fields only
                MergeConfigs(existingConfig, extractedConfig);
            }
            else
            {
                // Register new item with extracted config
                yamlInstance.RegisterItem(item, extractedConfig);
            }
        }
        // Saving happens once after all items, even when no field changed, so the file is
        // rewritten on each refresh.
        yamlInstance.SaveConfig();
    }

    /// <summary>
    /// Fills only null fields of the existing config from the prefab extraction, so values already
    /// in the YAML file are never overwritten. For example, an existing Weight of 5 with a prefab
    /// Weight of 1.2 stays 5, while a null Armor with a prefab Armor of 10 becomes 10. Name and
    /// Description are not among the merged fields. The dictionary fields take the prefab config's
    /// dictionary object itself, not a copy.
    /// </summary>
    private static void MergeConfigs(ItemConfig existing, ItemConfig prefab)
    {
        // Only fill in missing/null values from the prefab config, never override YAML file
        existing.ItemType ??= prefab.ItemType;
        existing.MaxStackSize ??= prefab.MaxStackSize;
        existing.Weight ??= prefab.Weight;
        existing.MaxQuality ??= prefab.MaxQuality;
        existing.Value ??= prefab.Value;
        existing.Teleportable ??= prefab.Teleportable;
        existing.Durability ??= prefab.Durability;
        existing.DurabilityPerLevel ??= prefab.DurabilityPerLevel;
        existing.MovementSpeedModifier ??= prefab.MovementSpeedModifier;
        existing.BlockArmor ??= prefab.BlockArmor;
        existing.BlockArmorPerLevel ??= prefab.BlockArmorPerLevel;
        existing.BlockForce ??= prefab.BlockForce;
        existing.BlockForcePerLevel ??= prefab.BlockForcePerLevel;
        existing.ParryBonus ??= prefab.ParryBonus;
        existing.Armor ??= prefab.Armor;
        existing.ArmorPerLevel ??= prefab.ArmorPerLevel;
        existing.BluntResistance ??= prefab.BluntResistance;
        existing.SlashResistance ??= prefab.SlashResistance;
        existing.PierceResistance ??= prefab.PierceResistance;
        existing.FireResistance ??= prefab.FireResistance;
        existing.FrostResistance ??= prefab.FrostResistance;
        existing.LightningResistance ??= prefab.LightningResistance;
        existing.PoisonResistance ??= prefab.PoisonResistance;
        existing.ToolTier ??= prefab.ToolTier;
        existing.FoodHealth ??= prefab.FoodHealth;
        existing.FoodStamina ??= prefab.FoodStamina;
        existing.FoodEitr ??= prefab.FoodEitr;
        existing.FoodDuration ??= prefab.FoodDuration;
        existing.FoodHealthRegen ??= prefab.FoodHealthRegen;
        existing.EitrRegenModifier ??= prefab.EitrRegenModifier;
        existing.HomeItemsStaminaModifier ??= prefab.HomeItemsStaminaModifier;
        existing.HeatResistanceModifier ??= prefab.HeatResistanceModifier;
        existing.JumpStaminaModifier ??= prefab.JumpStaminaModifier;
        existing.AttackStaminaModifier ??= prefab.AttackStaminaModifier;
        existing.BlockStaminaModifier ??= prefab.BlockStaminaModifier;
        existing.DodgeStaminaModifier ??= prefab.DodgeStaminaModifier;
        existing.SwimStaminaModifier ??= prefab.SwimStaminaModifier;
        existing.SneakStaminaModifier ??= prefab.SneakStaminaModifier;
        existing.RunStaminaModifier ??= prefab.RunStaminaModifier;
        existing.ConsumeStatusEffect ??= prefab.ConsumeStatusEffect;
        existing.EquipStatusEffect ??= prefab.EquipStatusEffect;
        existing.AttackStatusEffect ??= prefab.AttackStatusEffect;
        existing.AttackStatusEffectChance ??= prefab.AttackStatusEffectChance;
        existing.HealthCost ??= prefab.HealthCost;
        existing.HealthCostPercentage ??= prefab.HealthCostPercentage;
        existing.EitrCost ??= prefab.EitrCost;
        existing.Knockback ??= prefab.Knockback;
        existing.BackstabBonus ??= prefab.BackstabBonus;
        existing.AttackStamina ??= prefab.AttackStamina;
        existing.ProjectileAOE ??= prefab.ProjectileAOE;
        existing.ProjectileSpawnOnHit ??= prefab.ProjectileSpawnOnHit;
        existing.ProjectileSpawnCount ??= prefab.ProjectileSpawnCount;
        existing.ProjectileCount ??= prefab.ProjectileCount;
        existing.AOERadius ??= prefab.AOERadius;
        existing.AOEScaleDamageByDistance ??= prefab.AOEScaleDamageByDistance;
        existing.AOEStatusEffect ??= prefab.AOEStatusEffect;
        existing.AOEHitOwner ??= prefab.AOEHitOwner;
        existing.AOEHitFriendly ??= prefab.AOEHitFriendly;
        existing.AOEHitEnemy ??= prefab.AOEHitEnemy;
        existing.AOEHitCharacters ??= prefab.AOEHitCharacters;
        existing.AOEHitProps ??= prefab.AOEHitProps;
        existing.DamageTrue ??= prefab.DamageTrue;
        existing.DamageTruePerLevel ??= prefab.DamageTruePerLevel;
        existing.DamageSlash ??= prefab.DamageSlash;
        existing.DamageSlashPerLevel ??= prefab.DamageSlashPerLevel;
        existing.DamagePierce ??= prefab.DamagePierce;
        existing.DamagePiercePerLevel ??= prefab.DamagePiercePerLevel;
        existing.DamageBlunt ??= prefab.DamageBlunt;
        existing.DamageBluntPerLevel ??= prefab.DamageBluntPerLevel;
        existing.DamageChop ??= prefab.DamageChop;
        existing.DamageChopPerLevel ??= prefab.DamageChopPerLevel;
        existing.DamagePickaxe ??= prefab.DamagePickaxe;
        existing.DamagePickaxePerLevel ??= prefab.DamagePickaxePerLevel;
        existing.DamageFire ??= prefab.DamageFire;
        existing.DamageFirePerLevel ??= prefab.DamageFirePerLevel;
        existing.DamagePoison ??= prefab.DamagePoison;
        existing.DamagePoisonPerLevel ??= prefab.DamagePoisonPerLevel;
        existing.DamageFrost ??= prefab.DamageFrost;
        existing.DamageFrostPerLevel ??= prefab.DamageFrostPerLevel;
        existing.DamageLightning ??= prefab.DamageLightning;
        existing.DamageLightningPerLevel ??= prefab.DamageLightningPerLevel;
        existing.DamageSpirit ??= prefab.DamageSpirit;
        existing.DamageSpiritPerLevel ??= prefab.DamageSpiritPerLevel;
        existing.CraftingStation ??= prefab.CraftingStation;
        existing.StationLevel ??= prefab.StationLevel;
        existing.MaximumStationLevel ??= prefab.MaximumStationLevel;
        existing.RequiredItems ??= prefab.RequiredItems;
        existing.RequiredUpgradeItems ??= prefab.RequiredUpgradeItems;
        existing.CraftAmount ??= prefab.CraftAmount;
        existing.RequireOneIngredient ??= prefab.RequireOneIngredient;
        existing.QualityMultiplier ??= prefab.QualityMultiplier;
        existing.Drops ??= prefab.Drops;
    }

    /// <summary>
    /// Collapses the game's item types into a small set of category strings. All weapon kinds and
    /// the torch map to "Weapon", the five armor slots map to "Armor", and any type not listed
    /// falls through to "Generic".
    /// </summary>
    private static string MapValheimItemType(ItemDrop.ItemData.ItemType valheimType) => valheimType switch
    {
        ItemDrop.ItemData.ItemType.Consumable => "Consumable",
        ItemDrop.ItemData.ItemType.Bow => "Bow",
        ItemDrop.ItemData.ItemType.OneHandedWeapon => "Weapon",
        ItemDrop.ItemData.ItemType.TwoHandedWeapon => "Weapon",
        ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft => "Weapon",
        ItemDrop.ItemData.ItemType.Torch => "Weapon",
        ItemDrop.ItemData.ItemType.Shield => "Shield",
        ItemDrop.ItemData.ItemType.Helmet => "Armor",
        ItemDrop.ItemData.ItemType.Chest => "Armor",
        ItemDrop.ItemData.ItemType.Shoulder => "Armor",
        ItemDrop.ItemData.ItemType.Hands => "Armor",
        ItemDrop.ItemData.ItemType.Legs => "Armor",
        ItemDrop.ItemData.ItemType.Tool => "Tool",
        _ => "Generic",
    };
}
