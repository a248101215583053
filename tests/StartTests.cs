/*
 * Checks what plugin start writes. The cfg must hold the general section with the lock entry set
 * to true. Items.yml must list the four plugin items in order, Attacks.yml 11 entries and
 * Creatures.yml 8. Pieces.yml must have its header on the second line and no plugin-prefixed
 * entries. The start log must contain neither "Exception" nor "Error".
 */
using System.IO;
using System.Linq;
using Xunit;

public class StartTests
{
    [Fact]
    public void Awake_WritesConfigAndEveryYamlFile()
    {
        TestGame.EnsureStarted();

        string cfg = File.ReadAllText(Path.Combine(TestGame.ConfigFolder, "WelriDor.LoTRStuff.cfg"));
        Assert.Contains("[01 - General]", cfg);
        Assert.Contains("## Whether to enable or disable if the configuration is locked in which only server admins can change [Synced with Server]", cfg);
        Assert.Contains("01 - Lock Configuration = true", cfg);

        // Counts only lines starting with "lotrs_", which are the top-level keys of plugin
        // entries, so indented fields and other keys are not counted.
        string[] EntriesOf(string file) => File.ReadAllLines(TestGame.YamlPath(file)).Where(l => l.StartsWith("lotrs_")).ToArray();
        Assert.Equal(new[] { "lotrs_goblin_head:", "lotrs_orc_head:", "lotrs_uruk_head:", "lotrs_gollum_head:" }, EntriesOf("Items.yml"));
        Assert.Equal(11, EntriesOf("Attacks.yml").Length);
        Assert.Contains("lotrs_throw_poop:", EntriesOf("Attacks.yml"));
        Assert.Equal(8, EntriesOf("Creatures.yml").Length);
        Assert.Contains("lotrs_gollum:", EntriesOf("Creatures.yml"));
        Assert.StartsWith("# LoTRStuff - Piece Configuration", File.ReadAllLines(TestGame.YamlPath("Pieces.yml"))[1]);
        Assert.Empty(EntriesOf("Pieces.yml"));
        Assert.DoesNotContain("Exception", TestGame.StartLog);
        Assert.DoesNotContain("Error", TestGame.StartLog);
    }
}
