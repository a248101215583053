/*
 * On the first respawn request, reloads and reapplies the item, attack, creature and piece YAML
 * configs, then sets PlayerHasSpawned five seconds later through a coroutine on the Game instance.
 */
using System.Collections;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace LoTRStuff.YAML.Utils;

[HarmonyPatch(typeof(Game), nameof(Game.RequestRespawn))]
[HarmonyPriority(Priority.VeryLow)]
public static class Reload
{
  public static bool PlayerHasSpawned { get; private set; }

  [UsedImplicitly]
  static void Postfix(bool ___m_firstSpawn)
  {
    // Harmony injects Game's private m_firstSpawn field here, so later respawns skip the reloads.
    if (___m_firstSpawn)
    {
      LoTRStuffPlugin.ItemYaml?.ReloadAndApply();
      Attack.ReloadAndApply();
       Creature.ReloadAndApply();
       Piece.ReloadAndApply();

      // Delay enabling messages by 5 seconds
      Game.instance.StartCoroutine(DelayedEnableMessages());
    }
  }

  private static IEnumerator DelayedEnableMessages()
  {
    yield return new WaitForSeconds(5f);
    PlayerHasSpawned = true;
  }
}
