/*
 * Loads, saves and applies per-piece build settings kept in a YAML file, and shares them from
 * server to clients through a ServerSync custom value. Pieces register their default configs
 * first, and FinalizeAndSave merges them into the file without overwriting entries already there.
 * LoadConfig or a synced update replaces the whole config dictionary, and ApplyPieceSettings then
 * writes each entry onto the live prefab, its WearNTear, its StationExtension, the tools' build
 * lists and the PieceManager BuildPiece. The server pushes the YAML text into the synced value,
 * and clients rebuild from it in OnYamlDataChanged, also rewriting their local file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BepInEx;
using PieceManager;
using UnityEngine;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using CraftingTable = PieceManager.CraftingTable;
using LoTRStuff.YAML.Utils;
using ServerSync;

namespace LoTRStuff.YAML;

public static class Piece
{
    /// <summary>
    /// Folder under BepInEx's config path; LoadConfig creates it if it is missing.
    /// </summary>
    private static readonly string ConfigFolderPath = Path.Combine(Paths.ConfigPath, "WelriDor", "LoTRStuff");
    private static readonly string ConfigFileName = "Pieces.yml";
    private static readonly string ConfigFilePath = Path.Combine(ConfigFolderPath, ConfigFileName);

    /// <summary>
    /// Config per piece, keyed by prefab name; loads replace this dictionary wholesale rather than
    /// merging into it.
    /// </summary>
    private static Dictionary<string, PieceConfig> _pieceConfigs = new();
    /// <summary>
    /// Holds the PieceManager objects so ApplyPieceSettings can also update their category, tools
    /// and admin flag; only RegisterPiece fills it.
    /// </summary>
    private static Dictionary<string, PieceManager.BuildPiece> _registeredPieces = new();
    /// <summary>
    /// Carries the server's YAML text to clients; it stays null until Initialize runs, and every
    /// push below checks for that.
    /// </summary>
    private static CustomSyncedValue<string> _syncedYamlData;
    /// <summary>
    /// Set only while a synced update is being applied, so LoadConfig and SaveConfig do not push
    /// that same data back into the synced value.
    /// </summary>
    private static bool _isUpdatingFromSync = false;

    /// <summary>
    /// The underscored naming convention maps properties such as NoRoofWear to keys like
    /// no_roof_wear, the same keys GenerateFormattedYaml writes by hand.
    /// </summary>
    private static readonly ISerializer _serializer = YamlHelper.CreateSerializerBuilder()
        .WithNamingConvention(UnderscoredNamingConvention.Instance)
        .Build();

    /// <summary>
    /// IgnoreUnmatchedProperties makes unknown keys in the file get skipped instead of failing the
    /// whole parse.
    /// </summary>
    private static readonly IDeserializer _deserializer = YamlHelper.CreateDeserializerBuilder()
        .WithNamingConvention(UnderscoredNamingConvention.Instance)
        .IgnoreUnmatchedProperties() 
        .Build();

    /// <summary>
    /// Raised after settings are applied, both from ReloadAndApply and from a synced update.
    /// </summary>
    public static event Action OnConfigReloaded;

    /// <summary>
    /// Creates the synced value under the key "PieceConfigYaml" with an empty default, hooks its
    /// change event and then loads the file, so the first load can already publish to clients on a
    /// server.
    /// </summary>
    public static void Initialize(ConfigSync configSync)
    {
        _syncedYamlData = new CustomSyncedValue<string>(configSync, "PieceConfigYaml", "");
        _syncedYamlData.ValueChanged += OnYamlDataChanged;
        LoadConfig();
    }

    /// <summary>
    /// The first config registered for a prefab name wins and later calls for that name are
    /// ignored; a name already in _pieceConfigs, for example from a file loaded earlier, also
    /// leaves the BuildPiece unrecorded.
    /// </summary>
    public static void RegisterPiece(PieceManager.BuildPiece piece, PieceConfig config)
    {
        var yamlName = piece.Prefab.name;

        if (!_pieceConfigs.ContainsKey(yamlName))
        {
            _pieceConfigs[yamlName] = config;
            _registeredPieces[yamlName] = piece; 
        }
    }

    /// <summary>
    /// Nothing was registered, so there are no defaults to merge.
    /// </summary>
    public static void FinalizeAndSave()
    {
        if (_pieceConfigs.Count == 0)
        {
            return;
        }

        // Copies the registered defaults before _pieceConfigs may be replaced with the file's
        // contents below.
        var newlyRegisteredPieces = new Dictionary<string, PieceConfig>(_pieceConfigs);
        var fileExists = File.Exists(ConfigFilePath);

        if (fileExists)
        {
            var fileContent = File.ReadAllText(ConfigFilePath);
            
            try
            {
                var existingFileContent = _deserializer.Deserialize<Dictionary<string, PieceConfig>>(fileContent);
                
                // A file that parses to null or to no entries is treated as empty, so every
                // registered default then counts as new.
                if (existingFileContent != null && existingFileContent.Count > 0)
                {
                    _pieceConfigs = existingFileContent;
                }
                else
                {
                    _pieceConfigs = new Dictionary<string, PieceConfig>();
                }
            }
            catch (YamlException yamlEx)
            {
                LoTRStuffPlugin.LoTRStuffLogger.LogError("[Piece.yml] YAML PARSE ERROR!");
                LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Piece.yml] File: {ConfigFilePath}");
                LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Piece.yml] Location: Line {yamlEx.Start.Line}, Column {yamlEx.Start.Column}");
                LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Piece.yml] Error: {yamlEx.Message}");
                return;
            }
            catch (Exception ex)
            {
                LoTRStuffPlugin.LoTRStuffLogger.LogError("[Piece.yml] Error loading config!");
                LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Piece.yml] File: {ConfigFilePath}");
                LoTRStuffPlugin.LoTRStuffLogger.LogError($"[Piece.yml] Error: {ex.Message}");
                return;
            }
        }

        // Only keys missing from the file are added, so values a user edited in the file always
        // win over the registered defaults; for example, a file with 10 entries and 12 registered
        // pieces adds 2.
        var newEntries = 0;
        foreach (var kvp in newlyRegisteredPieces)
        {
            if (!_pieceConfigs.ContainsKey(kvp.Key))
            {
                _pieceConfigs[kvp.Key] = kvp.Value;
                newEntries++;
            }
        }

        // The file is rewritten only when something was added or when it did not exist yet, so an
        // unchanged file is not reformatted.
        if (newEntries > 0 || !fileExists)
        {
            SaveConfig();
        }
    }

    /// <summary>
    /// Rereads the file and reapplies it on the authority only; a connected client (ZNet present
    /// but not server) returns at once and gets its data through the synced value instead.
    /// </summary>
    public static void ReloadAndApply()
    {
        // With no ZNet instance, as in the main menu, the method runs on.
        if (ZNet.instance != null && !ZNet.instance.IsServer()) return;

        LoadConfig();
        
        // Rebuilds the category tabs before applying so that custom categories exist when pieces
        // are assigned to them.
        if (Hud.instance != null)
        {
            PieceManager.PiecePrefabManager.CategoryRefreshNeeded = true;
            PieceManager.PiecePrefabManager.CreateCategoryTabs();
        }
        
        ApplyPieceSettings();

        // After applying, the tabs are rebuilt again and place mode is re-entered with the
        // player's current build set so the hammer menu shows the new categories and lists.
        if (Hud.instance != null && Player.m_localPlayer != null && Player.m_localPlayer.m_buildPieces != null)
        {
            PieceManager.PiecePrefabManager.CategoryRefreshNeeded = true;
            PieceManager.PiecePrefabManager.CreateCategoryTabs();
            Player.m_localPlayer.SetPlaceMode(Player.m_localPlayer.m_buildPieces);
        }
        
        OnConfigReloaded?.Invoke();
        
        // The success message is logged only once the player has spawned.
        if (Reload.PlayerHasSpawned)
        {
            LoTRStuffPlugin.LoTRStuffLogger.LogInfo("[Pieces.yml] ✔ Config reloaded successfully");
        }
    }

    /// <summary>
    /// Returns null for a prefab name with no entry.
    /// </summary>
    public static PieceConfig GetConfig(string prefabName)
    {
        return _pieceConfigs.TryGetValue(prefabName, out var config) ? config : null;
    }

    /// <summary>
    /// Walks every config entry and copies its set values onto the matching prefab; null strings,
    /// empty strings and null nullable values leave the prefab's current value as it is.
    /// </summary>
    private static void ApplyPieceSettings()
    {
        foreach (var kvp in _pieceConfigs)
        {
            var prefabName = kvp.Key;
            var config = kvp.Value;

            // Entries whose prefab is not in ZNetScene, or that have no Piece component, are
            // skipped with no error.
            var prefab = ZNetScene.instance?.GetPrefab(prefabName);
            if (prefab == null)
            {
                continue;
            }

            var piece = prefab.GetComponent<global::Piece>();
            if (piece == null)
            {
                continue;
            }

            if (!string.IsNullOrEmpty(config.Name)) piece.m_name = config.Name;
            if (!string.IsNullOrEmpty(config.Description)) piece.m_description = config.Description;
            if (config.Comfort.HasValue) piece.m_comfort = config.Comfort.Value;

            var wearNTear = prefab.GetComponent<WearNTear>();
            if (wearNTear != null)
            {
                // WearNTear settings are applied only when the prefab has that component.
                if (config.Health.HasValue) wearNTear.m_health = config.Health.Value;
                
                // A material name that does not parse to a WearNTear.MaterialType is ignored.
                if (!string.IsNullOrEmpty(config.MaterialType) && 
                    Enum.TryParse<WearNTear.MaterialType>(config.MaterialType, out var materialType))
                    wearNTear.m_materialType = materialType;
                
                if (config.NoRoofWear.HasValue) wearNTear.m_noRoofWear = config.NoRoofWear.Value;
                if (config.NoSupportWear.HasValue) wearNTear.m_noSupportWear = config.NoSupportWear.Value;
                if (config.AshDamageImmune.HasValue) wearNTear.m_ashDamageImmune = config.AshDamageImmune.Value;
                if (config.AshDamageResist.HasValue) wearNTear.m_ashDamageResist = config.AshDamageResist.Value;
                if (config.Burnable.HasValue) wearNTear.m_burnable = config.Burnable.Value;
                if (config.Supports.HasValue) wearNTear.m_supports = config.Supports.Value;
                if (config.MinToolTier.HasValue) wearNTear.m_minToolTier = config.MinToolTier.Value;

                // Keys must match one of the ten cases exactly, such as "Fire"; unknown keys and
                // values that fail to parse as HitData.DamageModifier are skipped.
                if (config.DamageModifiers != null)
                {
                    foreach (var mod in config.DamageModifiers)
                    {
                        if (Enum.TryParse<HitData.DamageModifier>(mod.Value, out var value))
                        {
                            switch (mod.Key)
                            {
                                case "Blunt": wearNTear.m_damages.m_blunt = value; break;
                                case "Slash": wearNTear.m_damages.m_slash = value; break;
                                case "Pierce": wearNTear.m_damages.m_pierce = value; break;
                                case "Chop": wearNTear.m_damages.m_chop = value; break;
                                case "Pickaxe": wearNTear.m_damages.m_pickaxe = value; break;
                                case "Fire": wearNTear.m_damages.m_fire = value; break;
                                case "Frost": wearNTear.m_damages.m_frost = value; break;
                                case "Lightning": wearNTear.m_damages.m_lightning = value; break;
                                case "Poison": wearNTear.m_damages.m_poison = value; break;
                                case "Spirit": wearNTear.m_damages.m_spirit = value; break;
                            }
                        }
                    }
                }
            }

            // "Custom" with a prefab name looks that prefab up, and a name that is not found
            // clears the station; an enum name maps through GetCraftingStationName, where None
            // clears it and a prefab that is not found leaves it unchanged.
            if (!string.IsNullOrEmpty(config.CraftingStation))
            {
                if (config.CraftingStation.Equals("Custom", StringComparison.OrdinalIgnoreCase) && 
                    !string.IsNullOrEmpty(config.CustomCraftingStation))
                {
                    var stationPrefab = ZNetScene.instance?.GetPrefab(config.CustomCraftingStation);
                    piece.m_craftingStation = stationPrefab?.GetComponent<CraftingStation>();
                }
                else if (Enum.TryParse<CraftingTable>(config.CraftingStation, out var station))
                {
                    if (station == CraftingTable.None)
                    {
                        piece.m_craftingStation = null;
                    }
                    else
                    {
                        var stationPrefab = ZNetScene.instance?.GetPrefab(GetCraftingStationName(station));
                        if (stationPrefab != null) piece.m_craftingStation = stationPrefab.GetComponent<CraftingStation>();
                    }
                }
            }

            // Builds the list fresh from the config, so it replaces all existing requirements;
            // items not found in ObjectDB are dropped, and an empty map gives an empty array.
            if (config.RequiredItems != null)
            {
                var requirements = new List<global::Piece.Requirement>();
                foreach (var reqItem in config.RequiredItems)
                {
                    var itemPrefab = ObjectDB.instance?.GetItemPrefab(reqItem.Key);
                    if (itemPrefab != null)
                    {
                        requirements.Add(new global::Piece.Requirement
                        {
                            m_resItem = itemPrefab.GetComponent<ItemDrop>(),
                            m_amount = reqItem.Value,
                            m_recover = true
                        });
                    }
                }
                // Each requirement is marked recoverable, so its materials come back on
                // deconstruction.
                piece.m_resources = requirements.ToArray();

                // Pieces already placed in the scene with the same display name get the same
                // array, so deconstructing them returns the new costs; for example, changing wood
                // from 4 to 6 affects existing walls too.
                foreach (var placedPiece in UnityEngine.Object.FindObjectsByType<global::Piece>(FindObjectsSortMode.None))
                {
                    if (placedPiece.m_name == piece.m_name)
                        placedPiece.m_resources = piece.m_resources;
                }
            }

            // Station extension settings follow the same "Custom", None and enum rules as the
            // crafting station above.
            var stationExt = prefab.GetComponent<StationExtension>();
            if (stationExt != null)
            {
                if (!string.IsNullOrEmpty(config.ExtendsStation))
                {
                    if (config.ExtendsStation.Equals("Custom", StringComparison.OrdinalIgnoreCase) && 
                        !string.IsNullOrEmpty(config.CustomExtendStation))
                    {
                        var stationPrefab = ZNetScene.instance?.GetPrefab(config.CustomExtendStation);
                        stationExt.m_craftingStation = stationPrefab?.GetComponent<CraftingStation>();
                    }
                    else if (Enum.TryParse<CraftingTable>(config.ExtendsStation, out var station))
                    {
                        if (station == CraftingTable.None)
                        {
                            stationExt.m_craftingStation = null;
                        }
                        else
                        {
                            var stationPrefab = ZNetScene.instance?.GetPrefab(GetCraftingStationName(station));
                            if (stationPrefab != null) stationExt.m_craftingStation = stationPrefab.GetComponent<CraftingStation>();
                        }
                    }
                }
                
                // Max station distance is applied on its own, whether or not extends_station is
                // set.
                if (config.MaxStationDistance.HasValue) stationExt.m_maxStationDistance = config.MaxStationDistance.Value;
            }

            // Tool lists and categories change only once ObjectDB exists, since the tool items are
            // looked up there.
            if (ObjectDB.instance != null)
            {
                // tools None or category None hides the piece by removing its prefab from the
                // Hammer, Hoe and Cultivator build lists.
                if ((!string.IsNullOrEmpty(config.Tools) && config.Tools.Equals("None", StringComparison.OrdinalIgnoreCase)) || (config.Category?.Equals("None", StringComparison.OrdinalIgnoreCase) ?? false))
                {
                    var tools = new[] { "Hammer", "Hoe", "Cultivator" };
                    foreach (var toolName in tools)
                    {
                        var toolPrefab = ObjectDB.instance.GetItemPrefab(toolName);
                        if (toolPrefab != null)
                        {
                            var itemDrop = toolPrefab.GetComponent<ItemDrop>();
                            if (itemDrop?.m_itemData?.m_shared?.m_buildPieces?.m_pieces != null)
                            {
                                itemDrop.m_itemData.m_shared.m_buildPieces.m_pieces.Remove(prefab);
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(config.Tools))
                {
                    // Splits a list such as "Hammer, Hoe" on commas, trims each name and drops
                    // blanks.
                    var toolsList = config.Tools.Split(',').Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToArray();
                    
                    if (toolsList.Length > 0)
                    {
                        // The piece is first removed from all three tools, so a tool no longer
                        // listed stops offering it.
                        var allTools = new[] { "Hammer", "Hoe", "Cultivator" };
                        foreach (var toolName in allTools)
                        {
                            var toolPrefab = ObjectDB.instance.GetItemPrefab(toolName);
                            if (toolPrefab != null)
                            {
                                var itemDrop = toolPrefab.GetComponent<ItemDrop>();
                                if (itemDrop?.m_itemData?.m_shared?.m_buildPieces?.m_pieces != null)
                                {
                                    itemDrop.m_itemData.m_shared.m_buildPieces.m_pieces.Remove(prefab);
                                }
                            }
                        }
                        
                        // Names not found in ObjectDB are skipped, and Contains keeps the prefab
                        // from being added twice.
                        foreach (var toolName in toolsList)
                        {
                            var toolPrefab = ObjectDB.instance.GetItemPrefab(toolName);
                            if (toolPrefab != null)
                            {
                                var itemDrop = toolPrefab.GetComponent<ItemDrop>();
                                if (itemDrop?.m_itemData?.m_shared?.m_buildPieces != null)
                                {
                                    if (!itemDrop.m_itemData.m_shared.m_buildPieces.m_pieces.Contains(prefab))
                                    {
                                        itemDrop.m_itemData.m_shared.m_buildPieces.m_pieces.Add(prefab);
                                    }
                                }
                            }
                        }
                    }
                }

                // The category is set on the prefab only while the HUD exists; "Custom" resolves a
                // named category through PieceManager.
                if (Hud.instance != null && !string.IsNullOrEmpty(config.Category) && !config.Category.Equals("None", StringComparison.OrdinalIgnoreCase))
                {
                    if (config.Category.Equals("Custom", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(config.CustomCategory))
                    {
                        piece.m_category = PieceManager.PiecePrefabManager.GetCategory(config.CustomCategory);
                    }
                    else if (Enum.TryParse<PieceManager.BuildPieceCategory>(config.Category, out var category))
                    {
                        // Casts the PieceManager category enum straight to the game's
                        // PieceCategory.
                        piece.m_category = (global::Piece.PieceCategory)category;
                    }
                }

                // The PieceManager BuildPiece is updated as well, so its own state matches the
                // prefab; this applies only to pieces recorded by RegisterPiece.
                if (_registeredPieces.TryGetValue(prefabName, out var buildPiece))
                {
                    if (!string.IsNullOrEmpty(config.Category) && !config.Category.Equals("None", StringComparison.OrdinalIgnoreCase))
                    {
                        if (config.Category.Equals("Custom", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(config.CustomCategory))
                        {
                            buildPiece.Category.Set(config.CustomCategory);
                        }
                        else if (Enum.TryParse<PieceManager.BuildPieceCategory>(config.Category, out var category))
                        {
                            buildPiece.Category.Set(category);
                        }
                    }
                    
                    if (!string.IsNullOrEmpty(config.Tools) && !config.Tools.Equals("None", StringComparison.OrdinalIgnoreCase))
                    {
                        var toolsList = config.Tools.Split(',').Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToArray();
                        if (toolsList.Length > 0)
                        {
                            // Clears the tool list and adds each name, so the BuildPiece's tools
                            // are replaced rather than merged.
                            buildPiece.Tool.Tools.Clear();
                            foreach (var tool in toolsList)
                                buildPiece.Tool.Add(tool);
                        }
                    }
                    
                    // The admin-only flag changes only when the config sets it explicitly.
                    if (config.AdminOnly.HasValue)
                    {
                        buildPiece.SpecialProperties.AdminOnly = config.AdminOnly.Value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps each CraftingTable value to the prefab name of that station; any other value yields an
    /// empty name.
    /// </summary>
    private static string GetCraftingStationName(CraftingTable station)
    {
        return station switch
        {
            CraftingTable.Workbench => "piece_workbench",
            CraftingTable.Forge => "forge",
            CraftingTable.Cauldron => "piece_cauldron",
            CraftingTable.ArtisanTable => "piece_artisanstation",
            CraftingTable.StoneCutter => "piece_stonecutter",
            CraftingTable.MageTable => "piece_magetable",
            CraftingTable.BlackForge => "blackforge",
            _ => ""
        };
    }

    /// <summary>
    /// Errors are logged and swallowed, so a broken file leaves the previous _pieceConfigs in
    /// place.
    /// </summary>
    private static void LoadConfig()
    {
        try
        {
            if (!Directory.Exists(ConfigFolderPath))
            {
                Directory.CreateDirectory(ConfigFolderPath);
            }

            // With no file, SaveConfig writes one from the current dictionary instead of loading.
            if (File.Exists(ConfigFilePath))
            {
                var yamlContent = "";
                // Reads up to three times, 100 ms apart, and keeps the last read; content longer
                // than 30000 characters ends the retries at once.
                for (var i = 0; i < 3; i++)
                {
                    yamlContent = File.ReadAllText(ConfigFilePath);
                    if (yamlContent.Length > 30000)
                    {
                        break;
                    }

                    if (i < 3 - 1)
                    {
                        Thread.Sleep(100);
                    }
                }

                // An empty file is ignored and the current configs are kept.
                if (yamlContent.Length == 0) return;

                // A document that parses to null becomes an empty dictionary, which drops every
                // entry.
                _pieceConfigs = _deserializer.Deserialize<Dictionary<string, PieceConfig>>(yamlContent) ?? new Dictionary<string, PieceConfig>();
                // Only the server publishes, only when the text differs from the synced value, and
                // never while a synced update is being applied.
                if (!_isUpdatingFromSync && _syncedYamlData != null && ZNet.instance?.IsServer() == true && _syncedYamlData.Value != yamlContent)
                {
                    _syncedYamlData.Value = yamlContent;
                }
            }
            else
            {
                SaveConfig();
            }
        }
        catch (Exception ex)
        {
            LoTRStuffPlugin.LoTRStuffLogger.LogError($"Error loading piece config: {ex}");
        }
    }

    /// <summary>
    /// Writes the commented file to disk, then publishes to clients a plain serialization of the
    /// same dictionary rather than the commented text.
    /// </summary>
    public static void SaveConfig()
    {
        try
        {
            var formattedYaml = GenerateFormattedYaml();
            File.WriteAllText(ConfigFilePath, formattedYaml);

            // This plain YAML is what clients receive and deserialize in OnYamlDataChanged.
            var yamlContent = _serializer.Serialize(_pieceConfigs);

            if (!_isUpdatingFromSync && _syncedYamlData != null && ZNet.instance?.IsServer() == true && _syncedYamlData.Value != yamlContent)
            {
                _syncedYamlData.Value = yamlContent;
            }
        }
        catch (Exception ex)
        {
            LoTRStuffPlugin.LoTRStuffLogger.LogError($"Error saving piece config: {ex}");
        }
    }

    /// <summary>
    /// Builds the file by hand so each key can carry an aligned comment, and groups entries under
    /// the category headers from YAML.Utils.Category.
    /// </summary>
    private static string GenerateFormattedYaml()
    {
        var sb = new StringBuilder();
        
        sb.AppendLine("# ========================================");
        sb.AppendLine("# LoTRStuff - Piece Configuration");
        sb.AppendLine("# ========================================");
        sb.AppendLine("# Configure build pieces and their crafting requirements");
        sb.AppendLine("# Singleplayer: Changes take effect immediately on save");
        sb.AppendLine("# Multiplayer: Server config syncs to all clients immediately on save");
        sb.AppendLine();

        // Groups entries by the category derived from each prefab name, keeping their dictionary
        // order within a group.
        var categorized = new Dictionary<string, List<KeyValuePair<string, PieceConfig>>>();
        
        foreach (var kvp in _pieceConfigs)
        {
            var category = YAML.Utils.Category.GetCategory(kvp.Key);
            if (!categorized.ContainsKey(category))
                categorized[category] = new List<KeyValuePair<string, PieceConfig>>();
            categorized[category].Add(kvp);
        }

        // Groups are written in CategoryOrder, and groups whose name is not in that order are not
        // written.
        foreach (var category in YAML.Utils.Category.CategoryOrder)
        {
            if (!categorized.ContainsKey(category)) continue;

            sb.AppendLine($"# ===== {category.ToUpper()} =====");
            sb.AppendLine();

            foreach (var kvp in categorized[category])
            {
                sb.AppendLine($"{kvp.Key}:");
                var config = kvp.Value;

                sb.AppendLine("  # ===== DISPLAY =====");
                sb.AppendLine($"{PadToColumn($"  name: {F(config.Name)}", 100)}# Default: {F(config.Name)} | Display name for this piece");
                sb.AppendLine($"{PadToColumn($"  description: {F(config.Description)}", 100)}# Default: {F(config.Description)} | Description for this piece");
                sb.AppendLine();

                sb.AppendLine("  # ===== SPECIAL PROPERTIES =====");
                sb.AppendLine($"{PadToColumn($"  admin_only: {(config.AdminOnly ?? false).ToString().ToLower()}", 100)}# Default: {(config.AdminOnly ?? false).ToString().ToLower()} | Options: true, false | Only admins can build this piece");
                sb.AppendLine();

                // The comfort block is written only when comfort is above zero.
                if (config.Comfort.HasValue && config.Comfort.Value > 0)
                {
                    sb.AppendLine("  # ===== COMFORT =====");
                    sb.AppendLine($"{PadToColumn($"  comfort: {FN(config.Comfort)}", 100)}# Default: {FN(config.Comfort)} | Comfort value (0-5)");
                    sb.AppendLine();
                }

                sb.AppendLine("  # ===== WEAR AND TEAR =====");
                if (config.Health.HasValue) sb.AppendLine($"{PadToColumn($"  health: {FN(config.Health)}", 100)}# Default: {FN(config.Health)} | Piece health (1-10000)");
                if (!string.IsNullOrEmpty(config.MaterialType)) sb.AppendLine($"{PadToColumn($"  material_type: {config.MaterialType}", 100)}# Default: {config.MaterialType} | Options: Wood, Stone, Iron, HardWood, Marble, Ashstone, Ancient, BlackMarble | Material type for damage calculation");
                if (config.NoRoofWear.HasValue) sb.AppendLine($"{PadToColumn($"  no_roof_wear: {(config.NoRoofWear.Value).ToString().ToLower()}", 100)}# Default: {(config.NoRoofWear.Value).ToString().ToLower()} | Options: true, false | Immune to rain damage when exposed");
                if (config.NoSupportWear.HasValue) sb.AppendLine($"{PadToColumn($"  no_support_wear: {(config.NoSupportWear.Value).ToString().ToLower()}", 100)}# Default: {(config.NoSupportWear.Value).ToString().ToLower()} | Options: true, false | Immune to damage from lack of support");
                if (config.AshDamageImmune.HasValue) sb.AppendLine($"{PadToColumn($"  ash_damage_immune: {(config.AshDamageImmune.Value).ToString().ToLower()}", 100)}# Default: {(config.AshDamageImmune.Value).ToString().ToLower()} | Options: true, false | Immune to ashlands damage");
                if (config.AshDamageResist.HasValue) sb.AppendLine($"{PadToColumn($"  ash_damage_resist: {(config.AshDamageResist.Value).ToString().ToLower()}", 100)}# Default: {(config.AshDamageResist.Value).ToString().ToLower()} | Options: true, false | Resists ashlands damage");
                if (config.Burnable.HasValue) sb.AppendLine($"{PadToColumn($"  burnable: {(config.Burnable.Value).ToString().ToLower()}", 100)}# Default: {(config.Burnable.Value).ToString().ToLower()} | Options: true, false | Can catch fire");
                if (config.Supports.HasValue) sb.AppendLine($"{PadToColumn($"  supports: {(config.Supports.Value).ToString().ToLower()}", 100)}# Default: {(config.Supports.Value).ToString().ToLower()} | Options: true, false | Provides structural support");
                if (config.MinToolTier.HasValue) sb.AppendLine($"{PadToColumn($"  min_tool_tier: {config.MinToolTier.Value}", 100)}# Default: {config.MinToolTier.Value} | Minimum tool tier required to damage (0-5)");
                
                if (config.DamageModifiers != null && config.DamageModifiers.Count > 0)
                {
                    sb.AppendLine($"{PadToColumn("  damage_modifiers:", 100)}# Damage Resistances");
                    foreach (var mod in config.DamageModifiers)
                    {
                        // Each modifier is nested under damage_modifiers as Type: Modifier, as it is read back.
                        sb.AppendLine($"{PadToColumn($"    {mod.Key}: {mod.Value}", 100)}# Damage modifier for {mod.Key}");
                    }
                }
                sb.AppendLine();

                sb.AppendLine("  # ===== TOOLS =====");
                // A missing tools value is written as Hammer, so the next load reads Hammer back.
                var tools = config.Tools ?? "Hammer";
                sb.AppendLine($"{PadToColumn($"  tools: {tools}", 100)}# Default: {tools} | Comma-separated list of tools (Hammer, Hoe, Cultivator)");
                sb.AppendLine();

                sb.AppendLine("  # ===== BUILD CATEGORY =====");
                sb.AppendLine($"{PadToColumn($"  category: {config.Category}", 100)}# Default: {config.Category} | Options: Misc, Crafting, BuildingWorkbench, BuildingStonecutter, Furniture, All, Custom | Build menu category");
                if (!string.IsNullOrEmpty(config.CustomCategory)) sb.AppendLine($"{PadToColumn($"  custom_category: {config.CustomCategory}", 100)}# Default: {config.CustomCategory} | Custom category name (only used if category is Custom)");
                sb.AppendLine();

                sb.AppendLine("  # ===== CRAFTING STATION =====");
                sb.AppendLine($"{PadToColumn($"  crafting_station: {config.CraftingStation}", 100)}# Default: {config.CraftingStation} | Options: None, Workbench, Forge, Cauldron, ArtisanTable, StoneCutter, MageTable, BlackForge, Custom | Required crafting station to build");
                if (!string.IsNullOrEmpty(config.CustomCraftingStation)) sb.AppendLine($"{PadToColumn($"  custom_crafting_station: {config.CustomCraftingStation}", 100)}# Default: {config.CustomCraftingStation} | Custom crafting station prefab name (only used if crafting_station is Custom)");
                sb.AppendLine();

                sb.AppendLine("  # ===== CRAFTING REQUIREMENTS =====");
                // An empty or missing map is written as {} so the key still parses as an empty
                // dictionary.
                if (config.RequiredItems != null && config.RequiredItems.Count > 0)
                {
                    sb.AppendLine("  required_items:");
                    foreach (var item in config.RequiredItems)
                        sb.AppendLine($"    {item.Key}: {item.Value}");
                }
                else
                {
                    sb.AppendLine("  required_items: {}");
                }

                if (!string.IsNullOrEmpty(config.ExtendsStation))
                {
                    sb.AppendLine();
                    sb.AppendLine("  # ===== STATION EXTENSION =====");
                    sb.AppendLine($"{PadToColumn($"  extends_station: {config.ExtendsStation}", 100)}# Default: {config.ExtendsStation} | Options: None, Workbench, Forge, Cauldron, ArtisanTable, StoneCutter, MageTable, BlackForge, Custom | Station this piece extends");
                    if (!string.IsNullOrEmpty(config.CustomExtendStation)) sb.AppendLine($"{PadToColumn($"  custom_extend_station: {config.CustomExtendStation}", 100)}# Default: {config.CustomExtendStation} | Custom station prefab name");
                    if (config.MaxStationDistance.HasValue) sb.AppendLine($"{PadToColumn($"  max_station_distance: {config.MaxStationDistance.Value.ToString(CultureInfo.InvariantCulture)}", 100)}# Default: {config.MaxStationDistance.Value.ToString(CultureInfo.InvariantCulture)} | Max distance from station (1-50)");
                }

                sb.AppendLine();
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Pads text with spaces so the following comment starts at the given column; for example, a
    /// 9-character line gets 91 spaces to reach 100, and text of 100 or more characters gets one
    /// space.
    /// </summary>
    private static string PadToColumn(string text, int column)
    {
        return text.Length >= column ? text + " " : text + new string(' ', column - text.Length);
    }

    /// <summary>
    /// Formats numbers with the invariant culture so 1.5 is never written as 1,5, turns bools into
    /// lowercase true or false, and turns null into an empty string.
    /// </summary>
    private static string F(object value)
    {
        return value switch
        {
            float f => f.ToString(CultureInfo.InvariantCulture),
            double d => d.ToString(CultureInfo.InvariantCulture),
            decimal dec => dec.ToString(CultureInfo.InvariantCulture),
            bool b => b.ToString().ToLower(),
            _ => value?.ToString() ?? ""
        };
    }

    private static string FB(bool? value) => value?.ToString().ToLower() ?? "false";
    /// <summary>
    /// A null float is written as 0.
    /// </summary>
    private static string FN(float? value) => value?.ToString(CultureInfo.InvariantCulture) ?? "0";

    /// <summary>
    /// Client-side handler for the synced value: it rebuilds configs from the server's YAML,
    /// rewrites the local file and applies the settings.
    /// </summary>
    private static void OnYamlDataChanged()
    {
        // Returns on the server, which is the source of the value, and also when the value is null
        // or empty, as it is by default.
        if (_syncedYamlData == null || string.IsNullOrEmpty(_syncedYamlData.Value) || ZNet.instance?.IsServer() == true) return;

        try
        {
            // Blocks the publishing checks in LoadConfig and SaveConfig for as long as this update
            // runs.
            _isUpdatingFromSync = true;

            _pieceConfigs = _deserializer.Deserialize<Dictionary<string, PieceConfig>>(_syncedYamlData.Value) ?? new Dictionary<string, PieceConfig>();

            // Rewrites the local file so it matches the server's settings, with this client's
            // comment layout.
            var formattedYaml = GenerateFormattedYaml();
            File.WriteAllText(ConfigFilePath, formattedYaml);

            ApplyPieceSettings();
            OnConfigReloaded?.Invoke();
        }
        catch (Exception ex)
        {
            LoTRStuffPlugin.LoTRStuffLogger.LogError($"Error applying synced piece config: {ex}");
        }
        finally
        {
            // Cleared in finally so one failed update does not leave publishing blocked.
            _isUpdatingFromSync = false;
        }
    }
}
