/*
 * Holds optional attack overrides read from YAML; every member is nullable, so a key left out of
 * the file stays null.
 */
using YamlDotNet.Serialization;

namespace LoTRStuff.YAML;

public class AttackStats
{
    public DamageValues Damage { get; set; }
    public float? Knockback { get; set; }
    public float? BackstabBonus { get; set; }
    public float? AttackStamina { get; set; }
    public int? ToolTier { get; set; }
    public float? DamageMultiplier { get; set; }
    public float? ForceMultiplier { get; set; }
    public float? StaggerMultiplier { get; set; }
    public string AttackStatusEffect { get; set; }
    public float? AttackStatusEffectChance { get; set; }
    public float? AttackRange { get; set; }
    public float? AttackAngle { get; set; }
    public float? AttackHeight { get; set; }
    public float? AttackRayWidth { get; set; }
    /// <summary>
    /// These four properties read from the snake_case aliases given here rather than from names
    /// derived from the properties.
    /// </summary>
    [YamlMember(Alias = "ai_attack_range")]
    public float? AIAttackRange { get; set; }
    [YamlMember(Alias = "ai_attack_range_min")]
    public float? AIAttackRangeMin { get; set; }
    [YamlMember(Alias = "ai_attack_interval")]
    public float? AIAttackInterval { get; set; }
    [YamlMember(Alias = "ai_attack_max_angle")]
    public float? AIAttackMaxAngle { get; set; }
    public float? SpeedFactor { get; set; }
}
