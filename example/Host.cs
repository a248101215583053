// The host's part: what BepInEx and the game do around the plugin. It loads the plugin as the
// loader does, then plays the game's start: the main menu, a world with a few vanilla prefabs,
// ZNetScene, ObjectDB and Hud awake, audio and console, and the player's first spawn.
using System;
using System.IO;
using System.Text;
using BepInEx;
using LoTRStuff;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using Object = UnityEngine.Object;

/// <summary>
/// Holds the loaded plugin and the main menu component in static properties for later steps;
/// Program calls StartPlugin, ShowMainMenu, LoadWorld and SpawnPlayer in that order, then runs
/// frames.
/// </summary>
public static class Host
{
    /// <summary>The game's own prefabs, in the asset bundle text format of the engine stand-in.</summary>
    private const string VanillaBundle = """
        vanilla
        Wood ZNetView ItemDrop
        Tar ZNetView ItemDrop
        Hammer ZNetView ItemDrop
        Hoe ZNetView ItemDrop
        Cultivator ZNetView ItemDrop
        piece_workbench ZNetView Piece CraftingStation WearNTear
        forge ZNetView Piece CraftingStation WearNTear
        forge_cooler ZNetView Piece StationExtension WearNTear
        HammerPieceTable PieceTable
        HoePieceTable PieceTable
        CultivatorPieceTable PieceTable
        """;

    public static LoTRStuffPlugin Plugin { get; private set; }
    public static FejdStartup MainMenu { get; private set; }

    public static LoTRStuffPlugin StartPlugin(string gameFolder)
    {
        // Set this before LoadPlugin, because the plugin's base constructor joins this folder with
        // its GUID plus ".cfg". With gameFolder "game", the settings land in <full path of
        // game>/BepInEx/config/<GUID>.cfg.
        Paths.ConfigPath = Path.Combine(Path.GetFullPath(gameFolder), "BepInEx", "config");
        Directory.CreateDirectory(Paths.ConfigPath);
        // The plugin becomes a component of the shared BepInEx_Manager object, which the first
        // load creates together with its ThreadingHelper.
        Plugin = (LoTRStuffPlugin)Chainloader.LoadPlugin(typeof(LoTRStuffPlugin));
        return Plugin;
    }

    public static void ShowMainMenu()
    {
        GameObject menu = new("FejdStartup");
        // Kept inactive while its fields are filled, so FejdStartup wakes only at SetActive(true),
        // with the connection-failed panel and its text already assigned.
        menu.SetActive(false);
        MainMenu = menu.AddComponent<FejdStartup>();
        MainMenu.m_connectionFailedPanel = new GameObject("ConnectionFailed");
        MainMenu.m_connectionFailedPanel.SetActive(false);
        MainMenu.m_connectionFailedError = MainMenu.m_connectionFailedPanel.AddComponent<TextMeshProUGUI>();
        menu.SetActive(true);
    }

    public static void LoadWorld()
    {
        // The VanillaBundle text is read as a UTF-8 stream; each later LoadAsset call finds a
        // prefab by the name that starts its line.
        AssetBundle vanilla = AssetBundle.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(VanillaBundle)));
        // Gives each item a lower-cased localization token: "Cultivator" becomes
        // "$item_cultivator".
        foreach (string name in new[] { "Wood", "Tar", "Hammer", "Hoe", "Cultivator" })
            vanilla.LoadAsset<GameObject>(name).GetComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_" + name.ToLower();
        // Links each tool to the piece table named after it, so the Hoe builds from HoePieceTable.
        foreach (string tool in new[] { "Hammer", "Hoe", "Cultivator" })
            vanilla.LoadAsset<GameObject>(tool).GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces =
                vanilla.LoadAsset<GameObject>(tool + "PieceTable").GetComponent<PieceTable>();
        PieceTable hammerPieces = vanilla.LoadAsset<GameObject>("HammerPieceTable").GetComponent<PieceTable>();
        // Only the hammer's table gets the three build pieces, each named "$piece_" plus its
        // prefab name, for example "$piece_forge_cooler".
        foreach (string name in new[] { "piece_workbench", "forge", "forge_cooler" })
        {
            GameObject piece = vanilla.LoadAsset<GameObject>(name);
            piece.GetComponent<Piece>().m_name = "$piece_" + name;
            hammerPieces.m_pieces.Add(piece);
        }
        vanilla.LoadAsset<GameObject>("forge_cooler").GetComponent<StationExtension>().m_craftingStation =
            vanilla.LoadAsset<GameObject>("forge").GetComponent<CraftingStation>();

        // The game's own shaders and materials, loaded with its resources.
        Shader creatureShader = new() { name = "Custom/Creature" };
        Shader pieceShader = new() { name = "Custom/Piece" };
        new Shader { name = "Standard" };
        new Material(creatureShader) { name = "creature_skin" };
        new Material(pieceShader) { name = "wood_planks" };

        GameObject main = new("_GameMain");
        // Held inactive until every component is added and the prefab lists are filled, so
        // ZNetScene and ObjectDB wake with the vanilla prefabs already in place.
        main.SetActive(false);
        ZNetScene scene = main.AddComponent<ZNetScene>();
        ObjectDB objectDB = main.AddComponent<ObjectDB>();
        foreach (GameObject prefab in vanilla.LoadAllAssets<GameObject>())
        {
            scene.m_prefabs.Add(prefab);
            // Every prefab the bundle returns goes to ZNetScene, piece tables included; only those
            // with an ItemDrop (the five items here) also enter ObjectDB's item list.
            if (prefab.GetComponent<ItemDrop>() != null) objectDB.m_items.Add(prefab);
        }
        AudioMan audio = main.AddComponent<AudioMan>();
        audio.m_masterMixer = new AudioMixer();
        audio.m_masterMixer.m_groups.Add(new AudioMixerGroup { name = "SFX" });
        main.AddComponent<ZNet>().m_isServer = true;
        main.AddComponent<Game>();
        main.AddComponent<Hud>();
        main.AddComponent<Console>();
        main.SetActive(true);
    }

    public static Player SpawnPlayer()
    {
        // Asks for a respawn with no delay and then spawns straight away, so the player exists
        // before any frame runs.
        Game.instance.RequestRespawn(0f);
        return Game.instance.SpawnPlayer();
    }

    public static void RunFrames(int count, float deltaTime = 0.1f)
    {
        // Each frame advances the engine by deltaTime seconds, so RunFrames(10) with the default
        // covers one second; a count of zero or less runs nothing.
        for (int i = 0; i < count; i++) EngineLoop.RunFrame(deltaTime);
    }

    /// <summary>Types a line into the in-game console and returns what the console printed.</summary>
    public static string TypeInConsole(string line)
    {
        // Lines already in the buffer are skipped: with 12 before and 14 after, GetRange(12, 2)
        // returns just the two new lines, and a command that prints nothing gives an empty string.
        int before = Console.instance.m_chatBuffer.Count;
        Console.instance.TryRunCommand(line);
        return string.Join(Environment.NewLine, Console.instance.m_chatBuffer.GetRange(before, Console.instance.m_chatBuffer.Count - before));
    }

    /// <summary>Quitting the game destroys the plugin.</summary>
    public static void Quit() => Object.Destroy(Plugin);
}
