/*
 * Checks how the item and attack YAML loaders handle bad input. A file that fails to parse is left
 * unchanged on disk, and the error is logged with its line. Words where numbers belong read as
 * null, while comma decimals parse. Entries for prefabs that ObjectDB lacks are skipped without
 * blocking later entries, and an empty file keeps the settings already in memory. EditYaml's using
 * blocks put each file back, but the loaders are not reloaded by that, so some tests reload
 * explicitly.
 */
using System.IO;
using LoTRStuff;
using Xunit;

public class YamlErrorTests
{
    private static ItemDrop.ItemData.SharedData Shared(string name) => ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData.m_shared;

    [Fact]
    public void UnparseableFile_IsLeftAsItIs_AndLoggedWithItsLine()
    {
        TestGame.EnsureStarted();
        // The unclosed flow sequence on the last line makes the whole file fail to parse.
        const string broken = "lotrs_orc_head:\n  weight: 2\n  drops: [1, 2\n";
        using (TestGame.EditYaml("Items.yml", broken))
        using (TestGame.EditYaml("Attacks.yml", broken))
        {
            int mark = TestGame.LogMark();
            // FinalizeAndSave on a broken file must not overwrite it with defaults.
            LoTRStuffPlugin.ItemYaml.FinalizeAndSave();
            LoTRStuff.YAML.Attack.FinalizeAndSave();

            Assert.Equal(broken, File.ReadAllText(TestGame.YamlPath("Items.yml")));
            Assert.Equal(broken, File.ReadAllText(TestGame.YamlPath("Attacks.yml")));
            string log = TestGame.LogSince(mark);
            Assert.Matches(@"\[Items.yml\] Location: Line \d+", log);
            Assert.Matches(@"\[Attack.yml\] Location: Line \d+", log);
        }
    }

    [Fact]
    public void UnparseableNumbers_ReadAsNull_CommaDecimalsAccepted()
    {
        TestGame.EnsureStarted();
        float weight = Shared("lotrs_orc_head").m_weight;
        // "2,5" becomes 2.5. "7,9" becomes 7 in the int stack size, so the fraction is dropped
        // rather than rounded. "heavy" and "lots" become null.
        using (TestGame.EditYaml("Items.yml", "lotrs_orc_head:\n  weight: heavy\n  armor: 2,5\n  max_stack_size: 7,9\n  value: lots\n"))
        {
            LoTRStuffPlugin.ItemYaml.ReloadAndApply();
        }
        // The file has been put back by now, but the config still holds what was loaded inside the
        // block.
        var config = LoTRStuffPlugin.ItemYaml.GetConfig("lotrs_orc_head");
        Assert.Null(config.Weight);
        Assert.Null(config.Value);
        Assert.Equal(2.5f, Shared("lotrs_orc_head").m_armor);
        Assert.Equal(7, Shared("lotrs_orc_head").m_maxStackSize);
        // A null weight leaves the prefab's earlier weight in place.
        Assert.Equal(weight, Shared("lotrs_orc_head").m_weight);
    }

    [Fact]
    public void EntryForAPrefabObjectDBLacks_IsSkipped()
    {
        TestGame.EnsureStarted();
        // The unknown first entry must not stop lotrs_orc_head, listed after it, from being
        // applied.
        using (TestGame.EditYaml("Items.yml", "no_such_item:\n  weight: 2\nlotrs_orc_head:\n  weight: 4\n"))
        using (TestGame.EditYaml("Attacks.yml", "no_such_attack:\n  knockback: 2\nlotrs_gollum_jump:\n  knockback: 4\n"))
        {
            LoTRStuffPlugin.ItemYaml.ReloadAndApply();
            LoTRStuff.YAML.Attack.ReloadAndApply();
            Assert.Equal(4f, Shared("lotrs_orc_head").m_weight);
            Assert.Equal(4f, Shared("lotrs_gollum_jump").m_attackForce);
        }
        // Reloads the restored Attacks.yml so later tests see its normal attack stats.
        LoTRStuff.YAML.Attack.ReloadAndApply();
    }

    [Fact]
    public void EmptyFile_KeepsTheSettingsInMemory()
    {
        TestGame.EnsureStarted();
        using (TestGame.EditYaml("Items.yml", "lotrs_orc_head:\n  weight: 5\n"))
            LoTRStuffPlugin.ItemYaml.ReloadAndApply();
        using (TestGame.EditYaml("Items.yml", ""))
        using (TestGame.EditYaml("Attacks.yml", ""))
        {
            // Reloading an empty file keeps the weight of 5 loaded above, and keeps the attack
            // stats.
            LoTRStuffPlugin.ItemYaml.ReloadAndApply();
            LoTRStuff.YAML.Attack.ReloadAndApply();
            Assert.Equal(5f, LoTRStuffPlugin.ItemYaml.GetConfig("lotrs_orc_head").Weight);
            Assert.NotNull(LoTRStuff.YAML.Attack.GetStats("lotrs_gollum_jump"));
        }
    }
}
