/*
 * Calls VanillaShaders.AutoRegisterAllEffects each time ZNetScene.Awake finishes, as a Harmony
 * postfix.
 */
using HarmonyLib;
using UnityEngine;
using LoTRStuff.Utils;

namespace LoTRStuff.Patches
{
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    public static class ZNetSceneAwake
    {
        private static void Postfix()
        {
            VanillaShaders.AutoRegisterAllEffects();
        }
    }
}
