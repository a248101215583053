/*
 * Builder types that hold a build piece's settings as plain data: the tables it extends and at
 * what distance, the stations that craft it, its resource costs, its category and its tools. Set
 * and Add only append or overwrite fields, with no validation. A table or category outside the
 * enums is named by pairing the Custom value with a string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PieceManager
{
    public class InternalName : System.Attribute
    {
        public readonly string internalName;

        public InternalName(string internalName)
        {
            this.internalName = internalName;
        }
    }

    [JetBrains.Annotations.PublicAPI]
    public class ExtensionList
    {
        public readonly List<ExtensionConfig> ExtensionStations = new();

        /// <summary>
        /// Repeated calls add further entries rather than replacing earlier ones; the reach
        /// defaults to 5.
        /// </summary>
        public void Set(CraftingTable table, int maxStationDistance = 5)
        {
            ExtensionStations.Add(new ExtensionConfig {Table = table, maxStationDistance = maxStationDistance});
        }

        public void Set(string customTable, int maxStationDistance = 5)
        {
            ExtensionStations.Add(new ExtensionConfig
                {Table = CraftingTable.Custom, custom = customTable, maxStationDistance = maxStationDistance});
        }
    }

    [JetBrains.Annotations.PublicAPI]
    public class CraftingStationList
    {
        public readonly List<CraftingStationConfig> Stations = new();

        public void Set(CraftingTable table)
        {
            Stations.Add(new CraftingStationConfig {Table = table});
        }

        public void Set(string customTable)
        {
            Stations.Add(new CraftingStationConfig {Table = CraftingTable.Custom, custom = customTable});
        }
    }

    [JetBrains.Annotations.PublicAPI]
    public class RequiredResourcesList
    {
        public readonly List<Requirement> Requirements = new();

        public void Add(string item, int amount, bool recover)
        {
            Requirements.Add(new Requirement {itemName = item, amount = amount, recover = recover});
        }
    }

    [JetBrains.Annotations.PublicAPI]
    public class BuildingPieceCategory
    {
        public BuildPieceCategory Category;
        public string custom = "";

        public void Set(BuildPieceCategory category)
        {
            Category = category;
        }

        /// <summary>
        /// Calling the enum overload afterwards changes Category but leaves custom holding the old
        /// name.
        /// </summary>
        public void Set(string customCategory)
        {
            Category = BuildPieceCategory.Custom;
            this.custom = customCategory;
        }
    }

    [JetBrains.Annotations.PublicAPI]
    public class PieceTool
    {
        /// <summary>
        /// Being a set, adding the same tool name twice keeps one entry.
        /// </summary>
        public readonly HashSet<string> Tools = new();

        public void Add(string tool)
        {
            Tools.Add(tool);
        }
    }
}
