/*
 * Adds two console commands that write the cached shader and material lists to text files, and
 * hooks five overloads of Object.Instantiate so each newly created GameObject goes to
 * VanillaShaders.FixShadersOnInstantiateIfRegistered. That method strips "(Clone)" from the name
 * and swaps renderer materials only for registered prefabs or prefabs in loaded registered
 * bundles.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace LoTRStuff.Utils;

// Console commands for debugging
[HarmonyPatch(typeof(Terminal), "InitTerminal")]
public static class Terminal_InitTerminal_Patch
{
    /// <summary>
    /// Runs after Terminal.InitTerminal, so both commands are created only once the terminal has
    /// been set up.
    /// </summary>
    private static void Postfix()
    {
        new Terminal.ConsoleCommand("dumpshaders", "Dump all vanilla shaders to a file", args =>
        {
            VanillaShaders.DumpAllShaders();
            // The reported path matches the default that DumpAllShaders builds when given no
            // argument, so change both together.
            args.Context.AddString("Shaders dumped to BepInEx/config/VanillaShaders_Dump.txt");
            return true;
        });

        new Terminal.ConsoleCommand("dumpmaterials", "Dump all vanilla materials to a file", args =>
        {
            VanillaShaders.DumpAllMaterials();
            args.Context.AddString("Materials dumped to BepInEx/config/VanillaMaterials_Dump.txt");
            return true;
        });
    }
}

[HarmonyPatch]
public static class EffectShaderFix
{
    /// <summary>
    /// The Type array picks exactly the one-argument overload; the other postfixes below differ
    /// only in this array.
    /// </summary>
    [HarmonyPatch(typeof(UnityEngine.Object), nameof(UnityEngine.Object.Instantiate),
        new Type[] { typeof(UnityEngine.Object) })]
    [HarmonyPostfix]
    private static void Instantiate_Postfix(UnityEngine.Object __result)
    {
        // Only GameObject results are handled, so a cloned component or material returns early
        // without any shader work.
        if (__result is GameObject go)
            VanillaShaders.FixShadersOnInstantiateIfRegistered(go);
    }

    [HarmonyPatch(typeof(UnityEngine.Object), nameof(UnityEngine.Object.Instantiate),
        new Type[] { typeof(UnityEngine.Object), typeof(Vector3), typeof(Quaternion) })]
    [HarmonyPostfix]
    private static void Instantiate_PosRot_Postfix(UnityEngine.Object __result)
    {
        if (__result is GameObject go)
            VanillaShaders.FixShadersOnInstantiateIfRegistered(go);
    }

    [HarmonyPatch(typeof(UnityEngine.Object), nameof(UnityEngine.Object.Instantiate),
        new Type[] { typeof(UnityEngine.Object), typeof(Transform) })]
    [HarmonyPostfix]
    private static void Instantiate_Parent_Postfix(UnityEngine.Object __result)
    {
        if (__result is GameObject go)
            VanillaShaders.FixShadersOnInstantiateIfRegistered(go);
    }

    [HarmonyPatch(typeof(UnityEngine.Object), nameof(UnityEngine.Object.Instantiate),
        new Type[] { typeof(UnityEngine.Object), typeof(Vector3), typeof(Quaternion), typeof(Transform) })]
    [HarmonyPostfix]
    private static void Instantiate_ParentPosRot_Postfix(UnityEngine.Object __result)
    {
        if (__result is GameObject go)
            VanillaShaders.FixShadersOnInstantiateIfRegistered(go);
    }

    [HarmonyPatch(typeof(UnityEngine.Object), nameof(UnityEngine.Object.Instantiate),
        new Type[] { typeof(UnityEngine.Object), typeof(Transform), typeof(bool) })]
    [HarmonyPostfix]
    private static void Instantiate_ParentWorldSpace_Postfix(UnityEngine.Object __result)
    {
        if (__result is GameObject go)
            VanillaShaders.FixShadersOnInstantiateIfRegistered(go);
    }
}
