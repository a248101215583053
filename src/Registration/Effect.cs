/*
 * Loads the sound and visual effect prefabs used by creatures, their weapons and their footsteps,
 * and keeps each one in a static property for other code to read. RegisterAll is the only public
 * entry point. It fans out through group methods to one method per creature or weapon set. Each of
 * those calls PrefabManager.RegisterPrefab with the same bundle name and a fixed prefab name, and
 * stores the returned GameObject in the matching property. Every property starts as null and is
 * assigned only inside this class, so RegisterAll has to run before any property is read.
 */
using ItemManager;
using UnityEngine;

namespace LoTRStuff.Registration
{
	/// <summary>
	/// Static holder with no instance state; the properties themselves are the shared state,
	/// written by the Register methods below and read from outside through their public getters.
	/// The null! initializers only silence nullable warnings. At runtime each value stays null
	/// until its Register method has assigned it, so a read made before RegisterAll returns null,
	/// and any use of that value fails only later.
	/// </summary>
	public static class Effect
	{
		#region Humanoids

		#region Dwarf
		/// <summary>
		/// Dwarf set, assigned only by RegisterDwarfEffects. Like each of the other seven creature
		/// sets, it has eleven members: four sounds (idle, alerted, hit, death) and seven visuals
		/// (hit, crit, backstab, death, corpse destruction, water surface, tar surface). Keep the
		/// set and its Register method in step, because a property added here without an assignment
		/// there stays null.
		/// </summary>
		public static GameObject DwarfIdleSFX { get; private set; } = null!;
		public static GameObject DwarfAlertedSFX { get; private set; } = null!;
		public static GameObject DwarfHitSFX { get; private set; } = null!;
		public static GameObject DwarfDeathSFX { get; private set; } = null!;
		public static GameObject DwarfHitVFX { get; private set; } = null!;
		public static GameObject DwarfCritVFX { get; private set; } = null!;
		public static GameObject DwarfBackstabVFX { get; private set; } = null!;
		public static GameObject DwarfDeathVFX { get; private set; } = null!;
		public static GameObject DwarfCorpseDestructionVFX { get; private set; } = null!;
		public static GameObject DwarfWaterSurfaceVFX { get; private set; } = null!;
		public static GameObject DwarfTarSurfaceVFX { get; private set; } = null!;
		#endregion

		#region Elf
		/// <summary>
		/// Elf set, with the same eleven-member layout as the Dwarf set; assigned only by
		/// RegisterElfEffects.
		/// </summary>
		public static GameObject ElfIdleSFX { get; private set; } = null!;
		public static GameObject ElfAlertedSFX { get; private set; } = null!;
		public static GameObject ElfHitSFX { get; private set; } = null!;
		public static GameObject ElfDeathSFX { get; private set; } = null!;
		public static GameObject ElfHitVFX { get; private set; } = null!;
		public static GameObject ElfCritVFX { get; private set; } = null!;
		public static GameObject ElfBackstabVFX { get; private set; } = null!;
		public static GameObject ElfDeathVFX { get; private set; } = null!;
		public static GameObject ElfCorpseDestructionVFX { get; private set; } = null!;
		public static GameObject ElfWaterSurfaceVFX { get; private set; } = null!;
		public static GameObject ElfTarSurfaceVFX { get; private set; } = null!;
		#endregion

		#region Hobbit
		/// <summary>
		/// Hobbit set, with the same eleven-member layout; assigned only by RegisterHobbitEffects.
		/// </summary>
		public static GameObject HobbitIdleSFX { get; private set; } = null!;
		public static GameObject HobbitAlertedSFX { get; private set; } = null!;
		public static GameObject HobbitHitSFX { get; private set; } = null!;
		public static GameObject HobbitDeathSFX { get; private set; } = null!;
		public static GameObject HobbitHitVFX { get; private set; } = null!;
		public static GameObject HobbitCritVFX { get; private set; } = null!;
		public static GameObject HobbitBackstabVFX { get; private set; } = null!;
		public static GameObject HobbitDeathVFX { get; private set; } = null!;
		public static GameObject HobbitCorpseDestructionVFX { get; private set; } = null!;
		public static GameObject HobbitWaterSurfaceVFX { get; private set; } = null!;
		public static GameObject HobbitTarSurfaceVFX { get; private set; } = null!;
		#endregion
		
		#region Oathbreaker
		/// <summary>
		/// Oathbreaker set, the last of the four humanoid sets reached through
		/// RegisterHumanoidEffects; assigned only by RegisterOathbreakerEffects.
		/// </summary>
		public static GameObject OathbreakerIdleSFX { get; private set; } = null!;
		public static GameObject OathbreakerAlertedSFX { get; private set; } = null!;
		public static GameObject OathbreakerHitSFX { get; private set; } = null!;
		public static GameObject OathbreakerDeathSFX { get; private set; } = null!;
		public static GameObject OathbreakerHitVFX { get; private set; } = null!;
		public static GameObject OathbreakerCritVFX { get; private set; } = null!;
		public static GameObject OathbreakerBackstabVFX { get; private set; } = null!;
		public static GameObject OathbreakerDeathVFX { get; private set; } = null!;
		public static GameObject OathbreakerCorpseDestructionVFX { get; private set; } = null!;
		public static GameObject OathbreakerWaterSurfaceVFX { get; private set; } = null!;
		public static GameObject OathbreakerTarSurfaceVFX { get; private set; } = null!;
		#endregion
		#endregion

		#region Monsters

		#region Goblin
		/// <summary>
		/// Goblin set, the first of the four monster sets; assigned by RegisterGoblinEffects
		/// through RegisterMonsterEffects. GoblinMeleeAttackHitSFX and
		/// GoblinMeleeAttackHitsparksVFX further down are separate properties, set from the weapon
		/// branch instead.
		/// </summary>
		public static GameObject GoblinIdleSFX { get; private set; } = null!;
		public static GameObject GoblinAlertedSFX { get; private set; } = null!;
		public static GameObject GoblinHitSFX { get; private set; } = null!;
		public static GameObject GoblinDeathSFX { get; private set; } = null!;
		public static GameObject GoblinHitVFX { get; private set; } = null!;
		public static GameObject GoblinCritVFX { get; private set; } = null!;
		public static GameObject GoblinBackstabVFX { get; private set; } = null!;
		public static GameObject GoblinDeathVFX { get; private set; } = null!;
		public static GameObject GoblinCorpseDestructionVFX { get; private set; } = null!;
		public static GameObject GoblinWaterSurfaceVFX { get; private set; } = null!;
		public static GameObject GoblinTarSurfaceVFX { get; private set; } = null!;
		#endregion

		#region Orc
		/// <summary>
		/// Orc set, same layout; assigned only by RegisterOrcEffects.
		/// </summary>
		public static GameObject OrcIdleSFX { get; private set; } = null!;
		public static GameObject OrcAlertedSFX { get; private set; } = null!;
		public static GameObject OrcHitSFX { get; private set; } = null!;
		public static GameObject OrcDeathSFX { get; private set; } = null!;
		public static GameObject OrcHitVFX { get; private set; } = null!;
		public static GameObject OrcCritVFX { get; private set; } = null!;
		public static GameObject OrcBackstabVFX { get; private set; } = null!;
		public static GameObject OrcDeathVFX { get; private set; } = null!;
		public static GameObject OrcCorpseDestructionVFX { get; private set; } = null!;
		public static GameObject OrcWaterSurfaceVFX { get; private set; } = null!;
		public static GameObject OrcTarSurfaceVFX { get; private set; } = null!;
		#endregion

		#region Uruk
		/// <summary>
		/// Uruk set, same layout; assigned only by RegisterUrukEffects.
		/// </summary>
		public static GameObject UrukIdleSFX { get; private set; } = null!;
		public static GameObject UrukAlertedSFX { get; private set; } = null!;
		public static GameObject UrukHitSFX { get; private set; } = null!;
		public static GameObject UrukDeathSFX { get; private set; } = null!;
		public static GameObject UrukHitVFX { get; private set; } = null!;
		public static GameObject UrukCritVFX { get; private set; } = null!;
		public static GameObject UrukBackstabVFX { get; private set; } = null!;
		public static GameObject UrukDeathVFX { get; private set; } = null!;
		public static GameObject UrukCorpseDestructionVFX { get; private set; } = null!;
		public static GameObject UrukWaterSurfaceVFX { get; private set; } = null!;
		public static GameObject UrukTarSurfaceVFX { get; private set; } = null!;
		#endregion

		#region Gollum
		/// <summary>
		/// Gollum creature set, same layout. Gollum also has an attack pair under the weapon
		/// region, assigned by a different method, so both RegisterMonsterEffects and
		/// RegisterWeaponEffects must run before every Gollum property is non-null.
		/// </summary>
		public static GameObject GollumIdleSFX { get; private set; } = null!;
		public static GameObject GollumAlertedSFX { get; private set; } = null!;
		public static GameObject GollumHitSFX { get; private set; } = null!;
		public static GameObject GollumDeathSFX { get; private set; } = null!;
		public static GameObject GollumHitVFX { get; private set; } = null!;
		public static GameObject GollumCritVFX { get; private set; } = null!;
		public static GameObject GollumBackstabVFX { get; private set; } = null!;
		public static GameObject GollumDeathVFX { get; private set; } = null!;
		public static GameObject GollumCorpseDestructionVFX { get; private set; } = null!;
		public static GameObject GollumWaterSurfaceVFX { get; private set; } = null!;
		public static GameObject GollumTarSurfaceVFX { get; private set; } = null!;
		#endregion
		#endregion

		#region Weapons

		#region Goblin Melee Weapons
		/// <summary>
		/// Weapon impact pair for goblin melee: one sound and one hit-sparks visual, assigned by
		/// RegisterGoblinMeleeWeaponEffects.
		/// </summary>
		public static GameObject GoblinMeleeAttackHitSFX { get; private set; } = null!;
		public static GameObject GoblinMeleeAttackHitsparksVFX { get; private set; } = null!;
		#endregion

		#region Gollum Weapons
		/// <summary>
		/// Gollum attack pair, one sound and one hit-sparks visual, assigned by
		/// RegisterGollumWeaponEffects.
		/// </summary>
		public static GameObject GollumAttackHitSFX { get; private set; } = null!;
		public static GameObject GollumAttackHitsparksVFX { get; private set; } = null!;
		#endregion
		#endregion

		#region Footstep Effects
		#region SFX
		/// <summary>
		/// The only footstep sound; every other property in the footstep region holds a visual.
		/// </summary>
		public static GameObject CreatureFootstepSwimSFX { get; private set; } = null!;
		#endregion

		#region VFX
		/// <summary>
		/// Generic visuals with no surface in their names: jog, run, climb and ground climb, plus
		/// water and tar steps and landing visuals for plain ground, water and tar.
		/// </summary>
		public static GameObject CreatureFootstepJogVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepRunVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepClimbVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepGroundClimbVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepWaterVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepTarVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepLandVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepLandWaterVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepLandTarVFX { get; private set; } = null!;

		/// <summary>
		/// Surface-specific visuals start here. Grass, wood and stone each have three entries:
		/// land, jog and run.
		/// </summary>
		public static GameObject CreatureFootstepGrassLandVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepGrassJogVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepGrassRunVFX { get; private set; } = null!;

		public static GameObject CreatureFootstepWoodLandVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepWoodJogVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepWoodRunVFX { get; private set; } = null!;

		public static GameObject CreatureFootstepStoneLandVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepStoneJogVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepStoneRunVFX { get; private set; } = null!;

		/// <summary>
		/// Mud has only jog and run, with no land entry.
		/// </summary>
		public static GameObject CreatureFootstepMudJogVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepMudRunVFX { get; private set; } = null!;

		/// <summary>
		/// Snow and ash have four entries each, adding walk to land, jog and run.
		/// </summary>
		public static GameObject CreatureFootstepSnowLandVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepSnowWalkVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepSnowJogVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepSnowRunVFX { get; private set; } = null!;

		public static GameObject CreatureFootstepAshLandVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepAshWalkVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepAshJogVFX { get; private set; } = null!;
		public static GameObject CreatureFootstepAshRunVFX { get; private set; } = null!;

		/// <summary>
		/// Lava splash visuals in two sizes, medium and large. They sit in the footstep region and
		/// are the last two properties that RegisterFootstepEffects assigns.
		/// </summary>
		public static GameObject CreatureLavasplashMediumVFX { get; private set; } = null!;
		public static GameObject CreatureLavasplashLargeVFX { get; private set; } = null!;
		#endregion
		#endregion

		#region All
		/// <summary>
		/// Registers every effect in this class from the single bundle named by bundleName, which
		/// is passed unchanged to every RegisterPrefab call. Call it before reading any property. A
		/// second call repeats every RegisterPrefab call and reassigns each property with whatever
		/// that call returns.
		/// </summary>
		public static void RegisterAll(string bundleName)
		{

			// The groups run in a fixed order: humanoids, monsters, weapons, then footsteps. No
			// assignment here reads another property, so nothing in this class depends on that
			// order. If one call throws, every property assigned after it keeps its null value.
			RegisterHumanoidEffects(bundleName);
			RegisterMonsterEffects(bundleName);
			RegisterWeaponEffects(bundleName);
			// Footsteps run last. This group also covers the lava splash visuals.
			RegisterFootstepEffects(bundleName);

		}
		#endregion

		#region Humanoids
		/// <summary>
		/// Runs the four humanoid creature methods in order: Dwarf, Elf, Hobbit, Oathbreaker.
		/// </summary>
		private static void RegisterHumanoidEffects(string bundleName)
		{
			RegisterDwarfEffects(bundleName);
			RegisterElfEffects(bundleName);
			RegisterHobbitEffects(bundleName);
			RegisterOathbreakerEffects(bundleName);
		}
		#endregion

		#region Monsters
		/// <summary>
		/// Runs the four monster creature methods in order: Goblin, Orc, Uruk, Gollum. It covers
		/// creature effects only; the goblin and Gollum attack effects come from
		/// RegisterWeaponEffects.
		/// </summary>
		private static void RegisterMonsterEffects(string bundleName)
		{
			RegisterGoblinEffects(bundleName);
			RegisterOrcEffects(bundleName);
			RegisterUrukEffects(bundleName);
			RegisterGollumEffects(bundleName);
		}
		#endregion
		
		#region Dwarf
		/// <summary>
		/// Prefab names follow one pattern: sounds use sfx_lotrs_&lt;creature&gt;_&lt;event&gt; and
		/// visuals use fx_lotrs_&lt;creature&gt;_&lt;event&gt;, with the creature in lower case.
		/// For the dwarf hit event this gives sfx_lotrs_dwarf_hit for the sound and
		/// fx_lotrs_dwarf_hit for the visual. Every creature method below uses the same pattern.
		/// Names are passed exactly as written, so a change in spelling or case changes which
		/// prefab is requested.
		/// </summary>
		private static void RegisterDwarfEffects(string bundleName)
		{

			// Sounds are registered first, then visuals. This order only fixes the order of the
			// RegisterPrefab calls; each result goes straight into its own property.
			DwarfIdleSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_dwarf_idle");
			DwarfAlertedSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_dwarf_alerted");
			DwarfHitSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_dwarf_hit");
			DwarfDeathSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_dwarf_death");

			DwarfHitVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_dwarf_hit");
			DwarfCritVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_dwarf_crit");
			DwarfBackstabVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_dwarf_backstab");
			DwarfDeathVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_dwarf_death");
			// The corpse destruction prefab name ends in _medium while the property name does not.
			// Every creature method uses this medium variant.
			DwarfCorpseDestructionVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_dwarf_corpse_destruction_medium");
			DwarfWaterSurfaceVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_dwarf_water_surface");
			DwarfTarSurfaceVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_dwarf_tar_surface");
		}
		#endregion

		#region Elf
		/// <summary>
		/// Same pattern with elf as the creature part. For example, the tar surface visual is
		/// fx_lotrs_elf_tar_surface.
		/// </summary>
		private static void RegisterElfEffects(string bundleName)
		{

			ElfIdleSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_elf_idle");
			ElfAlertedSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_elf_alerted");
			ElfHitSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_elf_hit");
			ElfDeathSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_elf_death");

			ElfHitVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_elf_hit");
			ElfCritVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_elf_crit");
			ElfBackstabVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_elf_backstab");
			ElfDeathVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_elf_death");
			ElfCorpseDestructionVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_elf_corpse_destruction_medium");
			ElfWaterSurfaceVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_elf_water_surface");
			ElfTarSurfaceVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_elf_tar_surface");
		}
		#endregion

		#region Hobbit
		/// <summary>
		/// Same pattern with hobbit as the creature part. For example, the alerted sound is
		/// sfx_lotrs_hobbit_alerted.
		/// </summary>
		private static void RegisterHobbitEffects(string bundleName)
		{

			HobbitIdleSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_hobbit_idle");
			HobbitAlertedSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_hobbit_alerted");
			HobbitHitSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_hobbit_hit");
			HobbitDeathSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_hobbit_death");

			HobbitHitVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_hobbit_hit");
			HobbitCritVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_hobbit_crit");
			HobbitBackstabVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_hobbit_backstab");
			HobbitDeathVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_hobbit_death");
			HobbitCorpseDestructionVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_hobbit_corpse_destruction_medium");
			HobbitWaterSurfaceVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_hobbit_water_surface");
			HobbitTarSurfaceVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_hobbit_tar_surface");
		}
		#endregion
		
		#region Oathbreaker
		/// <summary>
		/// The creature part is the whole word oathbreaker. For example, the backstab visual is
		/// fx_lotrs_oathbreaker_backstab.
		/// </summary>
		private static void RegisterOathbreakerEffects(string bundleName)
		{

			OathbreakerIdleSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_oathbreaker_idle");
			OathbreakerAlertedSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_oathbreaker_alerted");
			OathbreakerHitSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_oathbreaker_hit");
			OathbreakerDeathSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_oathbreaker_death");

			OathbreakerHitVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_oathbreaker_hit");
			OathbreakerCritVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_oathbreaker_crit");
			OathbreakerBackstabVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_oathbreaker_backstab");
			OathbreakerDeathVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_oathbreaker_death");
			OathbreakerCorpseDestructionVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_oathbreaker_corpse_destruction_medium");
			OathbreakerWaterSurfaceVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_oathbreaker_water_surface");
			OathbreakerTarSurfaceVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_oathbreaker_tar_surface");
		}
		#endregion

		#region Goblin
		/// <summary>
		/// Same pattern with goblin. These are the creature's own effects, such as
		/// fx_lotrs_goblin_hit, and are separate from the goblin melee attack prefabs registered
		/// later.
		/// </summary>
		private static void RegisterGoblinEffects(string bundleName)
		{

			GoblinIdleSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_goblin_idle");
			GoblinAlertedSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_goblin_alerted");
			GoblinHitSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_goblin_hit");
			GoblinDeathSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_goblin_death");

			GoblinHitVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_goblin_hit");
			GoblinCritVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_goblin_crit");
			GoblinBackstabVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_goblin_backstab");
			GoblinDeathVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_goblin_death");
			GoblinCorpseDestructionVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_goblin_corpse_destruction_medium");
			GoblinWaterSurfaceVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_goblin_water_surface");
			GoblinTarSurfaceVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_goblin_tar_surface");
		}
		#endregion

		#region Orc
		/// <summary>
		/// Same pattern with orc. For example, the water surface visual is
		/// fx_lotrs_orc_water_surface.
		/// </summary>
		private static void RegisterOrcEffects(string bundleName)
		{

			OrcIdleSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_orc_idle");
			OrcAlertedSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_orc_alerted");
			OrcHitSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_orc_hit");
			OrcDeathSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_orc_death");

			OrcHitVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_orc_hit");
			OrcCritVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_orc_crit");
			OrcBackstabVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_orc_backstab");
			OrcDeathVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_orc_death");
			OrcCorpseDestructionVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_orc_corpse_destruction_medium");
			OrcWaterSurfaceVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_orc_water_surface");
			OrcTarSurfaceVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_orc_tar_surface");
		}
		#endregion

		#region Uruk
		/// <summary>
		/// Same pattern with uruk. For example, the crit visual is fx_lotrs_uruk_crit.
		/// </summary>
		private static void RegisterUrukEffects(string bundleName)
		{

			UrukIdleSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_uruk_idle");
			UrukAlertedSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_uruk_alerted");
			UrukHitSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_uruk_hit");
			UrukDeathSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_uruk_death");

			UrukHitVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_uruk_hit");
			UrukCritVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_uruk_crit");
			UrukBackstabVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_uruk_backstab");
			UrukDeathVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_uruk_death");
			UrukCorpseDestructionVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_uruk_corpse_destruction_medium");
			UrukWaterSurfaceVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_uruk_water_surface");
			UrukTarSurfaceVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_uruk_tar_surface");
		}
		#endregion

		#region Gollum
		/// <summary>
		/// Same pattern with gollum. The Gollum attack prefabs are distinct names registered later
		/// by RegisterGollumWeaponEffects.
		/// </summary>
		private static void RegisterGollumEffects(string bundleName)
		{

			GollumIdleSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_gollum_idle");
			GollumAlertedSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_gollum_alerted");
			GollumHitSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_gollum_hit");
			GollumDeathSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_gollum_death");

			GollumHitVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_gollum_hit");
			GollumCritVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_gollum_crit");
			GollumBackstabVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_gollum_backstab");
			GollumDeathVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_gollum_death");
			GollumCorpseDestructionVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_gollum_corpse_destruction_medium");
			GollumWaterSurfaceVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_gollum_water_surface");
			GollumTarSurfaceVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_gollum_tar_surface");
		}
		#endregion

		#region Weapons
		/// <summary>
		/// Runs the two weapon sets, goblin melee first and then Gollum. Each set assigns two
		/// properties.
		/// </summary>
		private static void RegisterWeaponEffects(string bundleName)
		{

			RegisterGoblinMeleeWeaponEffects(bundleName);
			RegisterGollumWeaponEffects(bundleName);
		}
		#endregion

		#region Goblin Melee Weapons
		/// <summary>
		/// Weapon names add an attack segment: sfx_lotrs_goblin_melee_attack_hit and
		/// fx_lotrs_goblin_melee_attack_hitsparks. These are different prefab names from the goblin
		/// creature's fx_lotrs_goblin_hit.
		/// </summary>
		private static void RegisterGoblinMeleeWeaponEffects(string bundleName)
		{
			
			GoblinMeleeAttackHitSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_goblin_melee_attack_hit");
			GoblinMeleeAttackHitsparksVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_goblin_melee_attack_hitsparks");
		}
		#endregion

		#region Gollum Weapons
		/// <summary>
		/// The Gollum pair has no melee segment: sfx_lotrs_gollum_attack_hit and
		/// fx_lotrs_gollum_attack_hitsparks.
		/// </summary>
		private static void RegisterGollumWeaponEffects(string bundleName)
		{
			
			GollumAttackHitSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_gollum_attack_hit");
			GollumAttackHitsparksVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_gollum_attack_hitsparks");
		}
		#endregion

		#region Footstep Effects
		/// <summary>
		/// Footstep names use the word creature in place of a creature name, so one set serves
		/// every creature. Surface visuals follow
		/// fx_lotrs_creature_footstep_&lt;surface&gt;_&lt;gait&gt;. For example, grass plus run
		/// gives fx_lotrs_creature_footstep_grass_run.
		/// </summary>
		private static void RegisterFootstepEffects(string bundleName)
		{
			#region SFX

			// The only sound in this method uses the sfx prefix with the same creature_footstep
			// segment.
			CreatureFootstepSwimSFX = PrefabManager.RegisterPrefab(bundleName, "sfx_lotrs_creature_footstep_swim");
			#endregion

			#region VFX

			// Generic visuals have no surface segment. For example, jog is
			// fx_lotrs_creature_footstep_jog, and ground climb keeps both words as ground_climb.
			CreatureFootstepJogVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_jog");
			CreatureFootstepRunVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_run");
			CreatureFootstepClimbVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_climb");
			CreatureFootstepGroundClimbVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_ground_climb");
			CreatureFootstepWaterVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_water");
			CreatureFootstepTarVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_tar");
			// The three landing prefabs drop the footstep segment (fx_lotrs_creature_land,
			// fx_lotrs_creature_land_water, fx_lotrs_creature_land_tar), although their property
			// names contain Footstep. Match against these exact names, not the property names.
			CreatureFootstepLandVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_land");
			CreatureFootstepLandWaterVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_land_water");
			CreatureFootstepLandTarVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_land_tar");

			// Surface groups for grass, wood and stone each register land, jog and run. Here the
			// land entries keep the footstep segment, as in fx_lotrs_creature_footstep_grass_land,
			// unlike the generic landing names above.
			CreatureFootstepGrassLandVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_grass_land");
			CreatureFootstepGrassJogVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_grass_jog");
			CreatureFootstepGrassRunVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_grass_run");
			
			CreatureFootstepWoodLandVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_wood_land");
			CreatureFootstepWoodJogVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_wood_jog");
			CreatureFootstepWoodRunVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_wood_run");
			
			CreatureFootstepStoneLandVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_stone_land");
			CreatureFootstepStoneJogVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_stone_jog");
			CreatureFootstepStoneRunVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_stone_run");
			
			// Mud registers only jog and run, matching the two mud properties.
			CreatureFootstepMudJogVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_mud_jog");
			CreatureFootstepMudRunVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_mud_run");
			
			// Snow and ash each register land, walk, jog and run. These are the only groups with a
			// walk entry.
			CreatureFootstepSnowLandVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_snow_land");
			CreatureFootstepSnowWalkVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_snow_walk");
			CreatureFootstepSnowJogVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_snow_jog");
			CreatureFootstepSnowRunVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_snow_run");
			
			CreatureFootstepAshLandVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_ash_land");
			CreatureFootstepAshWalkVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_ash_walk");
			CreatureFootstepAshJogVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_ash_jog");
			CreatureFootstepAshRunVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_footstep_ash_run");

			// The lava splash names also omit footstep, as in fx_lotrs_creature_lavasplash_medium.
			// These two calls are the last assignments made by RegisterAll.
			CreatureLavasplashMediumVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_lavasplash_medium");
			CreatureLavasplashLargeVFX = PrefabManager.RegisterPrefab(bundleName, "fx_lotrs_creature_lavasplash_large");
			#endregion
		}
		#endregion
	}
}
