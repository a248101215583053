// Stand-in for the rest of the PieceManager library (compiled into the plugin beside
// src/PieceManager/Piece.cs): the build piece, its enums, and custom build categories, which
// become tabs on the HUD.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using UnityEngine;

namespace PieceManager
{
    public enum CraftingTable { None, Inventory, Workbench, Cauldron, Forge, ArtisanTable, StoneCutter, MageTable, BlackForge, Custom }

    public enum BuildPieceCategory { Misc, Crafting, BuildingWorkbench, BuildingStonecutter, Furniture, Feasts, Food, Meads, All = 100, Custom }

    public class CraftingStationConfig
    {
        public CraftingTable Table;
        public string custom;
    }

    public class ExtensionConfig
    {
        public CraftingTable Table;
        public float maxStationDistance = 5;
        public string custom;
    }

    public class Requirement
    {
        public string itemName;
        public int amount = 1;
        public bool recover;
    }

    public struct SpecialProperties
    {
        public bool AdminOnly;
    }

    public class BuildPiece
    {
        public static bool ConfigurationEnabled = true;
        public static BaseUnityPlugin _plugin;

        public GameObject Prefab;
        public SpecialProperties SpecialProperties;
        public readonly RequiredResourcesList RequiredItems = new();
        public readonly CraftingStationList Crafting = new();
        public readonly BuildingPieceCategory Category = new();
        public readonly PieceTool Tool = new();
    }

    public static class PiecePrefabManager
    {
        private static readonly List<string> customCategories = new();
        public static bool CategoryRefreshNeeded;

        /// <summary>A custom category gets its own value after the game's categories.</summary>
        public static Piece.PieceCategory GetCategory(string name)
        {
            if (!customCategories.Contains(name))
            {
                customCategories.Add(name);
                CategoryRefreshNeeded = true;
            }
            return Piece.PieceCategory.Max + customCategories.IndexOf(name);
        }

        /// <summary>Gives each custom category a tab on the HUD's build menu.</summary>
        public static void CreateCategoryTabs()
        {
            if (!CategoryRefreshNeeded || Hud.instance == null) return;
            CategoryRefreshNeeded = false;
            List<GameObject> tabs = Hud.instance.m_pieceCategoryTabs.ToList();
            foreach (string name in customCategories.Where(c => tabs.All(t => t.name != c)))
                tabs.Add(new GameObject(name));
            Hud.instance.m_pieceCategoryTabs = tabs.ToArray();
        }
    }
}
