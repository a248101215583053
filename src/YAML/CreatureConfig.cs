/*
 * Data-only settings for a creature, grouped into health and stamina, movement, perception and AI
 * behaviour, taming, spawning and drops. Apart from Name, each property is nullable so that an
 * unset value can be told apart from a value that was given. Spawn ranges and drop amounts use the
 * small RangeConfig and DropConfig types.
 */
using System.Collections.Generic;

namespace LoTRStuff.YAML;

#nullable enable
public class CreatureConfig
{
    /// <summary>
    /// Declared non-nullable but starts as null through null!, so it holds null until something
    /// assigns it.
    /// </summary>
    public string Name { get; set; } = null!;

    public float? Health { get; set; }
    public float? Stamina { get; set; }
    public float? StaminaRegen { get; set; }
    public float? StaminaRegenHungry { get; set; }
    /// <summary>
    /// Both keys and values are plain strings, and nothing here checks them.
    /// </summary>
    public Dictionary<string, string>? DamageModifiers { get; set; } = null;

    public float? CrouchSpeed { get; set; }
    public float? WalkSpeed { get; set; }
    public float? Speed { get; set; }
    public float? RunSpeed { get; set; }
    public float? TurnSpeed { get; set; }
    public float? RunTurnSpeed { get; set; }
    public float? Acceleration { get; set; }
    public float? JumpForce { get; set; }
    public float? JumpForceForward { get; set; }
    public float? JumpForceTiredFactor { get; set; }
    public float? JumpStaminaUsage { get; set; }
    public float? AirControl { get; set; }
    public bool? CanSwim { get; set; }
    public float? SwimDepth { get; set; }
    public float? SwimSpeed { get; set; }
    public float? SwimTurnSpeed { get; set; }
    public float? SwimAcceleration { get; set; }
    public float? ViewRange { get; set; }
    public float? ViewAngle { get; set; }
    public float? HearRange { get; set; }
    public float? MistVision { get; set; }
    public float? AlertRange { get; set; }
    public float? FleeIfLowHealth { get; set; }
    public float? MaxChaseDistance { get; set; }
    public bool? AttackPlayerObjects { get; set; }
    public bool? EnableHuntPlayer { get; set; }
    public bool? CirculateWhileCharging { get; set; }
    public bool? Aggravatable { get; set; }
    public bool? TolerateFire { get; set; }
    public bool? TolerateWater { get; set; }
    public bool? TolerateSmoke { get; set; }
    public bool? TolerateTar { get; set; }
    public bool? AvoidFire { get; set; }
    public bool? AfraidOfFire { get; set; }
    public bool? AvoidWater { get; set; }

    public bool? CanBeTamed { get; set; }
    public string? Faction { get; set; }
    public string? FoodItems { get; set; }
    public float? FedDuration { get; set; }
    public float? TamingTime { get; set; }
    public bool? SpawnsTamed { get; set; }

    public bool? CanSpawn { get; set; }
    public string? Biome { get; set; }
    public string? SpecificSpawnTime { get; set; }
    public float? SpawnChance { get; set; }
    public int? Maximum { get; set; }
    public int? CheckSpawnInterval { get; set; }
    public float? SpawnAltitude { get; set; }
    public bool? CanHaveStars { get; set; }
    public bool? AttackImmediately { get; set; }
    public string? ForestSpawn { get; set; }
    public string? SpecificSpawnArea { get; set; }
    /// <summary>
    /// Min and Max pairs, and nothing here requires Min to be at most Max.
    /// </summary>
    public RangeConfig? RequiredAltitude { get; set; }
    public RangeConfig? RequiredOceanDepth { get; set; }
    public RangeConfig? GroupSize { get; set; }
    public string? RequiredGlobalKey { get; set; }
    public string? RequiredWeather { get; set; }

    /// <summary>
    /// Drops keyed by string, each with an optional amount range and an optional chance.
    /// </summary>
    public Dictionary<string, DropConfig>? Drops { get; set; }

    public CreatureConfig()
    {
    }
}

/// <summary>
/// Unlike the creature settings, Min and Max are plain floats and default to 0 when not given.
/// </summary>
public class RangeConfig
{
    public float Min { get; set; }
    public float Max { get; set; }
}

public class DropConfig
{
    /// <summary>
    /// Both fields are nullable, so a drop can leave its amount or its chance unset.
    /// </summary>
    public RangeConfig? Amount { get; set; }
    public float? DropChance { get; set; }
}
#nullable disable
