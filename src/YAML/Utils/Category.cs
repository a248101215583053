/*
 * Sorts prefabs into display categories by case-insensitive substring checks on their names, with
 * a fixed category order for grouping.
 */
using System.Collections.Generic;

namespace LoTRStuff.YAML.Utils;

public static class Category
{
  public static string GetCategory(string prefabName)
  {
    string nameLower = prefabName.ToLower();
    // Runs before the monster check, so a name containing both "elf" and "orc" counts as
    // Humanoids.
    if (nameLower.Contains("dwarf") || nameLower.Contains("elf") || nameLower.Contains("oathbreaker")) return "Humanoids";
    if (nameLower.Contains("goblin") || nameLower.Contains("orc") || nameLower.Contains("uruk")) return "Monsters";

    return "Other";
  }
  public static readonly List<string> CategoryOrder = new() { "Humanoids", "Monsters", "Other" };
}
