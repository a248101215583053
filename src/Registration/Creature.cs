/*
 * Defines eight custom creatures with fixed spawn, faction and drop defaults, then routes their
 * settings through the YAML creature store so that stored values can override them. RegisterAll
 * drives the sequence. It builds the creatures, snapshots each prefab's current values into a
 * CreatureConfig, lets the store finalize and save, reads the stored config back onto prefabs and
 * already spawned instances, and hooks the store's reload event to repeat that apply step. The
 * eight static properties are the shared state every pass walks over, keyed in the store by prefab
 * name. RefreshConfigsFromPrefabs fills gaps in stored configs from prefab values without
 * overwriting values that are already set.
 */
using System;
using LoTRStuff.YAML;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LoTRStuff.Registration;

/// <summary>
/// Static holder whose only state is the eight creature properties, so every method below acts on
/// the same set of creatures for the life of the process.
/// </summary>
public static class Creature
{
    /// <summary>
    /// Each property stays null until RegisterHumanoids or RegisterMonsters assigns it. The setter
    /// is private, so only this class replaces them, and every pass below checks for null before
    /// use.
    /// </summary>
    public static CreatureManager.Creature? Dwarf { get; private set; }
    public static CreatureManager.Creature? Elf { get; private set; }
    public static CreatureManager.Creature? Hobbit { get; private set; }
    public static CreatureManager.Creature? Oathbreaker { get; private set; }
    public static CreatureManager.Creature? Goblin { get; private set; }
    public static CreatureManager.Creature? Orc { get; private set; }
    public static CreatureManager.Creature? Uruk { get; private set; }
    public static CreatureManager.Creature? Gollum { get; private set; }

    /// <summary>
    /// Order matters. Configs can only be extracted once the creatures exist, the store is
    /// finalized and saved before GetConfig is read back, and the first apply runs immediately
    /// instead of waiting for a reload. Each call also adds one more reload handler, so calling it
    /// twice makes every reload apply twice.
    /// </summary>
    public static void RegisterAll(string bundleName)
    {
        RegisterHumanoids(bundleName);
        RegisterMonsters(bundleName);

        // Hands the initializer values to the store as defaults, one config per prefab name.
        RegisterConfigsToYaml();

        // GetConfig below returns whatever the store holds after this call, and that decides the
        // values applied next.
        YAML.Creature.FinalizeAndSave();

        // Reads the store back rather than reusing the snapshots, so values changed in the YAML
        // replace the defaults just registered.
        ApplyYamlConfigurations();

        SubscribeToYamlReload();
    }

    /// <summary>
    /// Builds the four Players-faction creatures with identical settings: spawning off, untameable,
    /// Meadows biome, altitude 5 to 1000, group size exactly 1 and at most one at a time. Only the
    /// prefab name differs between them.
    /// </summary>
    private static void RegisterHumanoids(string bundleName)
    {
        // Every spawn field is set explicitly here, so ExtractCreatureConfig reads these values
        // and they become the defaults written to the store.
        Dwarf = new CreatureManager.Creature(bundleName, "lotrs_dwarf", "assets")
        {
            ConfigurationEnabled = false,
            CanSpawn = false,
            CanBeTamed = false,
            Faction = Character.Faction.Players,
            SpecificSpawnTime = CreatureManager.SpawnTime.Always,
            RequiredAltitude = new CreatureManager.Range(5f, 1000f),
            RequiredOceanDepth = new CreatureManager.Range(0f, 0f),
            RequiredGlobalKey = CreatureManager.GlobalKey.None,
            Biome = Heightmap.Biome.Meadows,
            SpecificSpawnArea = CreatureManager.SpawnArea.Everywhere,
            GroupSize = new CreatureManager.Range(1f, 1f),
            CheckSpawnInterval = 600,
            SpawnChance = 100,
            ForestSpawn = CreatureManager.Forest.Both,
            RequiredWeather = CreatureManager.Weather.ClearSkies,
            SpawnAltitude = 10f,
            CanHaveStars = false,
            AttackImmediately = false,
            Maximum = 1
        };
        // Zero amount and zero chance for the Tar entry. The same two lines follow every creature
        // below.
        Dwarf.Drops["Tar"].Amount = new CreatureManager.Range(0f, 0f);
        Dwarf.Drops["Tar"].DropChance = 0f;

        Elf = new CreatureManager.Creature(bundleName, "lotrs_elf", "assets")
        {
            ConfigurationEnabled = false,
            CanSpawn = false,
            CanBeTamed = false,
            Faction = Character.Faction.Players,
            SpecificSpawnTime = CreatureManager.SpawnTime.Always,
            RequiredAltitude = new CreatureManager.Range(5f, 1000f),
            RequiredOceanDepth = new CreatureManager.Range(0f, 0f),
            RequiredGlobalKey = CreatureManager.GlobalKey.None,
            Biome = Heightmap.Biome.Meadows,
            SpecificSpawnArea = CreatureManager.SpawnArea.Everywhere,
            GroupSize = new CreatureManager.Range(1f, 1f),
            CheckSpawnInterval = 600,
            SpawnChance = 100,
            ForestSpawn = CreatureManager.Forest.Both,
            RequiredWeather = CreatureManager.Weather.ClearSkies,
            SpawnAltitude = 10f,
            CanHaveStars = false,
            AttackImmediately = false,
            Maximum = 1
        };
        Elf.Drops["Tar"].Amount = new CreatureManager.Range(0f, 0f);
        Elf.Drops["Tar"].DropChance = 0f;

        Hobbit = new CreatureManager.Creature(bundleName, "lotrs_hobbit", "assets")
        {
            ConfigurationEnabled = false,
            CanSpawn = false,
            CanBeTamed = false,
            Faction = Character.Faction.Players,
            SpecificSpawnTime = CreatureManager.SpawnTime.Always,
            RequiredAltitude = new CreatureManager.Range(5f, 1000f),
            RequiredOceanDepth = new CreatureManager.Range(0f, 0f),
            RequiredGlobalKey = CreatureManager.GlobalKey.None,
            Biome = Heightmap.Biome.Meadows,
            SpecificSpawnArea = CreatureManager.SpawnArea.Everywhere,
            GroupSize = new CreatureManager.Range(1f, 1f),
            CheckSpawnInterval = 600,
            SpawnChance = 100,
            ForestSpawn = CreatureManager.Forest.Both,
            RequiredWeather = CreatureManager.Weather.ClearSkies,
            SpawnAltitude = 10f,
            CanHaveStars = false,
            AttackImmediately = false,
            Maximum = 1
        };
        Hobbit.Drops["Tar"].Amount = new CreatureManager.Range(0f, 0f);
        Hobbit.Drops["Tar"].DropChance = 0f;

        Oathbreaker = new CreatureManager.Creature(bundleName, "lotrs_oathbreaker", "assets")
        {
            ConfigurationEnabled = false,
            CanSpawn = false,
            CanBeTamed = false,
            Faction = Character.Faction.Players,
            SpecificSpawnTime = CreatureManager.SpawnTime.Always,
            RequiredAltitude = new CreatureManager.Range(5f, 1000f),
            RequiredOceanDepth = new CreatureManager.Range(0f, 0f),
            RequiredGlobalKey = CreatureManager.GlobalKey.None,
            Biome = Heightmap.Biome.Meadows,
            SpecificSpawnArea = CreatureManager.SpawnArea.Everywhere,
            GroupSize = new CreatureManager.Range(1f, 1f),
            CheckSpawnInterval = 600,
            SpawnChance = 100,
            ForestSpawn = CreatureManager.Forest.Both,
            RequiredWeather = CreatureManager.Weather.ClearSkies,
            SpawnAltitude = 10f,
            CanHaveStars = false,
            AttackImmediately = false,
            Maximum = 1
        };
        Oathbreaker.Drops["Tar"].Amount = new CreatureManager.Range(0f, 0f);
        Oathbreaker.Drops["Tar"].DropChance = 0f;
    }

    /// <summary>
    /// Builds the four hostile creatures. Unlike the humanoids, they spawn in groups of 1 to 3, at
    /// most 3 at once, with spawn chance 80, can have stars and attack immediately. CanSpawn still
    /// starts false, so none spawn unless a stored config sets CanSpawn to true.
    /// </summary>
    private static void RegisterMonsters(string bundleName)
    {
        Goblin = new CreatureManager.Creature(bundleName, "lotrs_goblin_melee", "assets")
        {
            ConfigurationEnabled = false,
            CanSpawn = false,
            CanBeTamed = false,
            Faction = Character.Faction.ForestMonsters,
            SpecificSpawnTime = CreatureManager.SpawnTime.Always,
            RequiredAltitude = new CreatureManager.Range(5f, 1000f),
            RequiredOceanDepth = new CreatureManager.Range(0f, 0f),
            RequiredGlobalKey = CreatureManager.GlobalKey.None,
            Biome = Heightmap.Biome.BlackForest,
            SpecificSpawnArea = CreatureManager.SpawnArea.Everywhere,
            GroupSize = new CreatureManager.Range(1f, 3f),
            CheckSpawnInterval = 600,
            SpawnChance = 80,
            ForestSpawn = CreatureManager.Forest.Both,
            RequiredWeather = CreatureManager.Weather.ClearSkies,
            SpawnAltitude = 10f,
            CanHaveStars = true,
            AttackImmediately = true,
            Maximum = 3
        };
        Goblin.Drops["Tar"].Amount = new CreatureManager.Range(0f, 0f);
        Goblin.Drops["Tar"].DropChance = 0f;

        // Same as Goblin except for the Swamp biome.
        Orc = new CreatureManager.Creature(bundleName, "lotrs_orc", "assets")
        {
            ConfigurationEnabled = false,
            CanSpawn = false,
            CanBeTamed = false,
            Faction = Character.Faction.ForestMonsters,
            SpecificSpawnTime = CreatureManager.SpawnTime.Always,
            RequiredAltitude = new CreatureManager.Range(5f, 1000f),
            RequiredOceanDepth = new CreatureManager.Range(0f, 0f),
            RequiredGlobalKey = CreatureManager.GlobalKey.None,
            Biome = Heightmap.Biome.Swamp,
            SpecificSpawnArea = CreatureManager.SpawnArea.Everywhere,
            GroupSize = new CreatureManager.Range(1f, 3f),
            CheckSpawnInterval = 600,
            SpawnChance = 80,
            ForestSpawn = CreatureManager.Forest.Both,
            RequiredWeather = CreatureManager.Weather.ClearSkies,
            SpawnAltitude = 10f,
            CanHaveStars = true,
            AttackImmediately = true,
            Maximum = 3
        };
        Orc.Drops["Tar"].Amount = new CreatureManager.Range(0f, 0f);
        Orc.Drops["Tar"].DropChance = 0f;

        // Differs from Orc only in the MountainMonsters faction and the Mountain biome. Gollum
        // below repeats these settings exactly.
        Uruk = new CreatureManager.Creature(bundleName, "lotrs_uruk", "assets")
        {
            ConfigurationEnabled = false,
            CanSpawn = false,
            CanBeTamed = false,
            Faction = Character.Faction.MountainMonsters,
            SpecificSpawnTime = CreatureManager.SpawnTime.Always,
            RequiredAltitude = new CreatureManager.Range(5f, 1000f),
            RequiredOceanDepth = new CreatureManager.Range(0f, 0f),
            RequiredGlobalKey = CreatureManager.GlobalKey.None,
            Biome = Heightmap.Biome.Mountain,
            SpecificSpawnArea = CreatureManager.SpawnArea.Everywhere,
            GroupSize = new CreatureManager.Range(1f, 3f),
            CheckSpawnInterval = 600,
            SpawnChance = 80,
            ForestSpawn = CreatureManager.Forest.Both,
            RequiredWeather = CreatureManager.Weather.ClearSkies,
            SpawnAltitude = 10f,
            CanHaveStars = true,
            AttackImmediately = true,
            Maximum = 3
        };
        Uruk.Drops["Tar"].Amount = new CreatureManager.Range(0f, 0f);
        Uruk.Drops["Tar"].DropChance = 0f;

        Gollum = new CreatureManager.Creature(bundleName, "lotrs_gollum", "assets")
        {
            ConfigurationEnabled = false,
            CanSpawn = false,
            CanBeTamed = false,
            Faction = Character.Faction.MountainMonsters,
            SpecificSpawnTime = CreatureManager.SpawnTime.Always,
            RequiredAltitude = new CreatureManager.Range(5f, 1000f),
            RequiredOceanDepth = new CreatureManager.Range(0f, 0f),
            RequiredGlobalKey = CreatureManager.GlobalKey.None,
            Biome = Heightmap.Biome.Mountain,
            SpecificSpawnArea = CreatureManager.SpawnArea.Everywhere,
            GroupSize = new CreatureManager.Range(1f, 3f),
            CheckSpawnInterval = 600,
            SpawnChance = 80,
            ForestSpawn = CreatureManager.Forest.Both,
            RequiredWeather = CreatureManager.Weather.ClearSkies,
            SpawnAltitude = 10f,
            CanHaveStars = true,
            AttackImmediately = true,
            Maximum = 3
        };
        Gollum.Drops["Tar"].Amount = new CreatureManager.Range(0f, 0f);
        Gollum.Drops["Tar"].DropChance = 0f;
    }

    /// <summary>
    /// Fixed order of the eight creatures. The same list is repeated in ApplyYamlConfigurations,
    /// ApplyYamlConfigsToCreatures and RefreshConfigsFromPrefabs, so a new creature has to be added
    /// to all four or it is skipped by that pass.
    /// </summary>
    private static void RegisterConfigsToYaml()
    {
        RegisterCreatureToYaml(Dwarf);
        RegisterCreatureToYaml(Elf);
        RegisterCreatureToYaml(Hobbit);
        RegisterCreatureToYaml(Oathbreaker);
        RegisterCreatureToYaml(Goblin);
        RegisterCreatureToYaml(Orc);
        RegisterCreatureToYaml(Uruk);
        RegisterCreatureToYaml(Gollum);
    }

    /// <summary>
    /// A null creature is skipped, which leaves only that creature out of the store.
    /// </summary>
    private static void RegisterCreatureToYaml(CreatureManager.Creature? creature)
    {
        if (creature == null) return;


        // Set to false again even though every initializer already did, so the flag is false for
        // any creature passed in, however it was built.
        creature.ConfigurationEnabled = false;

        CreatureConfig config = ExtractCreatureConfig(creature);

        // Keyed by the prefab's name, the same key GetConfig and UpdateLiveCreatureInstances match
        // on.
        YAML.Creature.RegisterCreature(creature.Prefab.name, config);
    }

    /// <summary>
    /// Runs once during RegisterAll. The reload handler calls the identically ordered
    /// ApplyYamlConfigsToCreatures instead.
    /// </summary>
    private static void ApplyYamlConfigurations()
    {
        ApplyYamlToCreature(Dwarf);
        ApplyYamlToCreature(Elf);
        ApplyYamlToCreature(Hobbit);
        ApplyYamlToCreature(Oathbreaker);
        ApplyYamlToCreature(Goblin);
        ApplyYamlToCreature(Orc);
        ApplyYamlToCreature(Uruk);
        ApplyYamlToCreature(Gollum);
    }

    /// <summary>
    /// Copies a stored config onto the prefab's components and the creature's spawn settings, then
    /// onto matching spawned instances. Each field is written only when the config has a value, so
    /// a null or empty entry keeps the current value rather than resetting it. For example, a
    /// config holding only WalkSpeed = 3 changes walk speed and nothing else.
    /// </summary>
    private static void ApplyYamlToCreature(CreatureManager.Creature? creature)
    {
        if (creature == null) return;

        CreatureConfig? config = YAML.Creature.GetConfig(creature.Prefab.name);
        // With no stored config for this prefab name, nothing changes, including live instances.
        if (config == null) return;

        // Any of these components may be missing. Each group below checks its own component, so a
        // prefab without a Tameable simply skips the taming fields.
        Humanoid? humanoid = creature.Prefab.GetComponent<Humanoid>();
        Character? character = creature.Prefab.GetComponent<Character>();
        Tameable? tameable = creature.Prefab.GetComponent<Tameable>();

        // Health is written through the Humanoid component, so a prefab whose Character is not a
        // Humanoid keeps its health even when the config sets one.
        if (config.Health.HasValue && humanoid != null)
            humanoid.m_health = config.Health.Value;

        // Movement, jump, swim and tolerance groups all need the Character component and are
        // skipped together when it is missing.
        if (character != null)
        {
            if (!string.IsNullOrEmpty(config.Name)) character.m_name = config.Name;
            if (config.CrouchSpeed.HasValue) character.m_crouchSpeed = config.CrouchSpeed.Value;
            if (config.WalkSpeed.HasValue) character.m_walkSpeed = config.WalkSpeed.Value;
            if (config.Speed.HasValue) character.m_speed = config.Speed.Value;
            if (config.RunSpeed.HasValue) character.m_runSpeed = config.RunSpeed.Value;
            if (config.TurnSpeed.HasValue) character.m_turnSpeed = config.TurnSpeed.Value;
            if (config.RunTurnSpeed.HasValue) character.m_runTurnSpeed = config.RunTurnSpeed.Value;
            if (config.Acceleration.HasValue) character.m_acceleration = config.Acceleration.Value;
        }

        if (character != null)
        {
            if (config.JumpForce.HasValue) character.m_jumpForce = config.JumpForce.Value;
            if (config.JumpForceForward.HasValue) character.m_jumpForceForward = config.JumpForceForward.Value;
            if (config.JumpForceTiredFactor.HasValue) character.m_jumpForceTiredFactor = config.JumpForceTiredFactor.Value;
            if (config.JumpStaminaUsage.HasValue) character.m_jumpStaminaUsage = config.JumpStaminaUsage.Value;
            if (config.AirControl.HasValue) character.m_airControl = config.AirControl.Value;
        }

        if (character != null)
        {
            if (config.CanSwim.HasValue) character.m_canSwim = config.CanSwim.Value;
            if (config.SwimDepth.HasValue) character.m_swimDepth = config.SwimDepth.Value;
            if (config.SwimSpeed.HasValue) character.m_swimSpeed = config.SwimSpeed.Value;
            if (config.SwimTurnSpeed.HasValue) character.m_swimTurnSpeed = config.SwimTurnSpeed.Value;
            if (config.SwimAcceleration.HasValue) character.m_swimAcceleration = config.SwimAcceleration.Value;
        }

        if (character != null)
        {
            if (config.TolerateFire.HasValue) character.m_tolerateFire = config.TolerateFire.Value;
            if (config.TolerateWater.HasValue) character.m_tolerateWater = config.TolerateWater.Value;
            if (config.TolerateSmoke.HasValue) character.m_tolerateSmoke = config.TolerateSmoke.Value;
            if (config.TolerateTar.HasValue) character.m_tolerateTar = config.TolerateTar.Value;
        }

        // Each entry maps a damage type name to a modifier name. A key must match one of the ten
        // cases exactly, including letter case. Unknown keys and unparseable values are skipped,
        // leaving that damage type as it was. Example: {"Fire": "X"} changes only m_fire, and only
        // if X names a DamageModifier member.
        if (config.DamageModifiers != null && character != null)
        {
            foreach (var kvp in config.DamageModifiers)
            {
                // This TryParse overload is case-sensitive and also accepts numeric strings, so a
                // value such as "2" parses even though it is not a member name.
                if (Enum.TryParse<HitData.DamageModifier>(kvp.Value, out var modifier))
                {
                    switch (kvp.Key)
                    {
                        case "Blunt": character.m_damageModifiers.m_blunt = modifier; break;
                        case "Slash": character.m_damageModifiers.m_slash = modifier; break;
                        case "Pierce": character.m_damageModifiers.m_pierce = modifier; break;
                        case "Chop": character.m_damageModifiers.m_chop = modifier; break;
                        case "Pickaxe": character.m_damageModifiers.m_pickaxe = modifier; break;
                        case "Fire": character.m_damageModifiers.m_fire = modifier; break;
                        case "Frost": character.m_damageModifiers.m_frost = modifier; break;
                        case "Lightning": character.m_damageModifiers.m_lightning = modifier; break;
                        case "Poison": character.m_damageModifiers.m_poison = modifier; break;
                        case "Spirit": character.m_damageModifiers.m_spirit = modifier; break;
                    }
                }
            }
        }

        BaseAI? baseAI = creature.Prefab.GetComponent<BaseAI>();
        MonsterAI? monsterAI = creature.Prefab.GetComponent<MonsterAI>();

        if (baseAI != null)
        {
            if (config.ViewRange.HasValue) baseAI.m_viewRange = config.ViewRange.Value;
            if (config.ViewAngle.HasValue) baseAI.m_viewAngle = config.ViewAngle.Value;
            if (config.HearRange.HasValue) baseAI.m_hearRange = config.HearRange.Value;
            // MistVision is stored as a float, and any value above 0 turns it on. So 0.5 gives
            // true, while 0 or a negative value gives false. ExtractCreatureConfig writes only 1
            // or 0.
            if (config.MistVision.HasValue) baseAI.m_mistVision = config.MistVision.Value > 0;
            if (config.Aggravatable.HasValue) baseAI.m_aggravatable = config.Aggravatable.Value;
            if (config.AvoidFire.HasValue) baseAI.m_avoidFire = config.AvoidFire.Value;
            if (config.AfraidOfFire.HasValue) baseAI.m_afraidOfFire = config.AfraidOfFire.Value;
            if (config.AvoidWater.HasValue) baseAI.m_avoidWater = config.AvoidWater.Value;
        }

        if (monsterAI != null)
        {
            if (config.AlertRange.HasValue) monsterAI.m_alertRange = config.AlertRange.Value;
            if (config.FleeIfLowHealth.HasValue) monsterAI.m_fleeIfLowHealth = config.FleeIfLowHealth.Value;
            if (config.MaxChaseDistance.HasValue) monsterAI.m_maxChaseDistance = config.MaxChaseDistance.Value;
            if (config.AttackPlayerObjects.HasValue)
                monsterAI.m_attackPlayerObjects = config.AttackPlayerObjects.Value;
            if (config.EnableHuntPlayer.HasValue) monsterAI.m_enableHuntPlayer = config.EnableHuntPlayer.Value;
            if (config.CirculateWhileCharging.HasValue)
                monsterAI.m_circulateWhileCharging = config.CirculateWhileCharging.Value;
        }

        if (tameable != null)
        {
            // Taming fields reach the prefab only when it already has a Tameable. CanBeTamed below
            // goes to the wrapper separately.
            if (config.FedDuration.HasValue) tameable.m_fedDuration = config.FedDuration.Value;
            if (config.TamingTime.HasValue) tameable.m_tamingTime = config.TamingTime.Value;
            if (config.SpawnsTamed.HasValue) tameable.m_startsTamed = config.SpawnsTamed.Value;
        }

        // From here on, settings go to the CreatureManager wrapper instead of prefab components.
        // An empty FoodItems string keeps the current list.
        if (!string.IsNullOrEmpty(config.FoodItems)) creature.FoodItems = config.FoodItems;

        // Wrapper spawn settings. The initializer values stay in place unless the config sets
        // these.
        if (config.CanBeTamed.HasValue) creature.CanBeTamed = config.CanBeTamed.Value;
        if (config.CanSpawn.HasValue) creature.CanSpawn = config.CanSpawn.Value;
        if (config.SpawnChance.HasValue) creature.SpawnChance = config.SpawnChance.Value;
        if (config.Maximum.HasValue) creature.Maximum = config.Maximum.Value;
        if (config.CheckSpawnInterval.HasValue) creature.CheckSpawnInterval = config.CheckSpawnInterval.Value;
        if (config.CanHaveStars.HasValue) creature.CanHaveStars = config.CanHaveStars.Value;
        if (config.AttackImmediately.HasValue) creature.AttackImmediately = config.AttackImmediately.Value;

        // Ranges are passed through as given. For example, GroupSize Min 2 and Max 4 yields
        // Range(2, 4).
        if (config.GroupSize != null)
            creature.GroupSize = new CreatureManager.Range(config.GroupSize.Min, config.GroupSize.Max);
        if (config.RequiredAltitude != null)
            creature.RequiredAltitude = new CreatureManager.Range(config.RequiredAltitude.Min,
                config.RequiredAltitude.Max);
        if (config.RequiredOceanDepth != null)
            creature.RequiredOceanDepth = new CreatureManager.Range(config.RequiredOceanDepth.Min,
                config.RequiredOceanDepth.Max);
        if (config.SpawnAltitude.HasValue) creature.SpawnAltitude = config.SpawnAltitude.Value;

        // Each enum setting is parsed by name. An empty string or a name that fails to parse keeps
        // the creature's current value, so a misspelled name leaves the default in place without
        // notice.
        if (!string.IsNullOrEmpty(config.SpecificSpawnTime))
        {
            if (Enum.TryParse<CreatureManager.SpawnTime>(config.SpecificSpawnTime, out var spawnTime))
                creature.SpecificSpawnTime = spawnTime;
        }

        if (!string.IsNullOrEmpty(config.ForestSpawn))
        {
            if (Enum.TryParse<CreatureManager.Forest>(config.ForestSpawn, out var forestSpawn))
                creature.ForestSpawn = forestSpawn;
        }

        if (!string.IsNullOrEmpty(config.SpecificSpawnArea))
        {
            if (Enum.TryParse<CreatureManager.SpawnArea>(config.SpecificSpawnArea, out var spawnArea))
                creature.SpecificSpawnArea = spawnArea;
        }

        if (!string.IsNullOrEmpty(config.Biome))
        {
            if (Enum.TryParse<Heightmap.Biome>(config.Biome, out var biome))
                creature.Biome = biome;
        }

        if (!string.IsNullOrEmpty(config.RequiredGlobalKey))
        {
            if (Enum.TryParse<CreatureManager.GlobalKey>(config.RequiredGlobalKey, out var globalKey))
                creature.RequiredGlobalKey = globalKey;
        }

        if (!string.IsNullOrEmpty(config.RequiredWeather))
        {
            if (Enum.TryParse<CreatureManager.Weather>(config.RequiredWeather, out var weather))
                creature.RequiredWeather = weather;
        }

        // Faction is written to the Character component, not to the wrapper's Faction property
        // that ExtractCreatureConfig reads. The wrapper therefore keeps its initializer faction.
        if (!string.IsNullOrEmpty(config.Faction) && character != null)
        {
            if (Enum.TryParse<Character.Faction>(config.Faction, out var faction))
                character.m_faction = faction;
        }

        // An absent or empty Drops map keeps the prefab's drop list. A non-empty map replaces the
        // list entirely.
        if (config.Drops != null && config.Drops.Count > 0)
        {
            CharacterDrop? characterDrop = creature.Prefab.GetComponent<CharacterDrop>();
            if (characterDrop != null)
            {
                // The list is cleared before rebuilding, so a drop whose item name cannot be
                // resolved is lost rather than kept. If ObjectDB.instance is null, every lookup
                // yields null and the list ends empty.
                characterDrop.m_drops.Clear();
                foreach (var dropConfig in config.Drops)
                {
                    // Drop keys are item prefab names, the same names ExtractCreatureConfig
                    // stores, so a round trip keeps the drops whose items the database can find.
                    GameObject? dropPrefab = ObjectDB.instance?.GetItemPrefab(dropConfig.Key);
                    if (dropPrefab != null)
                    {
                        // Amounts are truncated to int and default to 1 when Amount is null, and
                        // the chance defaults to 1. Example: Amount {Min 1.9, Max 3.2} with
                        // DropChance null gives amounts 1 to 3 and chance 1.
                        CharacterDrop.Drop drop = new CharacterDrop.Drop
                        {
                            m_prefab = dropPrefab,
                            m_amountMin = dropConfig.Value.Amount != null ? (int)dropConfig.Value.Amount.Min : 1,
                            m_amountMax = dropConfig.Value.Amount != null ? (int)dropConfig.Value.Amount.Max : 1,
                            m_chance = dropConfig.Value.DropChance ?? 1f,
                            m_onePerPlayer = false,
                            m_levelMultiplier = true
                        };
                        characterDrop.m_drops.Add(drop);
                    }
                }
            }
        }

        // Runs every time a config is applied, so creatures of this prefab that are already
        // spawned pick up the same values without respawning.
        UpdateLiveCreatureInstances(creature.Prefab.name, config);
    }

    /// <summary>
    /// Walks every loaded Character and applies the same per-field rules as ApplyYamlToCreature to
    /// those whose network view reports this prefab name. Only component fields are copied. Spawn
    /// settings, food items and drops are left out here.
    /// </summary>
    private static void UpdateLiveCreatureInstances(string prefabName, CreatureConfig config)
    {
        // No sorting is requested, and none is needed, because each character is handled
        // independently.
        Character[] characters = Object.FindObjectsByType<Character>(FindObjectsSortMode.None);

        foreach (Character character in characters)
        {
            ZNetView? netView = character.GetComponent<ZNetView>();
            // Characters without a ZNetView cannot be matched by prefab name and are skipped, as
            // are instances of other prefabs.
            if (netView == null || netView.GetPrefabName() != prefabName)
            {
                continue;
            }

            // The cast yields null for a Character that is not a Humanoid, and such instances keep
            // their health.
            Humanoid? humanoid = character as Humanoid;
            Tameable? tameable = character.GetComponent<Tameable>();

            if (config.Health.HasValue && humanoid != null)
                humanoid.m_health = config.Health.Value;

            if (!string.IsNullOrEmpty(config.Name)) character.m_name = config.Name;
            if (config.CrouchSpeed.HasValue) character.m_crouchSpeed = config.CrouchSpeed.Value;
            if (config.WalkSpeed.HasValue) character.m_walkSpeed = config.WalkSpeed.Value;
            if (config.Speed.HasValue) character.m_speed = config.Speed.Value;
            if (config.RunSpeed.HasValue) character.m_runSpeed = config.RunSpeed.Value;
            if (config.TurnSpeed.HasValue) character.m_turnSpeed = config.TurnSpeed.Value;
            if (config.RunTurnSpeed.HasValue) character.m_runTurnSpeed = config.RunTurnSpeed.Value;
            if (config.Acceleration.HasValue) character.m_acceleration = config.Acceleration.Value;

            if (config.JumpForce.HasValue) character.m_jumpForce = config.JumpForce.Value;
            if (config.JumpForceForward.HasValue) character.m_jumpForceForward = config.JumpForceForward.Value;
            if (config.JumpForceTiredFactor.HasValue) character.m_jumpForceTiredFactor = config.JumpForceTiredFactor.Value;
            if (config.JumpStaminaUsage.HasValue) character.m_jumpStaminaUsage = config.JumpStaminaUsage.Value;
            if (config.AirControl.HasValue) character.m_airControl = config.AirControl.Value;

            if (config.CanSwim.HasValue) character.m_canSwim = config.CanSwim.Value;
            if (config.SwimDepth.HasValue) character.m_swimDepth = config.SwimDepth.Value;
            if (config.SwimSpeed.HasValue) character.m_swimSpeed = config.SwimSpeed.Value;
            if (config.SwimTurnSpeed.HasValue) character.m_swimTurnSpeed = config.SwimTurnSpeed.Value;
            if (config.SwimAcceleration.HasValue) character.m_swimAcceleration = config.SwimAcceleration.Value;

            // Same key rules as on the prefab: exact, case-sensitive names, with unknown keys and
            // unparseable values ignored.
            if (config.DamageModifiers != null)
            {
                foreach (var kvp in config.DamageModifiers)
                {
                    if (Enum.TryParse<HitData.DamageModifier>(kvp.Value, out var modifier))
                    {
                        switch (kvp.Key)
                        {
                            case "Blunt": character.m_damageModifiers.m_blunt = modifier; break;
                            case "Slash": character.m_damageModifiers.m_slash = modifier; break;
                            case "Pierce": character.m_damageModifiers.m_pierce = modifier; break;
                            case "Chop": character.m_damageModifiers.m_chop = modifier; break;
                            case "Pickaxe": character.m_damageModifiers.m_pickaxe = modifier; break;
                            case "Fire": character.m_damageModifiers.m_fire = modifier; break;
                            case "Frost": character.m_damageModifiers.m_frost = modifier; break;
                            case "Lightning": character.m_damageModifiers.m_lightning = modifier; break;
                            case "Poison": character.m_damageModifiers.m_poison = modifier; break;
                            case "Spirit": character.m_damageModifiers.m_spirit = modifier; break;
                        }
                    }
                }
            }

            BaseAI? baseAI = character.GetComponent<BaseAI>();
            MonsterAI? monsterAI = character.GetComponent<MonsterAI>();

            if (baseAI != null)
            {
                if (config.ViewRange.HasValue) baseAI.m_viewRange = config.ViewRange.Value;
                if (config.ViewAngle.HasValue) baseAI.m_viewAngle = config.ViewAngle.Value;
                if (config.HearRange.HasValue) baseAI.m_hearRange = config.HearRange.Value;
                if (config.MistVision.HasValue) baseAI.m_mistVision = config.MistVision.Value > 0;
                if (config.Aggravatable.HasValue) baseAI.m_aggravatable = config.Aggravatable.Value;
                if (config.AvoidFire.HasValue) baseAI.m_avoidFire = config.AvoidFire.Value;
                if (config.AfraidOfFire.HasValue) baseAI.m_afraidOfFire = config.AfraidOfFire.Value;
                if (config.AvoidWater.HasValue) baseAI.m_avoidWater = config.AvoidWater.Value;
            }

            if (monsterAI != null)
            {
                if (config.AlertRange.HasValue) monsterAI.m_alertRange = config.AlertRange.Value;
                if (config.FleeIfLowHealth.HasValue) monsterAI.m_fleeIfLowHealth = config.FleeIfLowHealth.Value;
                if (config.MaxChaseDistance.HasValue) monsterAI.m_maxChaseDistance = config.MaxChaseDistance.Value;
                if (config.AttackPlayerObjects.HasValue)
                    monsterAI.m_attackPlayerObjects = config.AttackPlayerObjects.Value;
                if (config.EnableHuntPlayer.HasValue) monsterAI.m_enableHuntPlayer = config.EnableHuntPlayer.Value;
                if (config.CirculateWhileCharging.HasValue)
                    monsterAI.m_circulateWhileCharging = config.CirculateWhileCharging.Value;
            }

            if (config.TolerateFire.HasValue) character.m_tolerateFire = config.TolerateFire.Value;
            if (config.TolerateWater.HasValue) character.m_tolerateWater = config.TolerateWater.Value;
            if (config.TolerateSmoke.HasValue) character.m_tolerateSmoke = config.TolerateSmoke.Value;
            if (config.TolerateTar.HasValue) character.m_tolerateTar = config.TolerateTar.Value;

            if (tameable != null)
            {
                if (config.FedDuration.HasValue) tameable.m_fedDuration = config.FedDuration.Value;
                if (config.TamingTime.HasValue) tameable.m_tamingTime = config.TamingTime.Value;
                if (config.SpawnsTamed.HasValue) tameable.m_startsTamed = config.SpawnsTamed.Value;
            }

            // The character comes from the found array, so no null check is needed before writing
            // the faction, unlike the prefab path.
            if (!string.IsNullOrEmpty(config.Faction))
            {
                if (Enum.TryParse<Character.Faction>(config.Faction, out var faction))
                    character.m_faction = faction;
            }
        }
    }

    /// <summary>
    /// Same order and effect as ApplyYamlConfigurations. This is the method bound to the reload
    /// event, so every reload re-applies all eight configs to prefabs and live instances.
    /// </summary>
    private static void ApplyYamlConfigsToCreatures()
    {
        ApplyYamlToCreature(Dwarf);
        ApplyYamlToCreature(Elf);
        ApplyYamlToCreature(Hobbit);
        ApplyYamlToCreature(Oathbreaker);
        ApplyYamlToCreature(Goblin);
        ApplyYamlToCreature(Orc);
        ApplyYamlToCreature(Uruk);
        ApplyYamlToCreature(Gollum);
    }

    /// <summary>
    /// Public and unguarded: each call adds another handler through +=, and every added handler
    /// runs on each reload.
    /// </summary>
    public static void SubscribeToYamlReload()
    {
        YAML.Creature.OnConfigReloaded += ApplyYamlConfigsToCreatures;
    }

    /// <summary>
    /// Snapshots a creature's current prefab and wrapper values into a fresh CreatureConfig. The
    /// snapshot becomes the defaults in the store and the gap source for MergeConfigs.
    /// Component-based groups stay unset when the prefab lacks that component, while wrapper values
    /// such as spawn settings and ranges are always filled.
    /// </summary>
    private static CreatureConfig ExtractCreatureConfig(CreatureManager.Creature creature)
    {
        CreatureConfig config = new CreatureConfig();

        Character? character = creature.Prefab?.GetComponent<Character>();
        Humanoid? humanoid = creature.Prefab?.GetComponent<Humanoid>();
        Tameable? tameable = creature.Prefab?.GetComponent<Tameable>();

        if (character != null) config.Name = character.m_name;

        if (character != null)
        {
            // Health is read from Character here, while ApplyYamlToCreature writes it only through
            // Humanoid.
            config.Health = character.m_health;
        }

        if (character != null)
        {
            config.CrouchSpeed = character.m_crouchSpeed;
            config.WalkSpeed = character.m_walkSpeed;
            config.Speed = character.m_speed;
            config.RunSpeed = character.m_runSpeed;
            config.TurnSpeed = character.m_turnSpeed;
            config.RunTurnSpeed = character.m_runTurnSpeed;
            config.Acceleration = character.m_acceleration;

            config.JumpForce = character.m_jumpForce;
            config.JumpForceForward = character.m_jumpForceForward;
            config.JumpForceTiredFactor = character.m_jumpForceTiredFactor;
            config.JumpStaminaUsage = character.m_jumpStaminaUsage;
            config.AirControl = character.m_airControl;

            config.CanSwim = character.m_canSwim;
            config.SwimDepth = character.m_swimDepth;
            config.SwimSpeed = character.m_swimSpeed;
            config.SwimTurnSpeed = character.m_swimTurnSpeed;
            config.SwimAcceleration = character.m_swimAcceleration;
        }

        if (character != null)
        {
            // All ten damage types are written as enum names, so the stored map uses exactly the
            // keys the apply switch expects.
            config.DamageModifiers = new System.Collections.Generic.Dictionary<string, string>();
            HitData.DamageModifiers modifiers = character.m_damageModifiers;
            config.DamageModifiers["Blunt"] = modifiers.m_blunt.ToString();
            config.DamageModifiers["Slash"] = modifiers.m_slash.ToString();
            config.DamageModifiers["Pierce"] = modifiers.m_pierce.ToString();
            config.DamageModifiers["Chop"] = modifiers.m_chop.ToString();
            config.DamageModifiers["Pickaxe"] = modifiers.m_pickaxe.ToString();
            config.DamageModifiers["Fire"] = modifiers.m_fire.ToString();
            config.DamageModifiers["Frost"] = modifiers.m_frost.ToString();
            config.DamageModifiers["Lightning"] = modifiers.m_lightning.ToString();
            config.DamageModifiers["Poison"] = modifiers.m_poison.ToString();
            config.DamageModifiers["Spirit"] = modifiers.m_spirit.ToString();
        }

        // BaseAI and MonsterAI values are read independently. A prefab without them leaves the AI
        // fields unset, and the apply step then skips them.
        BaseAI? baseAI = creature.Prefab?.GetComponent<BaseAI>();
        MonsterAI? monsterAI = creature.Prefab?.GetComponent<MonsterAI>();

        if (baseAI != null)
        {
            config.ViewRange = baseAI.m_viewRange;
            config.ViewAngle = baseAI.m_viewAngle;
            config.HearRange = baseAI.m_hearRange;
            // The bool is stored as 1 or 0 to fit the float field, and the apply step reads it
            // back with > 0.
            config.MistVision = baseAI.m_mistVision ? 1f : 0f;
        }

        if (monsterAI != null)
        {
            config.AlertRange = monsterAI.m_alertRange;
            config.FleeIfLowHealth = monsterAI.m_fleeIfLowHealth;
            config.MaxChaseDistance = monsterAI.m_maxChaseDistance;
            config.AttackPlayerObjects = monsterAI.m_attackPlayerObjects;
            config.EnableHuntPlayer = monsterAI.m_enableHuntPlayer;
            config.CirculateWhileCharging = monsterAI.m_circulateWhileCharging;
        }

        if (baseAI != null)
        {
            config.Aggravatable = baseAI.m_aggravatable;
        }

        if (character != null)
        {
            config.TolerateFire = character.m_tolerateFire;
            config.TolerateWater = character.m_tolerateWater;
            config.TolerateSmoke = character.m_tolerateSmoke;
            config.TolerateTar = character.m_tolerateTar;
        }

        if (baseAI != null)
        {
            config.AvoidFire = baseAI.m_avoidFire;
            config.AfraidOfFire = baseAI.m_afraidOfFire;
            config.AvoidWater = baseAI.m_avoidWater;
        }

        config.CanBeTamed = creature.CanBeTamed;
        // Faction comes from the wrapper property set in the initializer, not from
        // Character.m_faction, which is the field the apply step writes.
        config.Faction = creature.Faction.ToString();
        config.FoodItems = creature.FoodItems;

        if (tameable != null)
        {
            config.FedDuration = tameable.m_fedDuration;
            config.TamingTime = tameable.m_tamingTime;
            config.SpawnsTamed = tameable.m_startsTamed;
        }

        // Spawn settings come from the wrapper and are always set, so every registered config
        // carries them, even for prefabs with no matching components.
        config.CanSpawn = creature.CanSpawn;
        // Enums are stored by their ToString names, which is the form the TryParse calls read
        // back.
        config.Biome = creature.Biome.ToString();
        config.SpecificSpawnTime = creature.SpecificSpawnTime.ToString();
        config.SpawnChance = creature.SpawnChance;
        config.Maximum = creature.Maximum;
        config.CheckSpawnInterval = creature.CheckSpawnInterval;
        config.CanHaveStars = creature.CanHaveStars;
        config.AttackImmediately = creature.AttackImmediately;
        config.ForestSpawn = creature.ForestSpawn.ToString();
        config.SpecificSpawnArea = creature.SpecificSpawnArea.ToString();

        // The wrapper's ranges use lowercase min and max, while RangeConfig uses Min and Max.
        config.RequiredAltitude = new RangeConfig
            { Min = creature.RequiredAltitude.min, Max = creature.RequiredAltitude.max };
        config.RequiredOceanDepth = new RangeConfig
            { Min = creature.RequiredOceanDepth.min, Max = creature.RequiredOceanDepth.max };
        config.GroupSize = new RangeConfig { Min = creature.GroupSize.min, Max = creature.GroupSize.max };

        config.RequiredGlobalKey = creature.RequiredGlobalKey.ToString();
        config.RequiredWeather = creature.RequiredWeather.ToString();

        // Always assigned, even when empty, so a prefab without drops still yields an empty map.
        // An empty map is ignored on apply, so it never clears drops.
        config.Drops = new System.Collections.Generic.Dictionary<string, DropConfig>();
        CharacterDrop? characterDrop = creature.Prefab?.GetComponent<CharacterDrop>();
        if (characterDrop != null && characterDrop.m_drops != null)
        {
            foreach (CharacterDrop.Drop drop in characterDrop.m_drops)
            {
                if (drop.m_prefab != null)
                {
                    string prefabName = drop.m_prefab.name;
                    // Keyed by item prefab name, so if two drops use the same item, only the later
                    // one is kept. Amounts and chance are stored exactly as read.
                    config.Drops[prefabName] = new DropConfig
                    {
                        Amount = new RangeConfig { Min = drop.m_amountMin, Max = drop.m_amountMax },
                        DropChance = drop.m_chance
                    };
                }
            }
        }

        return config;
    }

    /// <summary>
    /// Public entry point that fills gaps in the stored configs from current prefab values and
    /// saves once. It does not apply configs back onto prefabs.
    /// </summary>
    public static void RefreshConfigsFromPrefabs()
    {
        RefreshCreatureConfigs(Dwarf, Elf, Hobbit, Oathbreaker, Goblin, Orc, Uruk, Gollum);
    }

    /// <summary>
    /// For each non-null creature, a stored config is completed in place by MergeConfigs. When the
    /// store has none, the prefab snapshot is registered whole. SaveConfig runs once after the
    /// loop, even when every creature was null.
    /// </summary>
    private static void RefreshCreatureConfigs(params CreatureManager.Creature?[] creatures)
    {
        foreach (CreatureManager.Creature? creature in creatures)
        {
            if (creature == null) continue;

            CreatureConfig? existing = YAML.Creature.GetConfig(creature.Prefab.name);
            // Extracted every time, because it is either the value registered when no config
            // exists or the gap source when one does.
            CreatureConfig prefab = ExtractCreatureConfig(creature);

            if (existing != null)
            {
                // Changes land on the object GetConfig returned, and nothing here registers it
                // again.
                MergeConfigs(existing, prefab);
            }
            else
            {
                YAML.Creature.RegisterCreature(creature.Prefab.name, prefab);
            }
        }

        YAML.Creature.SaveConfig();
    }

    /// <summary>
    /// Fills only the null fields of the stored config, so a value the YAML already sets wins.
    /// Example: stored Health null with prefab Health 120 gives 120, while stored Health 50 stays
    /// 50. Fields not listed here, such as Name, Faction, FoodItems, the ranges and Drops, are
    /// never filled.
    /// </summary>
    private static void MergeConfigs(CreatureConfig existing, CreatureConfig prefab)
    {
        existing.Health ??= prefab.Health;
        // ExtractCreatureConfig does not set the Stamina fields, so these lines copy whatever a
        // new CreatureConfig holds for them.
        existing.Stamina ??= prefab.Stamina;
        existing.StaminaRegen ??= prefab.StaminaRegen;
        existing.StaminaRegenHungry ??= prefab.StaminaRegenHungry;
        // Replaces the whole map only when the stored one is null. A stored map missing some
        // damage types is not filled key by key, and the prefab's map instance is shared rather
        // than copied.
        existing.DamageModifiers ??= prefab.DamageModifiers;
        existing.CrouchSpeed ??= prefab.CrouchSpeed;
        existing.WalkSpeed ??= prefab.WalkSpeed;
        existing.Speed ??= prefab.Speed;
        existing.RunSpeed ??= prefab.RunSpeed;
        existing.TurnSpeed ??= prefab.TurnSpeed;
        existing.RunTurnSpeed ??= prefab.RunTurnSpeed;
        existing.Acceleration ??= prefab.Acceleration;
        existing.JumpForce ??= prefab.JumpForce;
        existing.JumpForceForward ??= prefab.JumpForceForward;
        existing.JumpForceTiredFactor ??= prefab.JumpForceTiredFactor;
        existing.JumpStaminaUsage ??= prefab.JumpStaminaUsage;
        existing.AirControl ??= prefab.AirControl;
        existing.CanSwim ??= prefab.CanSwim;
        existing.SwimDepth ??= prefab.SwimDepth;
        existing.SwimSpeed ??= prefab.SwimSpeed;
        existing.SwimTurnSpeed ??= prefab.SwimTurnSpeed;
        existing.SwimAcceleration ??= prefab.SwimAcceleration;
        existing.ViewRange ??= prefab.ViewRange;
        existing.ViewAngle ??= prefab.ViewAngle;
        existing.HearRange ??= prefab.HearRange;
        existing.MistVision ??= prefab.MistVision;
        existing.AlertRange ??= prefab.AlertRange;
        existing.FleeIfLowHealth ??= prefab.FleeIfLowHealth;
        existing.MaxChaseDistance ??= prefab.MaxChaseDistance;
        existing.AttackPlayerObjects ??= prefab.AttackPlayerObjects;
        existing.EnableHuntPlayer ??= prefab.EnableHuntPlayer;
        existing.CirculateWhileCharging ??= prefab.CirculateWhileCharging;
        existing.Aggravatable ??= prefab.Aggravatable;
        existing.TolerateFire ??= prefab.TolerateFire;
        existing.TolerateWater ??= prefab.TolerateWater;
        existing.TolerateSmoke ??= prefab.TolerateSmoke;
        existing.TolerateTar ??= prefab.TolerateTar;
        existing.AvoidFire ??= prefab.AvoidFire;
        existing.AfraidOfFire ??= prefab.AfraidOfFire;
        existing.AvoidWater ??= prefab.AvoidWater;
        existing.FedDuration ??= prefab.FedDuration;
        existing.TamingTime ??= prefab.TamingTime;
        existing.SpawnsTamed ??= prefab.SpawnsTamed;
        existing.CanSpawn ??= prefab.CanSpawn;
        // Biome is a string, so ??= fills it only when it is null. An empty string stays empty,
        // and the apply step then keeps the prefab's biome.
        existing.Biome ??= prefab.Biome;
        existing.SpawnChance ??= prefab.SpawnChance;
        existing.Maximum ??= prefab.Maximum;
        existing.CheckSpawnInterval ??= prefab.CheckSpawnInterval;
        existing.AttackImmediately ??= prefab.AttackImmediately;
    }
}
