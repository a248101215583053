/*
 * Registers the mod's build pieces with the YAML piece configuration, and later fills gaps in
 * those configs from the loaded prefabs. RegisterAll turns off BuildPiece's own configuration,
 * sets its plugin, reads each piece into a PieceConfig and hands it to YAML.Piece. YAML.Piece then
 * finalizes, saves and reloads. Later, RefreshConfigsFromPrefabs rereads each public static
 * BuildPiece property of this class, copies prefab values into config fields that are still null,
 * and saves.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CreatureManager;
using HarmonyLib;
using LoTRStuff.YAML;
using LoTRStuff.Utils;
using PieceManager;
using UnityEngine;

namespace LoTRStuff.Registration;

public static class Piece
{
    public static BuildPiece DummyPiece { get; private set; } = null!;

    public static void RegisterAll(string bundleName)
    {
        BuildPiece.ConfigurationEnabled = false;
        BuildPiece._plugin = LoTRStuffPlugin.context;

        RegisterDummyPiece(bundleName);
        RegisterAllPiecesWithYaml();
    }

    private static void RegisterDummyPiece(string bundleName)
    {
    }


    private static void RegisterAllPiecesWithYaml()
    {
        // Finalizing and reloading come after the registration loop, so they see every piece
        // passed here.
        RegisterPiecesWithYaml(DummyPiece
        );

        YAML.Piece.FinalizeAndSave();
        YAML.Piece.ReloadAndApply();
    }

    private static void RegisterPiecesWithYaml(params BuildPiece[] pieces)
    {
        foreach (var piece in pieces)
        {
            // Null entries are skipped, so an unassigned piece adds nothing to the YAML.
            if (piece == null) continue;
            
            // Capture ALL original settings before any modifications
            var config = ExtractPieceConfig(piece);
            YAML.Piece.RegisterPiece(piece, config);
        }
    }

    /// <summary>
    /// Builds a snapshot of a piece; sections whose component, list or station is absent leave
    /// their fields unassigned.
    /// </summary>
    private static PieceConfig ExtractPieceConfig(BuildPiece piece)
    {
        var config = new PieceConfig();
        
        // Basic settings
        config.AdminOnly = piece.SpecialProperties.AdminOnly;
        
        // Piece properties
        var pieceComponent = piece.Prefab?.GetComponent<global::Piece>();
        if (pieceComponent != null)
        {
            config.Name = pieceComponent.m_name;
            config.Description = pieceComponent.m_description;
            // Only positive comfort values are recorded.
            if (pieceComponent.m_comfort > 0)
                config.Comfort = pieceComponent.m_comfort;
        }

        // WearNTear properties
        var wearNTear = piece.Prefab?.GetComponent<WearNTear>();
        if (wearNTear != null)
        {
            config.Health = wearNTear.m_health;
            config.MaterialType = wearNTear.m_materialType.ToString();
            config.NoRoofWear = wearNTear.m_noRoofWear;
            config.NoSupportWear = wearNTear.m_noSupportWear;
            config.AshDamageImmune = wearNTear.m_ashDamageImmune;
            config.AshDamageResist = wearNTear.m_ashDamageResist;
            config.Burnable = wearNTear.m_burnable;
            config.Supports = wearNTear.m_supports;
            config.MinToolTier = wearNTear.m_minToolTier;
            
            // Damage modifiers
            config.DamageModifiers = new Dictionary<string, string>();
            config.DamageModifiers["Blunt"] = wearNTear.m_damages.m_blunt.ToString();
            config.DamageModifiers["Slash"] = wearNTear.m_damages.m_slash.ToString();
            config.DamageModifiers["Pierce"] = wearNTear.m_damages.m_pierce.ToString();
            config.DamageModifiers["Chop"] = wearNTear.m_damages.m_chop.ToString();
            config.DamageModifiers["Pickaxe"] = wearNTear.m_damages.m_pickaxe.ToString();
            config.DamageModifiers["Fire"] = wearNTear.m_damages.m_fire.ToString();
            config.DamageModifiers["Frost"] = wearNTear.m_damages.m_frost.ToString();
            config.DamageModifiers["Lightning"] = wearNTear.m_damages.m_lightning.ToString();
            config.DamageModifiers["Poison"] = wearNTear.m_damages.m_poison.ToString();
            config.DamageModifiers["Spirit"] = wearNTear.m_damages.m_spirit.ToString();
        }

        // Tool requirements
        if (piece.Tool?.Tools != null && piece.Tool.Tools.Count > 0)
        {
            // Tool names are joined with comma and space in the set's enumeration order, e.g.
            // Hammer and Hoe give "Hammer, Hoe".
            config.Tools = string.Join(", ", piece.Tool.Tools);
        }

        // Category
        var category = piece.Category.Category;
        // A Custom category is written as "Custom", and the name itself goes to CustomCategory
        // below.
        if (category == BuildPieceCategory.Custom)
            config.Category = "Custom";
        else
            config.Category = category.ToString();
        
        if (!string.IsNullOrEmpty(piece.Category.custom))
            config.CustomCategory = piece.Category.custom;

        // Crafting Station
        if (piece.Crafting.Stations.Count > 0)
        {
            // Only the first crafting station is recorded. A Custom table with an empty name takes
            // the else branch, writing "Custom" with no CustomCraftingStation.
            var firstStation = piece.Crafting.Stations.First();
            if (firstStation.Table == CraftingTable.Custom && !string.IsNullOrEmpty(firstStation.custom))
            {
                config.CraftingStation = "Custom";
                config.CustomCraftingStation = firstStation.custom;
            }
            else
            {
                config.CraftingStation = firstStation.Table.ToString();
            }
        }

        // Required Resources
        config.RequiredItems = new Dictionary<string, int>();
        if (piece.RequiredItems?.Requirements != null)
        {
            foreach (var requirement in piece.RequiredItems.Requirements)
            {
                if (requirement.itemName != null)
                {
                    // Indexing rather than Add means a repeated item name keeps the last amount
                    // instead of throwing; the recover flag is not captured.
                    config.RequiredItems[requirement.itemName] = requirement.amount;
                }
            }
        }

        // Station Extension
        var stationExtension = piece.Prefab?.GetComponent<StationExtension>();
        if (stationExtension != null && stationExtension.m_craftingStation != null)
        {
            var sharedName = stationExtension.m_craftingStation.name;
            // Maps the station's prefab name to a table label, e.g. "forge" gives "Forge". An
            // unknown name such as "my_station" gives "Custom", and the raw name is kept in
            // CustomExtendStation.
            var craftingTable = GetCraftingTableFromPrefabName(sharedName);
            config.ExtendsStation = craftingTable;
            if (craftingTable == "Custom")
                config.CustomExtendStation = stationExtension.m_craftingStation.name;
            config.MaxStationDistance = stationExtension.m_maxStationDistance;
        }

        return config;
    }


    /// <summary>
    /// Only these seven prefab names map to a table; any other name, null included, returns
    /// "Custom".
    /// </summary>
    private static string GetCraftingTableFromPrefabName(string prefabName)
    {
        return prefabName switch
        {
            "piece_workbench" => "Workbench",
            "forge" => "Forge",
            "piece_cauldron" => "Cauldron",
            "piece_artisanstation" => "ArtisanTable",
            "piece_stonecutter" => "StoneCutter",
            "piece_magetable" => "MageTable",
            "blackforge" => "BlackForge",
            _ => "Custom"
        };
    }

    public static void RefreshConfigsFromPrefabs()
    {
        // Capture any additional defaults from prefabs after full initialization
        var pieceProperties = typeof(Piece).GetProperties(BindingFlags.Public | BindingFlags.Static);
        
        foreach (var property in pieceProperties)
        {
            if (property.PropertyType == typeof(BuildPiece))
            {
                var piece = property.GetValue(null) as BuildPiece;
                // Pieces with no prefab or no existing YAML entry are skipped; no entry is created
                // here.
                if (piece?.Prefab == null) continue;

                var existingConfig = YAML.Piece.GetConfig(piece.Prefab.name);
                if (existingConfig == null) continue;

                var prefabConfig = ExtractPieceConfig(piece);
                // Merge: only update null values to preserve existing YAML content
                MergeConfigs(existingConfig, prefabConfig);
            }
        }
        
        // Saved once after the loop, even when nothing was merged.
        YAML.Piece.SaveConfig();
    }

    /// <summary>
    /// Fills each null field of the YAML config from the prefab snapshot and keeps any value
    /// already present. Name and Description are not merged. DamageModifiers and RequiredItems
    /// receive the snapshot's dictionary object itself, not a copy.
    /// </summary>
    private static void MergeConfigs(PieceConfig existing, PieceConfig prefab)
    {
        // Only overwrite null values - preserve existing YAML decisions
        existing.AdminOnly ??= prefab.AdminOnly;
        existing.Comfort ??= prefab.Comfort;
        existing.Health ??= prefab.Health;
        existing.DamageModifiers ??= prefab.DamageModifiers;
        existing.MaterialType ??= prefab.MaterialType;
        existing.NoRoofWear ??= prefab.NoRoofWear;
        existing.NoSupportWear ??= prefab.NoSupportWear;
        existing.AshDamageImmune ??= prefab.AshDamageImmune;
        existing.AshDamageResist ??= prefab.AshDamageResist;
        existing.Burnable ??= prefab.Burnable;
        existing.Supports ??= prefab.Supports;
        existing.MinToolTier ??= prefab.MinToolTier;
        existing.Tools ??= prefab.Tools;
        existing.Category ??= prefab.Category;
        existing.CustomCategory ??= prefab.CustomCategory;
        existing.CraftingStation ??= prefab.CraftingStation;
        existing.CustomCraftingStation ??= prefab.CustomCraftingStation;
        existing.RequiredItems ??= prefab.RequiredItems;
        existing.ExtendsStation ??= prefab.ExtendsStation;
        existing.CustomExtendStation ??= prefab.CustomExtendStation;
        existing.MaxStationDistance ??= prefab.MaxStationDistance;
    }
}
