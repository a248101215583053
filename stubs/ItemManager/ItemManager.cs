// Stand-in for the ItemManager library (compiled into the plugin). Items are loaded from an
// asset bundle that is already loaded under that name; on ObjectDB awake they enter the item
// list and their recipes enter ObjectDB.m_recipes, and the Update calls rebuild that recipe.
// Registered prefabs enter ZNetScene on its awake. Drops are written to creature prefabs.
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ItemManager
{
    public enum CraftingTable { Disabled, Inventory, Workbench, Cauldron, Forge, ArtisanTable, StoneCutter, MageTable, BlackForge, Custom }

    public enum Configurability { Disabled, Recipe, Stats, Drop, Full }

    public class CraftingStationConfig
    {
        public CraftingTable Table = CraftingTable.Disabled;
        public int level = 1;
        public string custom;
    }

    public class Requirement
    {
        public string itemName = "";
        public int amount = 1;
        public int quality;
    }

    public class DropTarget
    {
        public string creature = "";
        public float chance;
        public int min;
        public int max;
        public bool levelMultiplier;
    }

    public class CraftingStationList
    {
        public readonly List<CraftingStationConfig> Stations = new();
    }

    public class RequiredResourceList
    {
        public readonly List<Requirement> Requirements = new();
    }

    public class DropTargets
    {
        public readonly List<DropTarget> Drops = new();

        public void Add(string creatureName, float chance, int min = 1, int? max = null, bool levelMultiplier = true) =>
            Drops.Add(new DropTarget { creature = creatureName, chance = chance, min = min, max = max ?? min, levelMultiplier = levelMultiplier });
    }

    public class ItemRecipe
    {
        public readonly RequiredResourceList RequiredItems = new();
        public readonly RequiredResourceList RequiredUpgradeItems = new();
        public readonly CraftingStationList Crafting = new();
        public int CraftAmount = 1;
        public bool RequireOnlyOneIngredient;
        public float QualityResultAmountMultiplier = 1;
        internal Recipe m_recipe;
    }

    public class LocalizeKey
    {
        public readonly Dictionary<string, string> Localizations = new();

        /// <summary>
        /// Only stores the text; the library also adds it to the game's localization.
        /// </summary>
        public LocalizeKey English(string text)
        {
            Localizations["English"] = text;
            return this;
        }
    }

    public class Item
    {
        internal static readonly List<Item> registeredItems = new();

        public readonly GameObject Prefab;
        public readonly Dictionary<string, ItemRecipe> Recipes = new() { [""] = new ItemRecipe() };
        public readonly DropTargets DropsFrom = new();
        public readonly LocalizeKey Name = new();
        public readonly LocalizeKey Description = new();
        /// <summary>
        /// Nothing in this stub reads this; the library uses it to decide which config entries it
        /// binds for the item.
        /// </summary>
        public Configurability Configurable = Configurability.Full;
        public int MaximumRequiredStationLevel = int.MaxValue;

        public Item(string assetBundleFileName, string prefabName, string folderName = "assets")
            : this(PrefabManager.RegisterAssetBundle(assetBundleFileName, folderName).LoadAsset<GameObject>(prefabName))
        {
        }

        public Item(GameObject prefab, bool skipRegistering = false)
        {
            Prefab = prefab;
            if (skipRegistering) return;
            registeredItems.Add(this);
            PrefabManager.prefabs.Add(prefab);
        }

        public RequiredResourceList RequiredItems => Recipes[""].RequiredItems;
        public RequiredResourceList RequiredUpgradeItems => Recipes[""].RequiredUpgradeItems;
        public CraftingStationList Crafting => Recipes[""].Crafting;

        public int CraftAmount
        {
            get => Recipes[""].CraftAmount;
            set => Recipes[""].CraftAmount = value;
        }

        public class SerializedRequirements
        {
            public readonly List<Requirement> Reqs;

            public SerializedRequirements(List<Requirement> reqs) => Reqs = reqs;
        }

        public void UpdateItemTableConfig(string recipeName, CraftingTable table, string customTableValue)
        {
            ItemRecipe recipe = Recipes[recipeName];
            int level = recipe.Crafting.Stations.FirstOrDefault()?.level ?? 1;
            recipe.Crafting.Stations.Clear();
            recipe.Crafting.Stations.Add(new CraftingStationConfig { Table = table, level = level, custom = customTableValue });
            UpdateRecipe(recipe);
        }

        public void UpdateStationLevel(string recipeName, int level)
        {
            ItemRecipe recipe = Recipes[recipeName];
            if (recipe.Crafting.Stations.Count == 0) recipe.Crafting.Stations.Add(new CraftingStationConfig());
            recipe.Crafting.Stations[0].level = level;
            UpdateRecipe(recipe);
        }

        public void UpdateCraftConfig(string recipeName, SerializedRequirements craftRequirements, SerializedRequirements upgradeRequirements)
        {
            ItemRecipe recipe = Recipes[recipeName];
            recipe.RequiredItems.Requirements.Clear();
            recipe.RequiredItems.Requirements.AddRange(craftRequirements.Reqs);
            recipe.RequiredUpgradeItems.Requirements.Clear();
            recipe.RequiredUpgradeItems.Requirements.AddRange(upgradeRequirements.Reqs);
            UpdateRecipe(recipe);
        }

        public void UpdateCraftAmount(string recipeName, int amount)
        {
            Recipes[recipeName].CraftAmount = amount;
            UpdateRecipe(Recipes[recipeName]);
        }

        public void UpdateRequireOneIngredient(string recipeName, bool requireOneIngredient)
        {
            Recipes[recipeName].RequireOnlyOneIngredient = requireOneIngredient;
            UpdateRecipe(Recipes[recipeName]);
        }

        public void UpdateQualityMultiplier(string recipeName, float multiplier)
        {
            Recipes[recipeName].QualityResultAmountMultiplier = multiplier;
            UpdateRecipe(Recipes[recipeName]);
        }

        /// <summary>Writes this item's drops to the creature prefabs in ZNetScene, replacing its earlier ones.</summary>
        public void UpdateCharacterDrop()
        {
            if (ZNetScene.instance == null) return;
            foreach (CharacterDrop characterDrop in ZNetScene.instance.m_prefabs.Select(p => p.GetComponent<CharacterDrop>()).Where(d => d != null))
                characterDrop.m_drops.RemoveAll(drop => drop.m_prefab == Prefab);
            foreach (DropTarget target in DropsFrom.Drops)
            {
                CharacterDrop characterDrop = ZNetScene.instance.GetPrefab(target.creature)?.GetComponent<CharacterDrop>();
                characterDrop?.m_drops.Add(new CharacterDrop.Drop
                {
                    m_prefab = Prefab, m_amountMin = target.min, m_amountMax = target.max, m_chance = target.chance, m_levelMultiplier = target.levelMultiplier
                });
            }
        }

        /// <summary>Runs the callback on the item data of every copy of this item in the world.</summary>
        public void ApplyToAllInstances(Action<ItemDrop.ItemData> callback)
        {
            foreach (ItemDrop itemDrop in UnityEngine.Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None))
                if (global::Utils.GetPrefabName(itemDrop.gameObject) == Prefab.name)
                    callback(itemDrop.m_itemData);
        }

        private void UpdateRecipe(ItemRecipe itemRecipe)
        {
            ObjectDB objectDB = ObjectDB.instance;
            if (objectDB == null) return;
            Recipe recipe = itemRecipe.m_recipe;
            if (recipe == null || !objectDB.m_recipes.Contains(recipe))
            {
                recipe = itemRecipe.m_recipe = new Recipe();
                recipe.name = "Recipe_" + Prefab.name;
                objectDB.m_recipes.Add(recipe);
            }
            CraftingStationConfig station = itemRecipe.Crafting.Stations.FirstOrDefault() ?? new CraftingStationConfig();
            recipe.m_item = Prefab.GetComponent<ItemDrop>();
            recipe.m_amount = itemRecipe.CraftAmount;
            recipe.m_enabled = station.Table != CraftingTable.Disabled;
            recipe.m_craftingStation = ZNetScene.instance?.GetPrefab(StationPrefabName(station))?.GetComponent<CraftingStation>();
            recipe.m_minStationLevel = station.level;
            recipe.m_requireOnlyOneIngredient = itemRecipe.RequireOnlyOneIngredient;
            recipe.m_qualityResultAmountMultiplier = itemRecipe.QualityResultAmountMultiplier;
            List<Requirement> craft = itemRecipe.RequiredItems.Requirements, upgrade = itemRecipe.RequiredUpgradeItems.Requirements;
            recipe.m_resources = craft.Concat(upgrade).Select(r => r.itemName).Distinct().Select(name => new Piece.Requirement
            {
                m_resItem = objectDB.GetItemPrefab(name)?.GetComponent<ItemDrop>(),
                m_amount = craft.FirstOrDefault(r => r.itemName == name)?.amount ?? 0,
                m_amountPerLevel = upgrade.FirstOrDefault(r => r.itemName == name)?.amount ?? 0,
                m_recover = true
            }).ToArray();
        }

        private static string StationPrefabName(CraftingStationConfig station) => station.Table switch
        {
            CraftingTable.Workbench => "piece_workbench",
            CraftingTable.Cauldron => "piece_cauldron",
            CraftingTable.Forge => "forge",
            CraftingTable.ArtisanTable => "piece_artisanstation",
            CraftingTable.StoneCutter => "piece_stonecutter",
            CraftingTable.MageTable => "piece_magetable",
            CraftingTable.BlackForge => "blackforge",
            CraftingTable.Custom => station.custom ?? "",
            _ => ""
        };

        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
        private static class RegisterItemsInObjectDB
        {
            private static void Postfix(ObjectDB __instance)
            {
                foreach (Item item in registeredItems)
                {
                    if (!__instance.m_items.Contains(item.Prefab)) __instance.m_items.Add(item.Prefab);
                    foreach (ItemRecipe recipe in item.Recipes.Values) item.UpdateRecipe(recipe);
                }
            }
        }
    }

    /// <summary>
    /// RegisterAssetBundle only finds a bundle already loaded under that name, ignores folderName
    /// and returns null otherwise, whereas the library loads a missing bundle from the plugin's
    /// embedded resources.
    /// </summary>
    public static class PrefabManager
    {
        internal static readonly List<GameObject> prefabs = new();

        /// <summary>Returns the bundle of that name that is already loaded, or null.</summary>
        public static AssetBundle RegisterAssetBundle(string assetBundleFileName, string folderName = "assets") =>
            AssetBundle.GetAllLoadedAssetBundles().FirstOrDefault(b => b.name == assetBundleFileName);

        public static GameObject RegisterPrefab(string assetBundleFileName, string prefabName, string folderName = "assets")
        {
            GameObject prefab = RegisterAssetBundle(assetBundleFileName, folderName).LoadAsset<GameObject>(prefabName);
            prefabs.Add(prefab);
            return prefab;
        }

        [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
        private static class RegisterPrefabsInZNetScene
        {
            private static void Prefix(ZNetScene __instance)
            {
                foreach (GameObject prefab in prefabs.Where(p => p != null && !__instance.m_prefabs.Contains(p)))
                    __instance.m_prefabs.Add(prefab);
            }
        }
    }
}
