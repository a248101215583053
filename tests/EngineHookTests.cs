/*
 * Drives the mod's hooks into game and engine calls through the test host. It covers the console
 * commands that write shader and material dumps, and the swap of bundle materials and shaders for
 * the game's own on every Instantiate overload and on effect prefabs a component refers to. It
 * also covers effect prefab registration when a ZNetScene wakes, log filters, routing of a
 * bundle's audio sources to the SFX mixer group, and ZNetScene's handling of null and destroyed
 * objects. Most checks compare by reference with Assert.Same, so a copy with the same name fails.
 */
using System.IO;
using System.Linq;
using System.Text;
using LoTRStuff.Utils;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

/// <summary>A component of another mod that refers to effects, as game components do.</summary>
public class EffectHolder : MonoBehaviour
{
    /// <summary>
    /// One prefab is held directly and one inside an EffectList. The second test expects both
    /// referenced prefabs to get the swap when the object carrying this component is instantiated.
    /// </summary>
    public EffectList m_effects = new();
    public GameObject m_trail;
}

public class EngineHookTests
{
    /// <summary>
    /// The tests pass a bundle name on the first line and one prefab per later line, with component
    /// names after it.
    /// </summary>
    private static AssetBundle LoadBundle(string text) => AssetBundle.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(text)));

    private static Shader GameShader(string name) => Resources.FindObjectsOfTypeAll<Shader>().First(s => s.name == name);

    [Fact]
    public void ConsoleCommands_DumpShadersAndMaterials_ToTheConfigFolder()
    {
        TestGame.EnsureStarted();
        // The cache is rebuilt first so both dumps list what is loaded now.
        VanillaShaders.RebuildCache();

        Assert.Equal("Shaders dumped to BepInEx/config/VanillaShaders_Dump.txt", Host.TypeInConsole("dumpshaders"));
        Assert.Equal("Materials dumped to BepInEx/config/VanillaMaterials_Dump.txt", Host.TypeInConsole("dumpmaterials"));

        string shaders = File.ReadAllText(Path.Combine(TestGame.ConfigFolder, "VanillaShaders_Dump.txt"));
        // Shaders are grouped under the text before the slash, so Custom/Creature goes under
        // Custom. Standard has no slash and is expected under (No Category).
        Assert.Contains("=== Custom ===\n  [OK] Custom/Creature (passes=1)\n  [OK] Custom/Piece (passes=1)\n", shaders);
        Assert.Contains("=== (No Category) ===\n  [OK] Standard (passes=1)\n", shaders);
        string materials = File.ReadAllText(Path.Combine(TestGame.ConfigFolder, "VanillaMaterials_Dump.txt"));
        Assert.Contains("=== Shader: Custom/Creature ===\n  [OK] creature_skin\n", materials);
        Assert.Contains("=== Shader: Custom/Piece ===\n  [OK] wood_planks\n", materials);
    }

    [Fact]
    public void RegisteredPrefabs_GetTheGamesMaterialsAndShaders_ThroughEveryInstantiate_AndTheNetViewWalk()
    {
        TestGame.EnsureStarted();
        // Materials on the LoTR/Skin shader should end up on the game's Custom/Creature.
        VanillaShaders.RegisterShaderMapping("LoTR/Skin", "Custom/Creature");
        Material gameSkin = Resources.FindObjectsOfTypeAll<Material>().First(m => m.name == "creature_skin");
        // bundleCopy is named like the game shader but is unsupported and has no passes. skinCopy
        // has a game material's name and must become that game material itself. cloth has a name
        // the game lacks, so it keeps itself but gets the game shader. mapped gets its shader
        // through the mapping above.
        Shader bundleCopy = new() { name = "Custom/Creature", isSupported = false, passCount = 0 };
        Shader customSkin = new() { name = "LoTR/Skin" };
        Material skinCopy = new(bundleCopy) { name = "creature_skin" };
        Material cloth = new(bundleCopy) { name = "goblin_cloth" };
        Material mapped = new(customSkin) { name = "goblin_mapped" };
        VanillaShaders.RebuildCache();

        GameObject prefab = ZNetScene.instance.GetPrefab("fx_lotrs_goblin_hit");
        prefab.AddComponent<MeshRenderer>().sharedMaterials = new[] { skinCopy, cloth, mapped };
        GameObject unregistered = new("rock_prop");
        unregistered.AddComponent<MeshRenderer>().sharedMaterials = new[] { skinCopy };
        Transform parent = new GameObject("parent").transform;

        System.Func<Object>[] overloads =
        {
            () => Object.Instantiate(prefab),
            () => Object.Instantiate(prefab, Vector3.zero, Quaternion.identity),
            () => Object.Instantiate(prefab, parent),
            () => Object.Instantiate(prefab, Vector3.zero, Quaternion.identity, parent),
            () => Object.Instantiate(prefab, parent, false),
        };
        foreach (System.Func<Object> instantiate in overloads)
        {
            // Both shaders are reset before each call, so each overload has to do the swap itself
            // rather than find it done by an earlier round.
            cloth.shader = bundleCopy;
            mapped.shader = customSkin;
            Material[] materials = ((GameObject)instantiate()).GetComponent<MeshRenderer>().sharedMaterials;
            Assert.Same(gameSkin, materials[0]);
            Assert.Same(GameShader("Custom/Creature"), materials[1].shader);
            Assert.Same(GameShader("Custom/Creature"), materials[2].shader);
        }
        // An object that is not among the scene's prefabs keeps its bundle material.
        Assert.Same(skinCopy, ((GameObject)Object.Instantiate(unregistered)).GetComponent<MeshRenderer>().sharedMaterials[0]);

        GameObject trail = new("trail_fx");
        trail.AddComponent<MeshRenderer>().sharedMaterials = new[] { skinCopy };
        GameObject spark = new("spark_fx");
        spark.AddComponent<MeshRenderer>().sharedMaterials = new[] { cloth };
        // cloth is reset because the last loop round left the game shader on it.
        cloth.shader = bundleCopy;
        GameObject creature = ZNetScene.instance.GetPrefab("lotrs_goblin_melee");
        EffectHolder holder = creature.AddComponent<EffectHolder>();
        holder.m_trail = trail;
        holder.m_effects.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = spark } };
        // Only the creature is instantiated, yet trail and spark themselves are checked, so the
        // swap must reach the prefabs behind EffectHolder's fields.
        Object.Instantiate(creature);
        Assert.Same(gameSkin, trail.GetComponent<MeshRenderer>().sharedMaterials[0]);
        Assert.Same(GameShader("Custom/Creature"), spark.GetComponent<MeshRenderer>().sharedMaterials[0].shader);
        Object.Destroy(holder);
    }

    [Fact]
    public void ZNetSceneAwake_RegistersEffectPrefabs_SearchAndRebuildSeeWhatIsLoaded()
    {
        TestGame.EnsureStarted();
        AssetBundle bundle = LoadBundle("game_effects\nvfx_test_torch Light\nsfx_test_wind AudioSource\ntest_rock ZNetView");
        GameObject go = new("_ZNetScene");
        // The object stays inactive so that the scene's Awake waits until m_prefabs holds both the
        // game's prefabs and the bundle's. That Awake also makes this scene ZNetScene.instance.
        go.SetActive(false);
        ZNetScene scene = go.AddComponent<ZNetScene>();
        scene.m_prefabs.AddRange(ZNetScene.instance.m_prefabs);
        scene.m_prefabs.AddRange(bundle.LoadAllAssets<GameObject>());
        go.SetActive(true);
        // The prefabs with a Light or an AudioSource are registered; the one with only a ZNetView
        // is not.
        Assert.True(VanillaShaders.IsRegistered("vfx_test_torch"));
        Assert.True(VanillaShaders.IsRegistered("sfx_test_wind"));
        Assert.False(VanillaShaders.IsRegistered("test_rock"));

        VanillaShaders.RebuildCache();
        // A shader made after RebuildCache is found only after the next rebuild, and the
        // lower-case query is expected to match it.
        new Shader { name = "Custom/Search Me" };
        Assert.Empty(VanillaShaders.SearchShaders("search me"));
        VanillaShaders.RebuildCache();
        Assert.Equal(new[] { "Custom/Search Me" }, VanillaShaders.SearchShaders("search me"));
    }

    [Fact]
    public void LogFilters_DropTheirMessages_OtherMessagesReachTheLog()
    {
        TestGame.EnsureStarted();
        // LogSince returns only what was logged after the mark. The first three messages match the
        // filters, one at each level.
        int mark = TestGame.LogMark();
        Debug.Log("PlatformUserID: Steam_123");
        Debug.LogWarning("Look rotation viewing vector is zero");
        Debug.LogError("Failed to find expected binary shader data for Custom/Creature");
        Debug.Log("a plain message");
        Debug.LogWarning("a plain warning");
        Debug.LogError("a plain error");

        string log = TestGame.LogSince(mark);
        Assert.DoesNotContain("PlatformUserID", log);
        Assert.DoesNotContain("Look rotation", log);
        Assert.DoesNotContain("binary shader data", log);
        Assert.Contains("[Info   : Unity Log] a plain message", log);
        Assert.Contains("[Warning: Unity Log] a plain warning", log);
        Assert.Contains("[Error  : Unity Log] a plain error", log);
    }

    [Fact]
    public void AudioManAwake_RoutesTheMmBundlesAudioSourcesToSfx()
    {
        TestGame.EnsureStarted();
        AudioMixerGroup sfx = new() { name = "SFX" };
        // Builds an AudioMan while inactive and gives its mixer the Music and SFX groups. It then
        // activates it, so Awake runs with the mixer in place.
        AudioMan Awake()
        {
            GameObject go = new("_AudioMan");
            go.SetActive(false);
            AudioMan audio = go.AddComponent<AudioMan>();
            audio.m_masterMixer = new AudioMixer();
            audio.m_masterMixer.m_groups.AddRange(new[] { new AudioMixerGroup { name = "Music" }, sfx });
            go.SetActive(true);
            return audio;
        }
        int mark = TestGame.LogMark();
        Assert.Same(Awake(), AudioMan.instance);
        Assert.Equal("", TestGame.LogSince(mark));

        AssetBundle mm = LoadBundle("mm_bundle\nmm_footsteps ZNetView AudioSource\nmm_music AudioSource ParticleSystem");
        // A second AudioMan wakes once the mm bundle is loaded; both of its prefabs carry an
        // AudioSource.
        Awake();

        AudioSource[] sources = mm.LoadAllAssets<GameObject>().SelectMany(p => p.GetComponentsInChildren<AudioSource>(true)).ToArray();
        Assert.Equal(2, sources.Length);
        Assert.All(sources, s => Assert.Same(sfx, s.outputAudioMixerGroup));
        // The AudioSource on a game prefab outside the bundle keeps no mixer group.
        Assert.Null(ZNetScene.instance.GetPrefab("sfx_lotrs_orc_hit").GetComponent<AudioSource>().outputAudioMixerGroup);
    }

    [Fact]
    public void ZNetScene_DropsNullObjectsAndDestroyedInstances_BeforeWalkingThem()
    {
        TestGame.EnsureStarted();
        GameObject live = (GameObject)Object.Instantiate(ZNetScene.instance.GetPrefab("lotrs_uruk"));
        ZDO zdo = live.GetComponent<ZNetView>().GetZDO();
        Object.Destroy(live);
        // The entry outlives Destroy, and CreateDestroyObjects is expected to drop it.
        Assert.True(ZNetScene.instance.m_instances.ContainsKey(zdo));

        ZNetScene.instance.CreateDestroyObjects();
        Assert.False(ZNetScene.instance.m_instances.ContainsKey(zdo));

        System.Collections.Generic.List<ZDO> near = new(ZNetScene.instance.m_instances.Keys) { null };
        System.Collections.Generic.List<ZDO> distant = new() { null };
        int count = ZNetScene.instance.m_instances.Count;
        // The stub's RemoveObjects throws on a null ZDO. This call passes only if the nulls are
        // first taken out of both lists in place, which the asserts check along with the unchanged
        // instance count.
        ZNetScene.instance.RemoveObjects(near, distant);
        Assert.DoesNotContain(null, near);
        Assert.Empty(distant);
        Assert.Equal(count, ZNetScene.instance.m_instances.Count);
    }
}
