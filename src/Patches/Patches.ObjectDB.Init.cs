using HarmonyLib;
using LoTRStuff.Registration;

namespace LoTRStuff.Patches
{
    /// <summary>
    /// Runs after other postfixes on ObjectDB.Awake, so their prefabs are already in the database.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), "Awake"), HarmonyPriority(Priority.Last)]
    public static class ObjectDBInit
    {
        private static void Postfix(ObjectDB __instance)
        {
            // Safety check: ensure vanilla items are loaded before proceeding
            if (__instance.GetItemPrefab("Wood") == null)
            {
                return; // ObjectDB not fully initialized yet
            }

            // Now that the full ObjectDB is loaded with references, capture any additional defaults and create final YAML files
            Creature.RefreshConfigsFromPrefabs();
            Registration.Attack.RefreshConfigsFromPrefabs();
            Item.RefreshConfigsFromPrefabs();
            Registration.Piece.RefreshConfigsFromPrefabs();
        }
    }
}
