/*
 * Checks that an entry edited in Attacks.yml reaches the matching item. The test registers a
 * Burning status effect and writes two entries. It then runs reload, save and reload again inside
 * the edit scope. One value is checked through the config lookup; every other edited value is
 * checked on the left swipe prefab's shared item data and its Attack.
 */
using UnityEngine;
using Xunit;

public class AttackYamlTests
{
    [Fact]
    public void EditedAttack_ReachesAttackItemSharedDataAndAttack()
    {
        TestGame.EnsureStarted();
        // Added before the reload so that attack_status_effect: Burning has something to resolve
        // to. GetStatusEffect matches by the stable hash of the name, and Assert.Same below
        // requires this very object.
        StatusEffect burning = new() { name = "Burning" };
        ObjectDB.instance.m_StatusEffects.Add(burning);
        using (TestGame.EditYaml("Attacks.yml", """
            lotrs_goblin_melee_swipe_left:
              damage:
                slash: 25
                blunt: 5
                spirit: 1
              knockback: 40
              backstab_bonus: 3
              attack_stamina: 12
              damage_multiplier: 1.5
              force_multiplier: 2
              stagger_multiplier: 0.5
              attack_status_effect: Burning
              attack_status_effect_chance: 0.25
              attack_range: 2.5
              attack_angle: 60
              attack_height: 1.2
              attack_ray_width: 0.3
              ai_attack_range: 3
              ai_attack_range_min: 0.5
              ai_attack_interval: 4
              ai_attack_max_angle: 15
              speed_factor: 0.8
              tool_tier: 2
            lotrs_goblin_melee_swipe_right:
              damage:
                fire: 7
            """))
        {
            // The save sits between two reloads, so the values asserted below are the ones present
            // after a save and a second load, not only after the first.
            LoTRStuff.YAML.Attack.ReloadAndApply();
            LoTRStuff.YAML.Attack.SaveConfig();
            LoTRStuff.YAML.Attack.ReloadAndApply();
        }
        // The right swipe sets only fire damage and is checked through GetConfig; the left swipe
        // is checked on the item itself.
        Assert.Equal(7f, LoTRStuff.YAML.Attack.GetConfig("lotrs_goblin_melee_swipe_right").Damage.Fire);

        ItemDrop.ItemData.SharedData shared = ObjectDB.instance.GetItemPrefab("lotrs_goblin_melee_swipe_left").GetComponent<ItemDrop>().m_itemData.m_shared;
        Assert.Equal((25f, 5f, 1f), (shared.m_damages.m_slash, shared.m_damages.m_blunt, shared.m_damages.m_spirit));
        Assert.Equal((40f, 3f, 2), (shared.m_attackForce, shared.m_backstabBonus, shared.m_toolTier));
        Assert.Same(burning, shared.m_attackStatusEffect);
        Assert.Equal(0.25f, shared.m_attackStatusEffectChance);
        Assert.Equal((3f, 0.5f, 4f, 15f), (shared.m_aiAttackRange, shared.m_aiAttackRangeMin, shared.m_aiAttackInterval, shared.m_aiAttackMaxAngle));
        // global:: names the game's Attack class held in m_attack, as distinct from
        // LoTRStuff.YAML.Attack used above.
        global::Attack attack = shared.m_attack;
        Assert.Equal((12f, 1.5f, 2f, 0.5f), (attack.m_attackStamina, attack.m_damageMultiplier, attack.m_forceMultiplier, attack.m_staggerMultiplier));
        Assert.Equal((2.5f, 60f, 1.2f, 0.3f, 0.8f), (attack.m_attackRange, attack.m_attackAngle, attack.m_attackHeight, attack.m_attackRayWidth, attack.m_speedFactor));
    }
}
