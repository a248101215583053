/*
 * Builds a creature's display name by localizing the prefab's Character name token and trimming
 * whitespace.
 */
using UnityEngine;

namespace LoTRStuff.Utils;

public class Functions
{
  internal static string GetLocalized(CreatureManager.Creature creature)
  {
    var token = creature.Prefab.GetComponent<Character>().m_name;
    var localized = Localization.instance.Localize(token).Trim();
    return localized;
  }
}
