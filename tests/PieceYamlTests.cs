/*
 * Checks that edits to Pieces.yml reach piece prefabs, pieces placed earlier, the build tables of
 * tools, crafting stations, station extensions and categories. Tool tables are reached through
 * each tool item's m_buildPieces. Categories are checked after a Hud has been created and ObjectDB
 * woken inside the edit scope. The second test covers removing a piece from all tools, and shows
 * that a non-server reload ignores the local file.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PieceYamlTests
{
    private static GameObject Prefab(string name) => ZNetScene.instance.GetPrefab(name);
    private static PieceTable Tool(string name) => ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;

    [Fact]
    public void EditedPieces_ReachPrefabsPlacedPiecesToolsAndCategories_OnHudAwake()
    {
        TestGame.EnsureStarted();
        Player.m_localPlayer ??= new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer.m_buildPieces = Tool("Hammer");
        // The instance is placed before the edit and is checked later to share the prefab's
        // resource array.
        GameObject placedCooler = (GameObject)Object.Instantiate(Prefab("forge_cooler"));
        using (TestGame.EditYaml("Pieces.yml", """
            piece_workbench:
              name: Great Bench
              description: A bench
              comfort: 2
              health: 1500
              material_type: Stone
              no_roof_wear: true
              min_tool_tier: 2
              damage_modifiers:
                Fire: Immune
              crafting_station: Forge
              required_items:
                Wood: 10
                Tar: 1
              tools: Hammer, Cultivator
              category: Furniture
            forge:
              crafting_station: Custom
              custom_crafting_station: piece_workbench
            forge_cooler:
              crafting_station: None
              required_items:
                Wood: 2
              extends_station: Workbench
              max_station_distance: 12
              category: Custom
              custom_category: LoTR
            """))
        {
            new GameObject("Hud").AddComponent<Hud>();
            TestGame.AwakeObjectDB();
            // The fire modifier is reset to Normal just before the reload, so the Immune assert
            // proves the reload set it.
            Prefab("piece_workbench").GetComponent<WearNTear>().m_damages.m_fire = HitData.DamageModifier.Normal;
            LoTRStuff.YAML.Piece.ReloadAndApply();
        }

        Piece bench = Prefab("piece_workbench").GetComponent<Piece>();
        Assert.Equal(("Great Bench", "A bench", 2), (bench.m_name, bench.m_description, bench.m_comfort));
        WearNTear wear = bench.GetComponent<WearNTear>();
        Assert.Equal((1500f, WearNTear.MaterialType.Stone, true, 2), (wear.m_health, wear.m_materialType, wear.m_noRoofWear, wear.m_minToolTier));
        Assert.Equal(HitData.DamageModifier.Immune, wear.m_damages.m_fire);
        // crafting_station: Forge points the bench at the forge prefab's CraftingStation.
        Assert.Same(Prefab("forge").GetComponent<CraftingStation>(), bench.m_craftingStation);
        Assert.Equal(new[] { ("Wood", 10), ("Tar", 1) }, bench.m_resources.Select(r => (r.m_resItem.name, r.m_amount)));
        Assert.Equal(Piece.PieceCategory.Furniture, bench.m_category);
        // The listed tools gain the piece, and a tool not listed must not.
        Assert.Contains(bench.gameObject, Tool("Hammer").m_pieces);
        Assert.Contains(bench.gameObject, Tool("Cultivator").m_pieces);
        Assert.DoesNotContain(bench.gameObject, Tool("Hoe").m_pieces);

        // Custom with custom_crafting_station makes the forge use the bench's CraftingStation.
        Assert.Same(bench.GetComponent<CraftingStation>(), Prefab("forge").GetComponent<Piece>().m_craftingStation);

        Piece cooler = Prefab("forge_cooler").GetComponent<Piece>();
        // None clears the station, and required_items replaces the resource list.
        Assert.Null(cooler.m_craftingStation);
        Assert.Equal(("Wood", 2), (cooler.m_resources.Single().m_resItem.name, cooler.m_resources.Single().m_amount));
        Assert.Same(cooler.m_resources, placedCooler.GetComponent<Piece>().m_resources);
        // extends_station resolves to the workbench's station, and max_station_distance 12 is
        // copied onto the extension.
        StationExtension extension = cooler.GetComponent<StationExtension>();
        Assert.Same(bench.GetComponent<CraftingStation>(), extension.m_craftingStation);
        Assert.Equal(12f, extension.m_maxStationDistance);
        // A custom category name maps to the category registered for it, and the Hud gets a tab
        // with that name.
        Assert.Equal(PieceManager.PiecePrefabManager.GetCategory("LoTR"), cooler.m_category);
        Assert.Contains(Hud.instance.m_pieceCategoryTabs, tab => tab.name == "LoTR");
    }

    [Fact]
    public void ToolsNone_TakesThePieceOutOfEveryTool_AndAClientIgnoresItsOwnFile()
    {
        TestGame.EnsureStarted();
        GameObject forge = Prefab("forge");
        using (TestGame.EditYaml("Pieces.yml", "forge:\n  tools: Hammer, Hoe, Cultivator\n"))
            LoTRStuff.YAML.Piece.ReloadAndApply();
        Assert.All(new[] { "Hammer", "Hoe", "Cultivator" }, tool => Assert.Contains(forge, Tool(tool).m_pieces));

        using (TestGame.EditYaml("Pieces.yml", "forge:\n  tools: None\n"))
            LoTRStuff.YAML.Piece.ReloadAndApply();
        Assert.All(new[] { "Hammer", "Hoe", "Cultivator" }, tool => Assert.DoesNotContain(forge, Tool(tool).m_pieces));

        // The server flag is restored in finally so a throwing reload cannot leave the shared game
        // in client mode.
        ZNet.instance.m_isServer = false;
        try
        {
            using (TestGame.EditYaml("Pieces.yml", "forge:\n  description: From the client's file\n  tools: Hammer\n"))
                LoTRStuff.YAML.Piece.ReloadAndApply();
        }
        finally
        {
            ZNet.instance.m_isServer = true;
        }
        // The client reload changed neither the description nor the Hammer table.
        Assert.NotEqual("From the client's file", forge.GetComponent<Piece>().m_description);
        Assert.DoesNotContain(forge, Tool("Hammer").m_pieces);
        // Reloads from the file as it is now, so the tool tables are reset before other tests run.
        LoTRStuff.YAML.Piece.ReloadAndApply();
    }
}
