/*
 * Holds one item's optional settings as read from YAML, with each key mapped to the property of
 * the same purpose: identity, stacking and weight, blocking and armor, food, stamina modifiers,
 * attack costs, area effects, damage, crafting recipe and drops. Every property is nullable, so a
 * key left out of the file stays null and can be told apart from an explicit zero or false. Most
 * properties take their YAML key from the deserializer's naming settings. The area-of-effect and
 * projectile-area ones are instead pinned to fixed snake_case keys by YamlMember aliases. The
 * class only carries data and does no checking of its own.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace LoTRStuff.YAML;

public class ItemConfig
{
    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? Category { get; set; }
    public string? ItemType { get; set; }

    /// <summary>
    /// Nullable value types matter here: a missing MaxStackSize reads as null, while a written 0
    /// reads as 0, so code using these values can skip unset fields.
    /// </summary>
    public int? MaxStackSize { get; set; }
    public float? Weight { get; set; }
    public int? MaxQuality { get; set; }
    public int? Value { get; set; }
    public bool? Teleportable { get; set; }

    public float? Durability { get; set; }
    public float? DurabilityPerLevel { get; set; }
    public float? MovementSpeedModifier { get; set; }
    public float? BlockArmor { get; set; }
    public float? BlockArmorPerLevel { get; set; }
    public float? BlockForce { get; set; }
    public float? BlockForcePerLevel { get; set; }
    public float? ParryBonus { get; set; }

    public float? Armor { get; set; }
    public float? ArmorPerLevel { get; set; }
    /// <summary>
    /// Resistances are held as strings, not numbers, so the YAML text is kept as written and any
    /// meaning is left to whatever reads it.
    /// </summary>
    public string? BluntResistance { get; set; }
    public string? SlashResistance { get; set; }
    public string? PierceResistance { get; set; }
    public string? FireResistance { get; set; }
    public string? FrostResistance { get; set; }
    public string? LightningResistance { get; set; }
    public string? PoisonResistance { get; set; }
    public int? ToolTier { get; set; }

    public float? FoodHealth { get; set; }
    public float? FoodStamina { get; set; }
    public float? FoodEitr { get; set; }
    public float? FoodDuration { get; set; }
    public float? FoodHealthRegen { get; set; }

    public float? EitrRegenModifier { get; set; }
    public float? HomeItemsStaminaModifier { get; set; }
    public float? HeatResistanceModifier { get; set; }
    public float? JumpStaminaModifier { get; set; }
    public float? AttackStaminaModifier { get; set; }
    public float? BlockStaminaModifier { get; set; }
    public float? DodgeStaminaModifier { get; set; }
    public float? SwimStaminaModifier { get; set; }
    public float? SneakStaminaModifier { get; set; }
    public float? RunStaminaModifier { get; set; }
    public string? ConsumeStatusEffect { get; set; }
    public string? EquipStatusEffect { get; set; }
    public string? AttackStatusEffect { get; set; }
    public float? AttackStatusEffectChance { get; set; }

    public float? HealthCost { get; set; }
    public float? HealthCostPercentage { get; set; }
    public float? EitrCost { get; set; }
    public float? Knockback { get; set; }
    public float? BackstabBonus { get; set; }
    public float? AttackStamina { get; set; }
    /// <summary>
    /// An explicit Alias makes the key exactly "projectile_aoe", whatever naming convention the
    /// deserializer uses, so renaming the C# property leaves existing YAML working.
    /// </summary>
    [YamlMember(Alias = "projectile_aoe")]
    public float? ProjectileAOE { get; set; }
    public string? ProjectileSpawnOnHit { get; set; }
    public int? ProjectileSpawnCount { get; set; }
    public int? ProjectileCount { get; set; }

    /// <summary>
    /// Every aoe_ property uses a fixed alias; changing an alias string changes the key that
    /// existing YAML files must use.
    /// </summary>
    [YamlMember(Alias = "aoe_radius")]
    public float? AOERadius { get; set; }
    [YamlMember(Alias = "aoe_scale_damage_by_distance")]
    public bool? AOEScaleDamageByDistance { get; set; }
    [YamlMember(Alias = "aoe_status_effect")]
    public string? AOEStatusEffect { get; set; }
    [YamlMember(Alias = "aoe_hit_owner")]
    public bool? AOEHitOwner { get; set; }
    [YamlMember(Alias = "aoe_hit_friendly")]
    public bool? AOEHitFriendly { get; set; }
    [YamlMember(Alias = "aoe_hit_enemy")]
    public bool? AOEHitEnemy { get; set; }
    [YamlMember(Alias = "aoe_hit_characters")]
    public bool? AOEHitCharacters { get; set; }
    [YamlMember(Alias = "aoe_hit_props")]
    public bool? AOEHitProps { get; set; }

    /// <summary>
    /// Damage values come in pairs of a base amount and a PerLevel amount, and either half of a
    /// pair may be set without the other.
    /// </summary>
    public float? DamageTrue { get; set; }
    public float? DamageTruePerLevel { get; set; }
    public float? DamageSlash { get; set; }
    public float? DamageSlashPerLevel { get; set; }
    public float? DamagePierce { get; set; }
    public float? DamagePiercePerLevel { get; set; }
    public float? DamageBlunt { get; set; }
    public float? DamageBluntPerLevel { get; set; }
    public float? DamageChop { get; set; }
    public float? DamageChopPerLevel { get; set; }
    public float? DamagePickaxe { get; set; }
    public float? DamagePickaxePerLevel { get; set; }
    public float? DamageFire { get; set; }
    public float? DamageFirePerLevel { get; set; }
    public float? DamagePoison { get; set; }
    public float? DamagePoisonPerLevel { get; set; }
    public float? DamageFrost { get; set; }
    public float? DamageFrostPerLevel { get; set; }
    public float? DamageLightning { get; set; }
    public float? DamageLightningPerLevel { get; set; }
    public float? DamageSpirit { get; set; }
    public float? DamageSpiritPerLevel { get; set; }

    public string? CraftingStation { get; set; }
    public int? StationLevel { get; set; }
    public int? MaximumStationLevel { get; set; }
    /// <summary>
    /// Recipes map an item name to an amount; RequiredItems and RequiredUpgradeItems are separate
    /// maps, and each stays null when its key is absent.
    /// </summary>
    public Dictionary<string, int>? RequiredItems { get; set; }
    public Dictionary<string, int>? RequiredUpgradeItems { get; set; }
    public int? CraftAmount { get; set; }
    public bool? RequireOneIngredient { get; set; }
    public float? QualityMultiplier { get; set; }

    /// <summary>
    /// Drops maps a name to a float, where the integer dictionaries above use int.
    /// </summary>
    public Dictionary<string, float>? Drops { get; set; }
}
