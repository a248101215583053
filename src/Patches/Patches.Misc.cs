/*
 * Harmony patches for several separate game methods. They route the mod bundle's audio through the
 * SFX mixer group and let tamed characters wall-run instead of slide. They also drop two kinds of
 * log message and strip null entries from ZNetScene's object lists and instance map before the
 * game walks them. Each patch is a prefix or postfix on its own method, and no patch shares state
 * with another.
 */
using BepInEx.Logging;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using LoTRStuff.Registration;
using LoTRStuff.Utils;
using System.Linq;
using System.Collections.Generic;
using System;


namespace LoTRStuff.Patches
{
    public static class Misc
    {
        [HarmonyPatch]
        public static class AudioPatches
        {
            /// <summary>
            /// Runs after AudioMan.Awake, once the master mixer exists, and points the mod's
            /// prefabs at the first mixer group matching "SFX".
            /// </summary>
            [HarmonyPatch(typeof(AudioMan), "Awake")]
            [HarmonyPostfix, UsedImplicitly]
            private static void AudioMan_Awake_Postfix(AudioMan __instance)
            {
                // Any exception from the mixer lookup or the bundle loading is caught and
                // discarded, so AudioMan's startup carries on whatever happens here.
                try
                {
                    // Find the SFX group from the global AudioMixer
                    var groups = __instance.m_masterMixer.FindMatchingGroups("SFX");
                    if (groups == null || groups.Length == 0) return;

                    var sfxGroup = groups[0];
                    // Only GameObjects from the "mm_bundle" asset bundle are rerouted; audio
                    // sources elsewhere are not touched.
                    var mmBundle = CreatureManager.PrefabManager.RegisterAssetBundle("mm_bundle", "assets");
                    var allPrefabs = mmBundle.LoadAllAssets<GameObject>();

                    foreach (var prefab in allPrefabs)
                    {
                        if (prefab == null) continue;

                        // Recursively find all AudioSources under this prefab
                        var audioSources = prefab.GetComponentsInChildren<AudioSource>(true);
                        // The lookup above passes true, so sources on inactive child objects are
                        // rerouted as well.
                        foreach (var src in audioSources)
                        {
                            if (src == null) continue;
                            src.outputAudioMixerGroup = sfxGroup;
                        }
                    }
                }
                catch
                {
                }
            }
        }
    
        [HarmonyPatch(typeof(Character), "ApplySlide")]
        private static class Character_ApplySlide_Patch
        {
            /// <summary>
            /// Stores the velocity that came into ApplySlide in Harmony's __state so the postfix
            /// can still see it after the original has changed currentVel.
            /// </summary>
            [UsedImplicitly]
            private static void Prefix(ref Vector3 currentVel, out Vector3 __state)
            {
                __state = currentVel;
            }

            /// <summary>
            /// Untamed characters keep the game's result. For tamed ones the slide is undone:
            /// slippage goes to zero, the character is flagged as wall running and not sliding, and
            /// currentVel gets back its saved value, discarding whatever ApplySlide did.
            /// </summary>
            [UsedImplicitly]
            private static void Postfix(Character __instance, ref Vector3 currentVel, Vector3 __state)
            {
                if (!__instance.IsTamed()) return;

                __instance.m_slippage = 0;
                __instance.m_wallRunning = true;
                __instance.m_sliding = false;

                // Keep the original velocity
                currentVel = __state;
            }
        }

        [HarmonyPatch(typeof(Character), "CanWallRun")]
        private static class Character_CanWallRun_Patch
        {
            [UsedImplicitly]
            private static void Postfix(Character __instance, ref bool __result)
            {
                // A tamed character can always wall-run; for any other, the game's own answer
                // stands.
                __result = __result || __instance.IsTamed();
            }
        }

        [HarmonyPatch(typeof(UnityEngine.Debug))]
        private static class DebugPatch
        {
            /// <summary>
            /// Applies to the Debug.Log(object) overload only. Returning false makes Harmony skip
            /// the original, so any message containing "PlatformUserID" is never logged, while a
            /// null message passes through.
            /// </summary>
            [HarmonyPatch("Log", new Type[] { typeof(object) })]
            private static bool Prefix(object message)
            {
                // Check if the message contains "PlatformUserID"
                if (message?.ToString().Contains("PlatformUserID") == true)
                {
                    return false; // Skip the original Log method call
                }
                return true; // Allow the original Log method to run
            }
        }
        
        [HarmonyPatch(typeof(UnityEngine.Debug), nameof(UnityEngine.Debug.LogWarning), new Type[] { typeof(object) })]
        private static class LogWarningFilter
        {
            // Same pattern for LogWarning(object): only warnings containing the zero look-rotation
            // text are dropped.
            private static bool Prefix(object message)
            {
                // Suppress specific warning messages
                if (message?.ToString().Contains("Look rotation viewing vector is zero") == true)
                {
                    return false; // Skip original method
                }

                return true; // Allow other warnings
            }
        }
        
        [HarmonyPatch(typeof(ZNetScene), "RemoveObjects")]
        private static class ZNetScene_RemoveObjects_Patch
        {
            // Prefix: Check for null entries in the lists before processing
            private static void Prefix(List<ZDO> currentNearObjects, List<ZDO> currentDistantObjects)
            {
                // Remove null entries from both lists to prevent iteration over null entries
                currentNearObjects?.RemoveAll(zdo => zdo == null);
                // RemoveAll edits the caller's lists in place, so the original method then
                // iterates the filtered lists; a null list is left alone.
                currentDistantObjects?.RemoveAll(zdo => zdo == null);
            }
        }
        
        [HarmonyPatch(typeof(ZNetScene), "CreateDestroyObjects")]
        private static class ZNetScene_CreateDestroyObjects_Patch
        {
            // Prefix: Check for null values in m_instances and remove them
            private static void Prefix(ZNetScene __instance)
            {
                if (__instance.m_instances == null) return;

                // Keys are gathered first and removed in a second loop, because changing the
                // collection inside the foreach would break its enumeration.
                var keysToRemove = new List<ZDO>();
                foreach (var entry in __instance.m_instances)
                {
                    if (entry.Key == null || entry.Value == null)
                    {
                        keysToRemove.Add(entry.Key);
                    }
                }

                foreach (var key in keysToRemove)
                {
                    __instance.m_instances.Remove(key);
                }
            }
        }
    }

}
