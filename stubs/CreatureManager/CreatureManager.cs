// Stand-in for the CreatureManager library (compiled into the plugin). A creature is loaded from
// an asset bundle that is already loaded under that name and its prefab enters ZNetScene on its
// awake. It holds the spawn settings that the plugin sets and reads back; nothing spawns here.
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace CreatureManager
{
    public enum SpawnTime { Day, Night, Always }

    public enum SpawnArea { Center, Edge, Everywhere }

    public enum Forest { Yes, No, Both }

    public enum GlobalKey { None, KilledEikthyr, KilledTheElder, KilledBonemass, KilledModer, KilledYagluth }

    public enum Weather { None, ClearSkies, Rain, Thunderstorm, Snow, Mist }

    public struct Range
    {
        public float min;
        public float max;

        public Range(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    public class Drop
    {
        public Range Amount;
        public float DropChance;
    }

    public class DropList
    {
        public readonly Dictionary<string, Drop> drops = new();

        public Drop this[string prefabName] => drops.TryGetValue(prefabName, out Drop drop) ? drop : drops[prefabName] = new Drop();
    }

    public class Creature
    {
        internal static readonly List<Creature> registeredCreatures = new();

        public readonly GameObject Prefab;
        public readonly DropList Drops = new();
        public bool ConfigurationEnabled;
        public bool CanSpawn;
        public bool CanBeTamed;
        public string FoodItems;
        public Character.Faction Faction;
        public Heightmap.Biome Biome;
        public SpawnTime SpecificSpawnTime;
        public SpawnArea SpecificSpawnArea;
        public Forest ForestSpawn;
        public GlobalKey RequiredGlobalKey;
        public Weather RequiredWeather;
        public Range RequiredAltitude;
        public Range RequiredOceanDepth;
        public Range GroupSize;
        public int CheckSpawnInterval;
        public float SpawnChance;
        public float SpawnAltitude;
        public int Maximum;
        public bool CanHaveStars;
        public bool AttackImmediately;

        public Creature(string assetBundleFileName, string prefabName, string folderName = "assets")
        {
            // PrefabManager here only finds a bundle already loaded under that name and ignores
            // folderName, so a missing bundle makes LoadAsset throw a NullReferenceException; the
            // library falls back to loading it from the plugin's embedded resources.
            Prefab = PrefabManager.RegisterAssetBundle(assetBundleFileName, folderName).LoadAsset<GameObject>(prefabName);
            registeredCreatures.Add(this);
        }

        [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
        private static class RegisterCreaturesInZNetScene
        {
            private static void Prefix(ZNetScene __instance)
            {
                foreach (GameObject prefab in registeredCreatures.Select(c => c.Prefab).Where(p => p != null && !__instance.m_prefabs.Contains(p)))
                    __instance.m_prefabs.Add(prefab);
            }
        }
    }

    public static class PrefabManager
    {
        /// <summary>Returns the bundle of that name that is already loaded, or null.</summary>
        public static AssetBundle RegisterAssetBundle(string assetBundleFileName, string folderName = "assets") =>
            AssetBundle.GetAllLoadedAssetBundles().FirstOrDefault(b => b.name == assetBundleFileName);
    }
}
