/*
 * Checks how edits to Creatures.yml reach the orc. The first test writes a full orc entry and runs
 * reload, save and reload. It reads the values back from the prefab, from an instance made before
 * the edit, from the prefab's drops and from the orc's spawn registration. The second test loads
 * the same entry and then a file whose orc values the test name calls unparseable enum names. It
 * expects the old orc values to stay, and the elf, which is absent from that file, to be left as
 * it was.
 */
using LoTRStuff.YAML;
using UnityEngine;
using Xunit;
using Range = CreatureManager.Range;

public class CreatureYamlTests
{
    /// <summary>
    /// Sets every creature key the first test checks. The second test loads it first, so its values
    /// are the old ones that the bad names must not replace.
    /// </summary>
    private const string Orc = """
        lotrs_orc:
          name: Orc Captain
          health: 250
          walk_speed: 3
          run_speed: 8
          jump_force: 6
          jump_force_tired_factor: 0.7
          jump_stamina_usage: 12
          can_swim: true
          swim_speed: 2.5
          swim_acceleration: 0.05
          tolerate_fire: true
          damage_modifiers:
            Fire: Weak
            Spirit: Immune
          faction: Undead
          view_range: 40
          hear_range: 20
          mist_vision: 1
          avoid_fire: true
          alert_range: 30
          flee_if_low_health: 0.2
          enable_hunt_player: true
          fed_duration: 600
          taming_time: 1200
          spawns_tamed: true
          can_be_tamed: true
          can_spawn: true
          spawn_chance: 35
          maximum: 4
          check_spawn_interval: 300
          can_have_stars: false
          attack_immediately: false
          group_size: {min: 2, max: 5}
          required_altitude: {min: 10, max: 200}
          required_ocean_depth: {min: 1, max: 3}
          spawn_altitude: 20
          specific_spawn_time: Night
          forest_spawn: No
          specific_spawn_area: Edge
          biome: Plains
          required_global_key: KilledBonemass
          required_weather: Rain
          food_items: Wood,Tar
          drops:
            Wood:
              amount: {min: 2, max: 3}
              drop_chance: 0.25
        """;

    [Fact]
    public void EditedCreature_ReachesPrefabLiveCreaturesAndSpawnSettings()
    {
        TestGame.EnsureStarted();
        GameObject prefab = ZNetScene.instance.GetPrefab("lotrs_orc");
        // Made before the edit, so the loop shows the reload changing an instance that already
        // exists, not only the prefab.
        GameObject live = (GameObject)Object.Instantiate(prefab);
        using (TestGame.EditYaml("Creatures.yml", Orc))
        {
            Creature.ReloadAndApply();
            Creature.SaveConfig();
            Creature.ReloadAndApply();
        }

        foreach (GameObject orc in new[] { prefab, live })
        {
            Humanoid character = orc.GetComponent<Humanoid>();
            Assert.Equal((250f, 3f, 8f, 6f, 2.5f), (character.m_health, character.m_walkSpeed, character.m_runSpeed, character.m_jumpForce, character.m_swimSpeed));
            Assert.Equal(("Orc Captain", 0.7f, 12f), (character.m_name, character.m_jumpForceTiredFactor, character.m_jumpStaminaUsage));
            Assert.True(character.m_canSwim && character.m_tolerateFire);
            Assert.Equal(0.05f, character.m_swimAcceleration);
            // Each key under damage_modifiers picks a field: Fire: Weak lands in m_fire and
            // Spirit: Immune lands in m_spirit.
            Assert.Equal((HitData.DamageModifier.Weak, HitData.DamageModifier.Immune), (character.m_damageModifiers.m_fire, character.m_damageModifiers.m_spirit));
            Assert.Equal(Character.Faction.Undead, character.m_faction);
            MonsterAI ai = orc.GetComponent<MonsterAI>();
            Assert.Equal((40f, 20f, 30f, 0.2f), (ai.m_viewRange, ai.m_hearRange, ai.m_alertRange, ai.m_fleeIfLowHealth));
            Assert.True(ai.m_mistVision && ai.m_avoidFire && ai.m_enableHuntPlayer);
            Tameable tameable = orc.GetComponent<Tameable>();
            // spawns_tamed from the file is expected in m_startsTamed.
            Assert.Equal((600f, 1200f, true), (tameable.m_fedDuration, tameable.m_tamingTime, tameable.m_startsTamed));
        }
        // Drops are checked on the prefab only, and Assert.Single requires exactly one entry. Wood
        // with amount {min: 2, max: 3} gives m_amountMin 2 and m_amountMax 3, and drop_chance 0.25
        // gives m_chance.
        CharacterDrop.Drop drop = Assert.Single(prefab.GetComponent<CharacterDrop>().m_drops);
        Assert.Equal(("Wood", 2, 3, 0.25f), (drop.m_prefab.name, drop.m_amountMin, drop.m_amountMax, drop.m_chance));

        CreatureManager.Creature spawn = LoTRStuff.Registration.Creature.Orc;
        Assert.True(spawn.CanSpawn && spawn.CanBeTamed);
        Assert.Equal((35f, 4, 300, 20f), (spawn.SpawnChance, spawn.Maximum, spawn.CheckSpawnInterval, spawn.SpawnAltitude));
        Assert.False(spawn.CanHaveStars || spawn.AttackImmediately);
        // Each {min, max} map becomes a Range, so group_size {min: 2, max: 5} is Range(2, 5).
        Assert.Equal((new Range(2, 5), new Range(10, 200), new Range(1, 3)), (spawn.GroupSize, spawn.RequiredAltitude, spawn.RequiredOceanDepth));
        Assert.Equal((CreatureManager.SpawnTime.Night, CreatureManager.Forest.No, CreatureManager.SpawnArea.Edge), (spawn.SpecificSpawnTime, spawn.ForestSpawn, spawn.SpecificSpawnArea));
        Assert.Equal((Heightmap.Biome.Plains, CreatureManager.GlobalKey.KilledBonemass, CreatureManager.Weather.Rain), (spawn.Biome, spawn.RequiredGlobalKey, spawn.RequiredWeather));
        // food_items stays the same comma-separated string as in the file.
        Assert.Equal("Wood,Tar", spawn.FoodItems);
    }

    [Fact]
    public void UnparseableEnumNames_KeepTheOldValue_EntryMissingFromFile_LeavesCreatureUntouched()
    {
        TestGame.EnsureStarted();
        using (TestGame.EditYaml("Creatures.yml", Orc))
            Creature.ReloadAndApply();
        // The elf's health and required weather are captured after the full orc load and before
        // the second file, which has no lotrs_elf entry.
        Character elf = ZNetScene.instance.GetPrefab("lotrs_elf").GetComponent<Character>();
        float elfHealth = elf.m_health;
        CreatureManager.Weather elfWeather = LoTRStuff.Registration.Creature.Elf.RequiredWeather;

        // Every value here is meant not to parse; Wobbly, for one, is not a member of
        // HitData.DamageModifier.
        using (TestGame.EditYaml("Creatures.yml", "lotrs_orc:\n  specific_spawn_time: Noon\n  biome: Moon\n  faction: Nobody\n  required_weather: Hail\n  damage_modifiers:\n    Fire: Wobbly\n"))
            Creature.ReloadAndApply();

        CreatureManager.Creature orc = LoTRStuff.Registration.Creature.Orc;
        // Night, Plains and Rain are the values the full orc entry set earlier.
        Assert.Equal((CreatureManager.SpawnTime.Night, Heightmap.Biome.Plains, CreatureManager.Weather.Rain), (orc.SpecificSpawnTime, orc.Biome, orc.RequiredWeather));
        Character orcCharacter = orc.Prefab.GetComponent<Character>();
        Assert.Equal((Character.Faction.Undead, HitData.DamageModifier.Weak), (orcCharacter.m_faction, orcCharacter.m_damageModifiers.m_fire));
        Assert.Equal(elfHealth, elf.m_health);
        Assert.Equal(elfWeather, LoTRStuff.Registration.Creature.Elf.RequiredWeather);
        // Reloads once more after the edit scope has closed.
        Creature.ReloadAndApply();
    }
}
