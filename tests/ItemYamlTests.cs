/*
 * Checks that edits to Items.yml reach item prefabs, instances spawned earlier, recipes and
 * creature drop tables. It also checks that saving writes decimals culture-invariantly and that
 * resistance names are parsed case-insensitively. Edits are applied with ReloadAndApply inside an
 * EditYaml scope, and most asserts run after that scope ends, so the applied values must stay on
 * the game objects.
 */
using System.Globalization;
using System.Linq;
using LoTRStuff;
using UnityEngine;
using Xunit;

public class ItemYamlTests
{
    private static ItemDrop.ItemData.SharedData Shared(GameObject go) => go.GetComponent<ItemDrop>().m_itemData.m_shared;

    [Fact]
    public void EditedItems_ReachPrefabsInstancesRecipeAndDrops()
    {
        TestGame.EnsureStarted();
        GameObject head = ObjectDB.instance.GetItemPrefab("lotrs_goblin_head");
        // The instance is created before the edit so the test can show that existing copies are
        // updated too.
        GameObject placed = (GameObject)Object.Instantiate(head);
        using (TestGame.EditYaml("Items.yml", """
            lotrs_goblin_head:
              item_type: Weapon
              weight: 3.5
              max_stack_size: 20
              value: 7
              durability: 250
              armor: 4
              block_armor: 12
              food_health: 30
              damage_slash: 15.5
              damage_slash_per_level: 2
              attack_stamina: 9
              aoe_radius: 6
              fire_resistance: Resistant
              crafting_station: Workbench
              station_level: 2
              required_items:
                Wood: 5
              required_upgrade_items:
                Tar: 2
              craft_amount: 3
              require_one_ingredient: true
              quality_multiplier: 2.5
              drops:
                lotrs_goblin_melee: 0.5
            Wood:
              weight: 0.5
            """))
        {
            LoTRStuffPlugin.ItemYaml.ReloadAndApply();
            // Saving under de-DE, where the decimal separator is a comma, must still write "15.5",
            // "2.5" and "0.5". The culture is restored before the assert so a failure cannot leak
            // it into other tests.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            LoTRStuffPlugin.ItemYaml.SaveConfig();
            CultureInfo.CurrentCulture = culture;
            string Written(string key) => TestGame.YamlValue("Items.yml", "lotrs_goblin_head", key);
            Assert.Equal(("15.5", "2.5", "0.5"), (Written("damage_slash"), Written("quality_multiplier"), Written("lotrs_goblin_melee")));
        }

        // The prefab and the earlier instance must both carry every edited field. Note that
        // block_armor maps to m_blockPower and food_health to m_food.
        foreach (ItemDrop.ItemData.SharedData shared in new[] { Shared(head), Shared(placed) })
        {
            Assert.Equal(3.5f, shared.m_weight);
            Assert.Equal(20, shared.m_maxStackSize);
            Assert.Equal(7, shared.m_value);
            Assert.Equal(250f, shared.m_maxDurability);
            Assert.Equal(4f, shared.m_armor);
            Assert.Equal(12f, shared.m_blockPower);
            Assert.Equal(30f, shared.m_food);
            Assert.Equal(15.5f, shared.m_damages.m_slash);
            Assert.Equal(2f, shared.m_damagesPerLevel.m_slash);
            Assert.Equal(9f, shared.m_attack.m_attackStamina);
            Assert.Contains(shared.m_damageModifiers, m => m.m_type == HitData.DamageType.Fire && m.m_modifier == HitData.DamageModifier.Resistant);
        }
        // The instance keeps its own SharedData object, so the values reached it by being applied
        // to each object, not through a shared reference.
        Assert.NotSame(Shared(head), Shared(placed));
        // aoe_radius is read back through GetConfig rather than from an item field.
        Assert.Equal(6f, LoTRStuffPlugin.ItemYaml.GetConfig("lotrs_goblin_head").AOERadius);
        // A non-plugin item listed in the same file is edited as well.
        Assert.Equal(0.5f, Shared(ObjectDB.instance.GetItemPrefab("Wood")).m_weight);

        Recipe recipe = ObjectDB.instance.m_recipes.Single(r => r.m_item == head.GetComponent<ItemDrop>());
        Assert.True(recipe.m_enabled);
        // The station name Workbench resolves to the piece_workbench prefab.
        Assert.Equal("piece_workbench", recipe.m_craftingStation.name);
        Assert.Equal(2, recipe.m_minStationLevel);
        Assert.Equal(3, recipe.m_amount);
        Assert.True(recipe.m_requireOnlyOneIngredient);
        Assert.Equal(2.5f, recipe.m_qualityResultAmountMultiplier);
        // required_items become base amounts and required_upgrade_items become per-level amounts.
        // For example, Wood: 5 becomes (Wood,5,0) and Tar: 2 becomes (Tar,0,2).
        Assert.Equal(new[] { ("Wood", 5, 0), ("Tar", 0, 2) }, recipe.m_resources.Select(r => (r.m_resItem.name, r.m_amount, r.m_amountPerLevel)));

        // Each drops key names a creature prefab and its value is the chance, added with a minimum
        // and maximum amount of 1.
        CharacterDrop.Drop drop = ZNetScene.instance.GetPrefab("lotrs_goblin_melee").GetComponent<CharacterDrop>().m_drops.Single(d => d.m_prefab == head);
        Assert.Equal(0.5f, drop.m_chance);
        Assert.Equal((1, 1), (drop.m_amountMin, drop.m_amountMax));
    }

    [Fact]
    public void Resistances_IgnoreCase_NormalRemovesTheModifier_UnknownNamesChangeNothing()
    {
        TestGame.EnsureStarted();
        GameObject orc = ObjectDB.instance.GetItemPrefab("lotrs_orc_head");
        HitData.DamageModifier? Modifier(HitData.DamageType type) =>
            Shared(orc).m_damageModifiers.Where(m => m.m_type == type).Select(m => (HitData.DamageModifier?)m.m_modifier).SingleOrDefault();

        // The lower-case "veryresistant" must parse to VeryResistant.
        using (TestGame.EditYaml("Items.yml", "lotrs_orc_head:\n  frost_resistance: veryresistant\n  poison_resistance: Weak\n"))
            LoTRStuffPlugin.ItemYaml.ReloadAndApply();
        Assert.Equal(HitData.DamageModifier.VeryResistant, Modifier(HitData.DamageType.Frost));

        // Normal removes the Frost and Blunt modifiers entirely. The unknown "Sturdy" leaves
        // Poison at Weak from the previous load.
        using (TestGame.EditYaml("Items.yml", "lotrs_orc_head:\n  frost_resistance: Normal\n  poison_resistance: Sturdy\n  blunt_resistance: Normal\n"))
            LoTRStuffPlugin.ItemYaml.ReloadAndApply();
        Assert.Null(Modifier(HitData.DamageType.Frost));
        Assert.Null(Modifier(HitData.DamageType.Blunt));
        Assert.Equal(HitData.DamageModifier.Weak, Modifier(HitData.DamageType.Poison));
    }
}
