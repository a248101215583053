// Stand-in for the game's scene and world classes: the prefab scene, net views, the game
// session, HUD, audio manager, effect lists, build pieces and helpers. Plain behaviour only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;

public static class StringExtensionMethods
{
    /// <summary>A hash that stays the same across runs and machines.</summary>
    public static int GetStableHashCode(this string str)
    {
        // The game's GetStableHashCode uses a different formula, so hashes from this stub need not
        // equal the game's.
        unchecked
        {
            int hash = (int)2166136261;
            foreach (char c in str) hash = (hash ^ c) * 16777619;
            return hash;
        }
    }
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject) => gameObject.name.Replace("(Clone)", "").Trim();
}

public class Localization
{
    public static Localization instance { get; } = new();

    /// <summary>No translations are loaded, so text comes back as it is.</summary>
    public string Localize(string text) => text;
}

public class ZDO
{
}

public class ZNetView : MonoBehaviour
{
    public ZDO m_zdo;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_zdo = new ZDO();
        if (ZNetScene.instance != null) ZNetScene.instance.m_instances[m_zdo] = this;
    }

    public ZDO GetZDO() => m_zdo;

    public string GetPrefabName() => Utils.GetPrefabName(gameObject);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new();
    public Dictionary<int, GameObject> m_namedPrefabs = new();
    public Dictionary<ZDO, ZNetView> m_instances = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(string name) => m_namedPrefabs.TryGetValue(name.GetStableHashCode(), out GameObject prefab) ? prefab : null;

    /// <summary>Destroys the instances whose objects are in neither list any more.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveObjects(List<ZDO> currentNearObjects, List<ZDO> currentDistantObjects)
    {
        HashSet<ZDO> keep = new();
        foreach (ZDO zdo in currentNearObjects.Concat(currentDistantObjects))
            keep.Add(zdo ?? throw new NullReferenceException("ZDO is null"));
        foreach (KeyValuePair<ZDO, ZNetView> entry in m_instances.Where(e => !keep.Contains(e.Key)).ToList())
        {
            Destroy(entry.Value.gameObject);
            m_instances.Remove(entry.Key);
        }
    }

    /// <summary>Keeps every instance whose object is still there: walks the instances, then removes the rest.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateDestroyObjects()
    {
        List<ZDO> near = new();
        foreach (KeyValuePair<ZDO, ZNetView> entry in m_instances)
            if (entry.Value.gameObject.activeSelf) near.Add(entry.Key);
        RemoveObjects(near, new List<ZDO>());
    }
}

public class Game : MonoBehaviour
{
    public static Game instance;

    public bool m_firstSpawn = true;

    private void Awake() => instance = this;

    /// <summary>
    /// Empty in this stub, so no respawn is scheduled. The game's version records the request and
    /// acts on it after the delay.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RequestRespawn(float delay, bool afterDeath = false)
    {
    }

    /// <summary>Spawns the local player; the host calls it after requesting the respawn.</summary>
    public Player SpawnPlayer()
    {
        m_firstSpawn = false;
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        return Player.m_localPlayer;
    }
}

public class Hud : MonoBehaviour
{
    public static Hud instance;

    public GameObject[] m_pieceCategoryTabs = Array.Empty<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => instance = this;
}

public class AudioMan : MonoBehaviour
{
    public static AudioMan instance;

    public AudioMixer m_masterMixer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => instance = this;
}

[Serializable]
public class EffectList
{
    public EffectData[] m_effectPrefabs = Array.Empty<EffectData>();

    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new();
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class StationExtension : MonoBehaviour
{
    public CraftingStation m_craftingStation;
    public float m_maxStationDistance;
}

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc, Crafting, BuildingWorkbench, BuildingStonecutter, Furniture, Feasts, Food, Meads, Max }

    public string m_name = "";
    public string m_description = "";
    public PieceCategory m_category;
    public int m_comfort;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = Array.Empty<Requirement>();

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel;
        public bool m_recover = true;
    }
}

public class WearNTear : MonoBehaviour
{
    public enum MaterialType { Wood, Stone, Iron, HardWood, Marble, Ashstone, Ancient }

    public float m_health;
    public MaterialType m_materialType;
    public bool m_noRoofWear;
    public bool m_noSupportWear;
    public bool m_ashDamageImmune;
    public bool m_ashDamageResist;
    public bool m_burnable;
    public bool m_supports;
    public int m_minToolTier;
    public HitData.DamageModifiers m_damages;
}
