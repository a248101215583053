/*
 * Covers three reload paths. Waking ObjectDB writes back missing values and entries to the YAML
 * files. The first player spawn reloads every file, and success messages are held back at first.
 * Saving a YAML or cfg file triggers a reload, and repeat events within one second are dropped.
 * The tests call ReloadAndApply again after their edit scopes so that the restored files are
 * applied before other tests.
 */
using System.IO;
using LoTRStuff;
using Xunit;

public class ReloadTests
{
    [Fact]
    public void ObjectDBAwake_FillsMissingValuesKeepsSetValuesAndAddsMissingEntries()
    {
        TestGame.EnsureStarted();
        using (TestGame.EditYaml("Items.yml", "lotrs_orc_head:\n  value: 33\n"))
        using (TestGame.EditYaml("Attacks.yml", "lotrs_gollum_jump:\n  knockback: 77\n"))
        using (TestGame.EditYaml("Creatures.yml", "lotrs_dwarf:\n  run_speed: 44\n"))
        {
            LoTRStuffPlugin.ItemYaml.ReloadAndApply();
            LoTRStuff.YAML.Attack.ReloadAndApply();
            LoTRStuff.YAML.Creature.ReloadAndApply();

            // Waking ObjectDB fills in the edited files while the edit scopes are still open.
            TestGame.AwakeObjectDB();

            // A value set by hand stays as written, while a missing field is filled from the
            // prefab using invariant formatting.
            Assert.Equal("33", TestGame.YamlValue("Items.yml", "lotrs_orc_head", "value"));
            Assert.Equal(ObjectDB.instance.GetItemPrefab("lotrs_orc_head").GetComponent<ItemDrop>().m_itemData.m_shared.m_weight.ToString(System.Globalization.CultureInfo.InvariantCulture), TestGame.YamlValue("Items.yml", "lotrs_orc_head", "weight"));
            // Entries left out of the edited files are added back with their current values, such
            // as 1, 0 and false here.
            Assert.Equal("1", TestGame.YamlValue("Items.yml", "lotrs_uruk_head", "max_stack_size"));
            Assert.Equal("77", TestGame.YamlValue("Attacks.yml", "lotrs_gollum_jump", "knockback"));
            Assert.Equal("1", TestGame.YamlValue("Attacks.yml", "lotrs_gollum_jump", "damage_multiplier"));
            Assert.Equal("0", TestGame.YamlValue("Attacks.yml", "lotrs_throw_poop", "knockback"));
            Assert.Equal("44", TestGame.YamlValue("Creatures.yml", "lotrs_dwarf", "run_speed"));
            Assert.Equal("false", TestGame.YamlValue("Creatures.yml", "lotrs_dwarf", "can_spawn"));
            Assert.NotNull(TestGame.YamlValue("Creatures.yml", "lotrs_elf", "health"));
        }
        LoTRStuff.YAML.Attack.ReloadAndApply();
        LoTRStuff.YAML.Creature.ReloadAndApply();
    }
}

public class FirstSpawnTests
{
    private static ItemDrop.ItemData.SharedData Shared(string name) => ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData.m_shared;

    [Fact]
    public void FirstSpawn_ReloadsAllFiles_LaterRespawnDoesNot_MessagesAfterFiveSeconds()
    {
        TestGame.EnsureStarted();
        // The first-spawn flag must still be set, or the spawn below would not take the reload
        // path.
        Assert.True(Game.instance.m_firstSpawn);
        using (TestGame.EditYaml("Items.yml", "lotrs_gollum_head:\n  weight: 9\n"))
        using (TestGame.EditYaml("Attacks.yml", "lotrs_gollum_swipe_left:\n  knockback: 5\n"))
        using (TestGame.EditYaml("Creatures.yml", "lotrs_hobbit:\n  walk_speed: 3\n"))
        using (TestGame.EditYaml("Pieces.yml", "piece_workbench:\n  description: A bench\n"))
        {
            int mark = TestGame.LogMark();
            // One spawn applies all four edited files to their prefabs.
            Host.SpawnPlayer();

            Assert.Equal(9f, Shared("lotrs_gollum_head").m_weight);
            Assert.Equal(5f, Shared("lotrs_gollum_swipe_left").m_attackForce);
            Assert.Equal(3f, ZNetScene.instance.GetPrefab("lotrs_hobbit").GetComponent<Character>().m_walkSpeed);
            Assert.Equal("A bench", ZNetScene.instance.GetPrefab("piece_workbench").GetComponent<Piece>().m_description);

            // After 45 frames a reload still logs no success message. After 10 more frames, each
            // file's reload logs one, so the message delay ends between those two points.
            Host.RunFrames(45);
            LoTRStuffPlugin.ItemYaml.ReloadAndApply();
            Assert.DoesNotContain("reloaded successfully", TestGame.LogSince(mark));

            Host.RunFrames(10);
            LoTRStuffPlugin.ItemYaml.ReloadAndApply();
            LoTRStuff.YAML.Attack.ReloadAndApply();
            LoTRStuff.YAML.Creature.ReloadAndApply();
            LoTRStuff.YAML.Piece.ReloadAndApply();
            string log = TestGame.LogSince(mark);
            foreach (string file in new[] { "Items", "Attacks", "Creatures", "Pieces" })
                Assert.Contains($"[{file}.yml] ✔ Config reloaded successfully", log);

            // Respawning after the first spawn must not reload, so the new weight of 11 is ignored
            // and 9 stays.
            File.WriteAllText(TestGame.YamlPath("Items.yml"), "lotrs_gollum_head:\n  weight: 11\n");
            Game.instance.RequestRespawn(0f);
            Assert.Equal(9f, Shared("lotrs_gollum_head").m_weight);
        }
        LoTRStuff.YAML.Attack.ReloadAndApply();
        LoTRStuff.YAML.Creature.ReloadAndApply();
        LoTRStuff.YAML.Piece.ReloadAndApply();
    }
}

public class WatcherTests
{
    [Fact]
    public void SavingYamlOrCfg_ReloadsIt_EventsWithinOneSecondDropped()
    {
        TestGame.EnsureStarted();
        // The sleeps and frames let events from earlier writes age past the one-second window
        // before this test writes.
        for (int i = 0; i < 2; i++)
        {
            System.Threading.Thread.Sleep(600);
            Host.RunFrames(1);
        }
        System.Threading.Thread.Sleep(1100);
        ItemDrop.ItemData.SharedData uruk = ObjectDB.instance.GetItemPrefab("lotrs_uruk_head").GetComponent<ItemDrop>().m_itemData.m_shared;

        using (TestGame.EditYaml("Items.yml", "lotrs_uruk_head:\n  weight: 6.5\n"))
        {
            Assert.True(TestGame.RunFramesUntil(() => uruk.m_weight == 6.5f));
            // A second write within one second of the first is dropped, so 7.5 never applies over
            // 10 frames.
            File.WriteAllText(TestGame.YamlPath("Items.yml"), "lotrs_uruk_head:\n  weight: 7.5\n");
            Assert.False(TestGame.RunFramesUntil(() => uruk.m_weight == 7.5f, 10));
            // Once a full second has passed, the next write is picked up again.
            System.Threading.Thread.Sleep(1000);
            File.WriteAllText(TestGame.YamlPath("Items.yml"), "lotrs_uruk_head:\n  weight: 8.5\n");
            Assert.True(TestGame.RunFramesUntil(() => uruk.m_weight == 8.5f));
        }

        // The lock entry is private, so its live value is read through reflection to see cfg
        // reloads.
        var lockEntry = (BepInEx.Configuration.ConfigEntry<bool>)typeof(LoTRStuffPlugin)
            .GetField("_serverConfigLocked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        string cfgPath = Path.Combine(TestGame.ConfigFolder, "WelriDor.LoTRStuff.cfg");
        string cfg = File.ReadAllText(cfgPath);
        // Turning the lock off in the file must turn the entry off. After waiting out the window,
        // restoring the original text turns it back on.
        File.WriteAllText(cfgPath, cfg.Replace("01 - Lock Configuration = true", "01 - Lock Configuration = false"));
        Assert.True(TestGame.RunFramesUntil(() => !lockEntry.Value));
        System.Threading.Thread.Sleep(1100);
        File.WriteAllText(cfgPath, cfg);
        Assert.True(TestGame.RunFramesUntil(() => lockEntry.Value));
    }
}
