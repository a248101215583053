/*
 * Checks that the four YAML settings files travel through the plugin's ServerSync custom values
 * and reach the game's prefabs. As server, reloading the files publishes their text into the
 * synced values and applies it. With the server flag cleared, edits to local files are ignored on
 * reload, while a value set on a synced value is applied and also written to disk. A second test
 * checks the description suffixes on config entries and which entries the ConfigSync tracks. Every
 * test shares one started game, so the first restores the server flag and the file texts in a
 * finally block.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using LoTRStuff;
using ServerSync;
using UnityEngine;
using Xunit;

public class SyncTests
{
    /// <summary>
    /// Reads the plugin's private static ConfigSync field by reflection; if the field is renamed,
    /// GetField returns null and the class fails to initialise.
    /// </summary>
    private static readonly ConfigSync Sync = (ConfigSync)typeof(LoTRStuffPlugin).GetField("ConfigSync", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    /// <summary>
    /// Single throws when no string value, or more than one, carries the identifier, so a change in
    /// registration fails the test at once.
    /// </summary>
    private static CustomSyncedValue<string> Synced(string identifier) =>
        Sync.allCustomValues.OfType<CustomSyncedValue<string>>().Single(v => v.Identifier == identifier);

    /// <summary>
    /// Each text sets one field on one prefab to 42; the later Replace calls to 43 and 44 work
    /// because "42" appears in each text only as that value.
    /// </summary>
    private static readonly (string File, string Identifier, string Yaml)[] Files =
    {
        ("Items.yml", "ItemsConfigYaml", "lotrs_goblin_head:\n  weight: 42\n"),
        ("Attacks.yml", "AttackConfigYaml", "lotrs_gollum_jump:\n  knockback: 42\n"),
        ("Creatures.yml", "CreatureConfigYaml", "lotrs_uruk:\n  walk_speed: 42\n"),
        ("Pieces.yml", "PieceConfigYaml", "forge:\n  comfort: 42\n"),
    };

    /// <summary>
    /// These are the live fields the four texts target: item weight, the attack's m_attackForce
    /// (set through knockback), creature walk speed and piece comfort.
    /// </summary>
    private static float[] GameValues() => new[]
    {
        ObjectDB.instance.GetItemPrefab("lotrs_goblin_head").GetComponent<ItemDrop>().m_itemData.m_shared.m_weight,
        ObjectDB.instance.GetItemPrefab("lotrs_gollum_jump").GetComponent<ItemDrop>().m_itemData.m_shared.m_attackForce,
        ZNetScene.instance.GetPrefab("lotrs_uruk").GetComponent<Character>().m_walkSpeed,
        ZNetScene.instance.GetPrefab("forge").GetComponent<Piece>().m_comfort,
    };

    private static void ReloadAll()
    {
        LoTRStuffPlugin.ItemYaml.ReloadAndApply();
        LoTRStuff.YAML.Attack.ReloadAndApply();
        LoTRStuff.YAML.Creature.ReloadAndApply();
        LoTRStuff.YAML.Piece.ReloadAndApply();
    }

    [Fact]
    public void ServerPublishesEachFile_ClientAppliesWhatArrives_ClientReloadsDoNothing()
    {
        TestGame.EnsureStarted();
        var edits = Files.Select(f => TestGame.EditYaml(f.File, f.Yaml)).ToList();
        try
        {
            ReloadAll();
            foreach (var f in Files) Assert.Equal(f.Yaml, Synced(f.Identifier).Value);
            foreach (var f in Files) Assert.Equal(f.Yaml, File.ReadAllText(TestGame.YamlPath(f.File)));
            Assert.All(GameValues(), v => Assert.Equal(42f, v));

            // The plugin now acts as a client, so rewriting the files to 43 and reloading must
            // leave every prefab at 42.
            ZNet.instance.m_isServer = false;
            foreach (var f in Files) File.WriteAllText(TestGame.YamlPath(f.File), f.Yaml.Replace("42", "43"));
            ReloadAll();
            Assert.All(GameValues(), v => Assert.Equal(42f, v));

            // Setting a synced value directly stands in for data arriving from the server; the
            // prefabs must take 44.
            foreach (var f in Files) Synced(f.Identifier).Value = f.Yaml.Replace("42", "44");
            Assert.All(GameValues(), v => Assert.Equal(44f, v));
            foreach (var f in Files)
            {
                string written = File.ReadAllText(TestGame.YamlPath(f.File));
                // The file is rewritten from the received values with a header banner, and 44 (or
                // 44.0) is followed by a space, meaning a trailing comment shares the line.
                Assert.StartsWith("# ========================================", written);
                Assert.Matches(@"\n  \w+: 44(\.0)? ", written);
                // The synced value keeps the received text as it came.
                Assert.Equal(f.Yaml.Replace("42", "44"), Synced(f.Identifier).Value);
            }
        }
        finally
        {
            // The flag is restored first because, as the test shows, client reloads do nothing;
            // the final ReloadAll must run as server to reapply the restored files.
            ZNet.instance.m_isServer = true;
            edits.ForEach(e => e.Dispose());
            ReloadAll();
        }
    }

    [Fact]
    public void ConfigEntries_CarryTheSyncSuffix_AndTheConfigSyncKeepsThemWithTheLock()
    {
        TestGame.EnsureStarted();
        // Three kinds of entry are made: an explicit non-synced one, one through SyncConfig and
        // one through LocalConfig.
        ConfigEntry<int> local = Host.Plugin.config("02 - Test", "Local Value", 3, new ConfigDescription("A local value"), synchronizedSetting: false);
        ConfigEntry<int> synced = LoTRStuff.Registration.Config.SyncConfig("02 - Test", "Synced Value", 4, "A synced value");
        ConfigEntry<int> plain = LoTRStuff.Registration.Config.LocalConfig("02 - Test", "Plain Value", 5, "A plain value");
        Host.Plugin.Config.Save();

        string cfg = File.ReadAllText(Path.Combine(TestGame.ConfigFolder, "WelriDor.LoTRStuff.cfg"));
        Assert.Contains("## A local value [Not Synced with Server]\n", cfg);
        Assert.Contains("## A synced value [Synced with Server]\n", cfg);
        Assert.Contains("## A plain value\n", cfg);
        Assert.Contains("Plain Value = 5", cfg);
        // The non-synced entry is still registered with the ConfigSync, but is flagged as not
        // synchronized.
        Assert.False(Sync.allConfigs.Single(e => e.BaseConfig == local).SynchronizedConfig);
        Assert.True(Sync.allConfigs.Single(e => e.BaseConfig == synced).SynchronizedConfig);
        // LocalConfig entries are not registered with the ConfigSync at all, and their description
        // has no suffix.
        Assert.DoesNotContain(Sync.allConfigs, e => e.BaseConfig == plain);
        Assert.Equal("01 - Lock Configuration", Sync.lockedConfig.BaseConfig.Definition.Key);
    }
}
