/*
 * Holds one piece's settings as plain settable properties with no logic of its own; nullable value
 * types let an unset setting stay null, distinct from false or zero.
 */
using System.Collections.Generic;

namespace LoTRStuff.YAML
{
    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool? AdminOnly { get; set; }
        public int? Comfort { get; set; }
        public float? Health { get; set; }
        /// <summary>
        /// Keys and values are both raw strings, and nothing here checks or parses them.
        /// </summary>
        public Dictionary<string, string> DamageModifiers { get; set; }
        public string MaterialType { get; set; }
        public bool? NoRoofWear { get; set; }
        public bool? NoSupportWear { get; set; }
        public bool? AshDamageImmune { get; set; }
        public bool? AshDamageResist { get; set; }
        public bool? Burnable { get; set; }
        public bool? Supports { get; set; }
        public int? MinToolTier { get; set; }
        public string Tools { get; set; }
        public string Category { get; set; }
        public string CustomCategory { get; set; }
        public string CraftingStation { get; set; }
        public string CustomCraftingStation { get; set; }
        /// <summary>
        /// Nothing here rejects zero or negative int values.
        /// </summary>
        public Dictionary<string, int> RequiredItems { get; set; }
        public string ExtendsStation { get; set; }
        public string CustomExtendStation { get; set; }
        /// <summary>
        /// Unset stays null rather than zero.
        /// </summary>
        public float? MaxStationDistance { get; set; }
    }
}
