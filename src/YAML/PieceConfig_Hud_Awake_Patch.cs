/*
 * Reloads and reapplies the piece YAML configuration when the HUD wakes, after other Hud.Awake
 * postfixes.
 */
using HarmonyLib;
using UnityEngine;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;

namespace LoTRStuff.YAML;

[HarmonyPatch(typeof(Hud), nameof(Hud.Awake))]
[HarmonyPriority(Priority.Last)]
public static class PieceConfig_Hud_Awake_Patch
{
  static void Postfix() => Piece.ReloadAndApply();
}
