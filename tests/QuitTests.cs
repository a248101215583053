/*
 * Orders test collections so that the quit test runs last, then checks what quitting does to the
 * config file and the file watchers.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("QuitLastOrderer", "LoTRStuff.Tests")]

/// <summary>Runs the quit test after every other one: quitting takes the plugin away.</summary>
public class QuitLastOrderer : ITestCollectionOrderer
{
    /// <summary>
    /// Sort key 1 for "Quit" and 0 for all others. OrderBy is stable, so the other collections keep
    /// their relative order.
    /// </summary>
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
        testCollections.OrderBy(c => c.DisplayName == "Quit" ? 1 : 0);
}

[Collection("Quit")]
public class QuitTests
{
    [Fact]
    public void Quit_SavesTheConfig_AndStopsBothWatchers()
    {
        TestGame.EnsureStarted();
        string cfgPath = Path.Combine(TestGame.ConfigFolder, "WelriDor.LoTRStuff.cfg");
        // The cfg file is deleted so that its presence after Host.Quit proves quitting rewrote it.
        File.Delete(cfgPath);
        ItemDrop.ItemData.SharedData gollum = ObjectDB.instance.GetItemPrefab("lotrs_gollum_head").GetComponent<ItemDrop>().m_itemData.m_shared;
        // Waiting past one second keeps these writes outside the watchers' window for dropping
        // repeated events, so only the quit itself can stop a reload.
        System.Threading.Thread.Sleep(1100);

        Host.Quit();

        Assert.Contains("01 - Lock Configuration = true", File.ReadAllText(cfgPath));
        System.Threading.Thread.Sleep(300);
        Host.RunFrames(1);
        System.Threading.Thread.Sleep(1100);
        File.WriteAllText(TestGame.YamlPath("Items.yml"), "lotrs_gollum_head:\n  weight: 123\n");
        File.WriteAllText(cfgPath, "[01 - General]\n01 - Lock Configuration = false\n");
        // A changed weight and a changed lock value would both be reloaded by live watchers.
        // Neither applies within 30 frames, and the cfg stays exactly as written.
        Assert.False(TestGame.RunFramesUntil(() => gollum.m_weight == 123f, 30));
        Assert.Equal("[01 - General]\n01 - Lock Configuration = false\n", File.ReadAllText(cfgPath));
    }
}
