/*
 * Builds eleven attack items from an asset bundle, five goblin melee and six Gollum, keeps them in
 * static properties, and seeds a YAML attack config with each prefab's weapon stats. RegisterAll
 * creates the items first. It then reads each prefab's ItemDrop shared data into AttackStats,
 * registers those under the prefab name, and saves and reloads the YAML once for the whole set.
 * RefreshConfigsFromPrefabs can run afterwards to fill only the null fields of stored YAML entries
 * from the prefabs, registering any missing entry, and then saves. Both paths read the static
 * properties, so RegisterAll must come first or every item is skipped as null.
 */
using HarmonyLib;
using ItemManager;
using LoTRStuff.YAML;

namespace LoTRStuff.Registration
{
    /// <summary>
    /// Every property below stays null until RegisterAll assigns it, and the private setters keep
    /// assignment inside this class.
    /// </summary>
    public static class Attack
    {
        // ===== GOBLIN WEAPON ATTACK ITEMS =====

        public static ItemManager.Item GoblinMeleeSwipeLeft { get; private set; }
        public static ItemManager.Item GoblinMeleeSwipeRight { get; private set; }
        public static ItemManager.Item GoblinMeleeSwipeDouble { get; private set; }
        public static ItemManager.Item GoblinMeleeSwipeCombo { get; private set; }
        public static ItemManager.Item GoblinMeleeJump { get; private set; }

        // ===== GOLLUM WEAPON ATTACK ITEMS =====

        public static ItemManager.Item GollumSwipeLeft { get; private set; }
        /// <summary>
        /// Gollum has six attacks against the goblin's five, and the same list of eleven is passed,
        /// in the same order, to both the YAML registration and the refresh.
        /// </summary>
        public static ItemManager.Item GollumSwipeRight { get; private set; }
        public static ItemManager.Item GollumSwipeDouble { get; private set; }
        public static ItemManager.Item GollumSwipeCombo { get; private set; }
        public static ItemManager.Item GollumJump { get; private set; }
        public static ItemManager.Item GollumThrowPoop { get; private set; }

        /// <summary>
        /// Registers all attack items and their YAML configs.
        /// </summary>
        public static void RegisterAll(string bundleName)
        {
            // First, register all weapon items
            RegisterWeaponAttacks(bundleName);

            // Then register with YAML
            RegisterAllAttacksWithYaml();
        }

        private static void RegisterWeaponAttacks(string bundleName)
        {
            // Goblin items are created before Gollum ones; neither set depends on the other, so
            // the order only fixes when each constructor runs.
            RegisterGoblinMeleeAttacks(bundleName);
            RegisterGollumAttacks(bundleName);
        }

        /// <summary>
        /// Each constructor takes the bundle name, the prefab name and the same "assets" argument,
        /// and the prefab's loaded name later becomes the YAML key through item.Prefab.name.
        /// </summary>
        private static void RegisterGoblinMeleeAttacks(string bundleName)
        {
            // Goblin weapon attacks
            GoblinMeleeSwipeLeft = new ItemManager.Item(bundleName, "lotrs_goblin_melee_swipe_left", "assets");
            GoblinMeleeSwipeRight = new ItemManager.Item(bundleName, "lotrs_goblin_melee_swipe_right", "assets");
            GoblinMeleeSwipeDouble = new ItemManager.Item(bundleName, "lotrs_goblin_melee_swipe_double", "assets");
            GoblinMeleeSwipeCombo = new ItemManager.Item(bundleName, "lotrs_goblin_melee_swipe_combo", "assets");
            GoblinMeleeJump = new ItemManager.Item(bundleName, "lotrs_goblin_melee_jump", "assets");
        }

        private static void RegisterGollumAttacks(string bundleName)
        {
            // Gollum weapon attacks
            GollumSwipeLeft = new ItemManager.Item(bundleName, "lotrs_gollum_swipe_left", "assets");
            GollumSwipeRight = new ItemManager.Item(bundleName, "lotrs_gollum_swipe_right", "assets");
            GollumSwipeDouble = new ItemManager.Item(bundleName, "lotrs_gollum_swipe_double", "assets");
            GollumSwipeCombo = new ItemManager.Item(bundleName, "lotrs_gollum_swipe_combo", "assets");
            GollumJump = new ItemManager.Item(bundleName, "lotrs_gollum_jump", "assets");
            // This prefab name drops the gollum segment the other five use, so the YAML entry for
            // this attack is keyed by that literal name.
            GollumThrowPoop = new ItemManager.Item(bundleName, "lotrs_throw_poop", "assets");
        }

        /// <summary>
        /// All eleven items go through one call, so the null skip and the config disabling in
        /// RegisterAttacksWithYaml apply to each of them.
        /// </summary>
        private static void RegisterAllAttacksWithYaml()
        {
            // Register all attacks with YAML
            RegisterAttacksWithYaml(
                GoblinMeleeSwipeLeft, GoblinMeleeSwipeRight, GoblinMeleeSwipeDouble, GoblinMeleeSwipeCombo, GoblinMeleeJump,
                GollumSwipeLeft, GollumSwipeRight, GollumSwipeDouble, GollumSwipeCombo, GollumJump, GollumThrowPoop
            );

            // Finalize and load YAML
            YAML.Attack.FinalizeAndSave();
            // Saving and reloading happen once, after every attack has been registered, rather
            // than once per item.
            YAML.Attack.ReloadAndApply();
        }


        /// <summary>
        /// Simple API for registering attacks with YAML system.
        /// </summary>
        private static void RegisterAttacksWithYaml(params ItemManager.Item[] items)
        {
            // Guards only an explicit null array; the shown caller always passes eleven items.
            if (items == null) return;

            foreach (var item in items)
            {
                // An item left unassigned is skipped, so it gets no YAML entry and keeps
                // ItemManager's own config setting.
                if (item == null) continue;

                // Disable ItemManager's automatic config generation
                item.Configurable = Configurability.Disabled;

                // Extract current prefab stats for YAML
                var stats = ExtractAttackStats(item);
                // The YAML key is the loaded prefab's name, and the extracted stats become that
                // attack's defaults.
                YAML.Attack.RegisterAttack(item.Prefab.name, stats);
            }
        }

        /// <summary>
        /// Extract current attack stats from a prefab to use as YAML defaults.
        /// </summary>
        private static AttackStats ExtractAttackStats(ItemManager.Item item)
        {
            // This object is returned as is when the prefab data is missing, so the caller still
            // registers an entry but with no prefab values copied in.
            var stats = new AttackStats();

            var itemDrop = item.Prefab?.GetComponent<ItemDrop>();
            // One check covers a null prefab, a missing ItemDrop component, and null item data or
            // shared data alike.
            if (itemDrop?.m_itemData?.m_shared == null) return stats;

            // Every value below is read from this shared data, either directly or from its
            // m_attack entry.
            var shared = itemDrop.m_itemData.m_shared;

            // Damage values
            stats.Damage = new DamageValues
            {
                True = shared.m_damages.m_damage,
                Slash = shared.m_damages.m_slash,
                Pierce = shared.m_damages.m_pierce,
                Blunt = shared.m_damages.m_blunt,
                Chop = shared.m_damages.m_chop,
                Pickaxe = shared.m_damages.m_pickaxe,
                Fire = shared.m_damages.m_fire,
                Poison = shared.m_damages.m_poison,
                Frost = shared.m_damages.m_frost,
                Lightning = shared.m_damages.m_lightning,
                Spirit = shared.m_damages.m_spirit
            };

            // Other attack stats
            stats.Knockback = shared.m_attackForce;
            stats.BackstabBonus = shared.m_backstabBonus;
            // Stamina, the three multipliers, range, angle, height, ray width and speed come from
            // shared.m_attack, while knockback, backstab, the AI values and tool tier sit on
            // shared itself.
            stats.AttackStamina = shared.m_attack.m_attackStamina;
            stats.DamageMultiplier = shared.m_attack.m_damageMultiplier;
            stats.ForceMultiplier = shared.m_attack.m_forceMultiplier;
            stats.StaggerMultiplier = shared.m_attack.m_staggerMultiplier;
            // Only the effect's name is stored, so with no effect the field keeps its default
            // while the chance on the next line is still copied.
            if (shared.m_attackStatusEffect != null)
                stats.AttackStatusEffect = shared.m_attackStatusEffect.name;
            stats.AttackStatusEffectChance = shared.m_attackStatusEffectChance;
            stats.AttackRange = shared.m_attack.m_attackRange;
            stats.AttackAngle = shared.m_attack.m_attackAngle;
            stats.AttackHeight = shared.m_attack.m_attackHeight;
            stats.AttackRayWidth = shared.m_attack.m_attackRayWidth;
            stats.AIAttackRange = shared.m_aiAttackRange;
            stats.AIAttackRangeMin = shared.m_aiAttackRangeMin;
            stats.AIAttackInterval = shared.m_aiAttackInterval;
            stats.AIAttackMaxAngle = shared.m_aiAttackMaxAngle;
            stats.SpeedFactor = shared.m_attack.m_speedFactor;

            // Mining strength
            stats.ToolTier = shared.m_toolTier;

            return stats;
        }

        /// <summary>
        /// Refresh YAML configs from ItemDrop components after weapon prefabs are loaded.
        /// This ensures YAML configs contain the actual prefab values.
        /// </summary>
        public static void RefreshConfigsFromPrefabs()
        {
            // Refresh all weapon attack configs from their ItemDrop components
            RefreshAttackConfigs(
                GoblinMeleeSwipeLeft, GoblinMeleeSwipeRight, GoblinMeleeSwipeDouble, GoblinMeleeSwipeCombo, GoblinMeleeJump,
                GollumSwipeLeft, GollumSwipeRight, GollumSwipeDouble, GollumSwipeCombo, GollumJump, GollumThrowPoop
            );
        }

        /// <summary>
        /// Refresh YAML configs from ItemDrop components for specific attacks.
        /// Only fills in values that are missing.
        /// </summary>
        private static void RefreshAttackConfigs(params ItemManager.Item[] items)
        {
            // Each item is handled on its own, so a null entry skips only that attack and the loop
            // goes on.
            foreach (var item in items)
            {
                if (item == null) continue;

                // The lookup uses the same prefab name as registration, so an entry written by
                // RegisterAll is found here.
                var existingStats = YAML.Attack.GetStats(item.Prefab.name);
                // Prefab stats are extracted on every pass, even when they end up filling only a
                // few null fields.
                var prefabStats = ExtractAttackStats(item);

                // The merge edits the object GetStats returned, and the single SaveConfig after
                // the loop then writes every item's result.
                if (existingStats != null)
                {
                    // Merge prefab stats into existing stats (only fill missing fields)
                    MergeConfigs(existingStats, prefabStats);
                }
                else
                {
                    // No existing config, register new one with prefab stats
                    YAML.Attack.RegisterAttack(item.Prefab.name, prefabStats);
                }
            }

            // Save updated configs
            YAML.Attack.SaveConfig();
        }

        /// <summary>
        /// Merge prefab stats into existing YAML stats, only filling in missing (null) fields.
        /// </summary>
        private static void MergeConfigs(AttackStats existing, AttackStats prefab)
        {
            // Merge damage values
            if (existing.Damage == null && prefab.Damage != null)
            {
                // With no stored damage block, the prefab's whole DamageValues object is taken
                // over in one step.
                existing.Damage = prefab.Damage;
            }
            else if (existing.Damage != null && prefab.Damage != null)
            {
                // Each field is filled on its own. If the YAML sets Slash to 12 and leaves True
                // null while the prefab has True 5, the result is True 5 and Slash 12. A prefab
                // with no damage block changes nothing here.
                if (existing.Damage.True == null) existing.Damage.True = prefab.Damage.True;
                if (existing.Damage.Slash == null) existing.Damage.Slash = prefab.Damage.Slash;
                if (existing.Damage.Pierce == null) existing.Damage.Pierce = prefab.Damage.Pierce;
                if (existing.Damage.Blunt == null) existing.Damage.Blunt = prefab.Damage.Blunt;
                if (existing.Damage.Chop == null) existing.Damage.Chop = prefab.Damage.Chop;
                if (existing.Damage.Pickaxe == null) existing.Damage.Pickaxe = prefab.Damage.Pickaxe;
                if (existing.Damage.Fire == null) existing.Damage.Fire = prefab.Damage.Fire;
                if (existing.Damage.Poison == null) existing.Damage.Poison = prefab.Damage.Poison;
                if (existing.Damage.Frost == null) existing.Damage.Frost = prefab.Damage.Frost;
                if (existing.Damage.Lightning == null) existing.Damage.Lightning = prefab.Damage.Lightning;
                if (existing.Damage.Spirit == null) existing.Damage.Spirit = prefab.Damage.Spirit;
            }

            // Merge other stats
            if (existing.Knockback == null) existing.Knockback = prefab.Knockback;
            // The same rule holds for the scalar stats: any value present in YAML, zero included,
            // is kept, and only null fields take the prefab's value.
            if (existing.BackstabBonus == null) existing.BackstabBonus = prefab.BackstabBonus;
            if (existing.AttackStamina == null) existing.AttackStamina = prefab.AttackStamina;
            if (existing.ToolTier == null) existing.ToolTier = prefab.ToolTier;
            if (existing.DamageMultiplier == null) existing.DamageMultiplier = prefab.DamageMultiplier;
            if (existing.ForceMultiplier == null) existing.ForceMultiplier = prefab.ForceMultiplier;
            if (existing.StaggerMultiplier == null) existing.StaggerMultiplier = prefab.StaggerMultiplier;
            // AttackStatusEffect holds the effect's name, so a stored name is kept even when the
            // prefab uses another effect.
            if (existing.AttackStatusEffect == null) existing.AttackStatusEffect = prefab.AttackStatusEffect;
            if (existing.AttackStatusEffectChance == null) existing.AttackStatusEffectChance = prefab.AttackStatusEffectChance;
            if (existing.AttackRange == null) existing.AttackRange = prefab.AttackRange;
            if (existing.AttackAngle == null) existing.AttackAngle = prefab.AttackAngle;
            if (existing.AttackHeight == null) existing.AttackHeight = prefab.AttackHeight;
            if (existing.AttackRayWidth == null) existing.AttackRayWidth = prefab.AttackRayWidth;
            if (existing.AIAttackRange == null) existing.AIAttackRange = prefab.AIAttackRange;
            if (existing.AIAttackRangeMin == null) existing.AIAttackRangeMin = prefab.AIAttackRangeMin;
            if (existing.AIAttackInterval == null) existing.AIAttackInterval = prefab.AIAttackInterval;
            if (existing.AIAttackMaxAngle == null) existing.AIAttackMaxAngle = prefab.AIAttackMaxAngle;
            if (existing.SpeedFactor == null) existing.SpeedFactor = prefab.SpeedFactor;
        }

    }
}
