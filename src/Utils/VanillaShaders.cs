using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace LoTRStuff.Utils;

/// <summary>
/// Static registry and cache for shader repair. All state is static and unsynchronized, so every
/// entry point expects to run on Unity's main thread.
/// </summary>
public static class VanillaShaders
{
    private static readonly HashSet<string> s_registeredPrefabs = new();       // prefab names
    private static readonly HashSet<string> s_registeredBundles = new();       // bundle names
    private static readonly Dictionary<string, string> s_shaderNameMapping = new();
    private static readonly Dictionary<string, Shader> s_shaderCache = new();
    private static readonly Dictionary<string, Material> s_materialCache = new();
    /// <summary>
    /// Cleared at the start of each FixShaders call, so it only guards against revisiting an object
    /// within a single walk, not across calls.
    /// </summary>
    private static HashSet<int> s_processedObjects = new();

    /// <summary>
    /// Register an asset bundle by name. Every prefab in it gets shader fixes automatically.
    /// </summary>
    public static void RegisterAssetBundle(string bundleName)
    {
        s_registeredBundles.Add(bundleName);
    }

    /// <summary>
    /// Register a single prefab by prefab name.
    /// </summary>
    public static void RegisterPrefab(string prefabName)
    {
        s_registeredPrefabs.Add(prefabName);
    }

    /// <summary>
    /// Walk ZNetScene.m_namedPrefabs and auto-register any prefab that has
    /// an EffectList, or a direct ParticleSystem/Light/AudioSource component.
    /// Must be called after ZNetScene is initialized (post-FejdStartup).
    /// </summary>
    public static void AutoRegisterAllEffects()
    {
        if (ZNetScene.instance == null)
        {
            UnityEngine.Debug.LogWarning("[VanillaShaders] ZNetScene not ready - cannot auto-register effects. Call this after ZNetScene is initialized.");
            return;
        }

        // Counted but never reported; it only tracks how many prefabs this pass added.
        var registered = 0;

        foreach (var kvp in ZNetScene.instance.m_namedPrefabs)
        {
            var prefab = kvp.Value;
            if (prefab == null) continue;

            var prefabName = prefab.name;

            // Prefabs already registered, whether by hand or by an earlier pass, are skipped, so
            // calling this again only adds new ones.
            if (s_registeredPrefabs.Contains(prefabName))
                continue;

            // GetComponentInChildren also matches components on the root and includes only active
            // children, so an effect whose parts all sit on inactive children is not detected.
            bool isEffect = prefab.GetComponentInChildren<ParticleSystem>() != null
                         || prefab.GetComponentInChildren<Light>() != null
                         || prefab.GetComponentInChildren<AudioSource>() != null
                         || prefab.GetComponent<EffectList>() != null;

            if (isEffect)
            {
                s_registeredPrefabs.Add(prefabName);
                registered++;
            }
        }

    }

    /// <summary>
    /// Map a custom shader name to a vanilla shader name.
    /// </summary>
    public static void RegisterShaderMapping(string customShaderName, string vanillaShaderName)
    {
        // Later registrations overwrite earlier ones for the same custom name; only one hop is
        // followed, so mapping to another mapped name is not chained.
        s_shaderNameMapping[customShaderName] = vanillaShaderName;
    }

    /// <summary>
    /// Register multiple shader name mappings at once.
    /// </summary>
    public static void RegisterShaderMappings(Dictionary<string, string> mappings)
    {
        foreach (var mapping in mappings)
            s_shaderNameMapping[mapping.Key] = mapping.Value;
    }

    /// <summary>
    /// Check if a prefab is registered.
    /// </summary>
    public static bool IsRegistered(string prefabName)
    {
        return s_registeredPrefabs.Contains(prefabName);
    }

    // ========================================================
    // SETUP - Log filter, Harmony patch, cache building
    // ========================================================

    private static bool s_logFilterInitialized;
    private static bool s_patchInitialized;
    private static bool s_cacheBuilt;
    private static int s_totalFixed;

    /// <summary>
    /// Install both the log filter (suppresses Unity shader spam) and the ZNetView.Awake Harmony patch.
    /// </summary>
    public static void InitLogFilter()
    {
        // Setting the flag before patching means a failed patch is not retried on a second call.
        if (s_logFilterInitialized) return;
        s_logFilterInitialized = true;

        var bepinexHarmony = new Harmony("LoTRStuff.VanillaShaders.LogFilter");

        // Looked up by name through reflection, so if that BepInEx type or method is absent the
        // filter is silently skipped while the ZNetView patch still installs.
        var unityLogSourceType = Type.GetType("BepInEx.Logging.UnityLogSource, BepInEx");
        if (unityLogSourceType != null)
        {
            var logMethod = unityLogSourceType.GetMethod("OnUnityLogMessageReceived",
                BindingFlags.NonPublic | BindingFlags.Static);
            if (logMethod != null)
            {
                bepinexHarmony.Patch(logMethod,
                    prefix: new HarmonyMethod(typeof(VanillaShaders), nameof(FilterUnityLogMessage)));
            }
        }

        // Always true at this point because the method returns early on its own flag; it only
        // protects against a future separate caller.
        if (!s_patchInitialized)
        {
            s_patchInitialized = true;

            // Patch ZNetView.Awake to fix shaders on all instantiated prefabs
            var znetAwake = typeof(ZNetView).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
            if (znetAwake != null)
            {
                bepinexHarmony.Patch(znetAwake,
                    postfix: new HarmonyMethod(typeof(VanillaShaders), nameof(OnZNetViewAwake)));
            }
        }
    }

    private static void OnZNetViewAwake(ZNetView __instance)
    {
        if (__instance == null) return;

        // Uses the game's prefab-name helper so that clone suffixes on the instance do not stop
        // the name from matching a registered prefab.
        var prefabName = global::Utils.GetPrefabName(__instance.gameObject);
        if (s_registeredPrefabs.Contains(prefabName) || IsPrefabFromRegisteredBundle(prefabName))
        {
            FixShaders(__instance.gameObject);
        }
    }

    /// <summary>
    /// Scans every loaded bundle for each registered bundle on each call. A hit is cached into
    /// s_registeredPrefabs so later lookups for that name take the fast HashSet path.
    /// </summary>
    private static bool IsPrefabFromRegisteredBundle(string prefabName)
    {
        // Check if any registered bundle contains this prefab
        foreach (var bundleName in s_registeredBundles)
        {
            // Try to find the loaded asset bundle by checking loaded bundles
            var loadedBundle = AssetBundle.GetAllLoadedAssetBundles().FirstOrDefault(b => b.name == bundleName);
            // AssetBundle.Contains matches asset names, so this assumes the instance's prefab name
            // equals an asset name inside the bundle.
            if (loadedBundle != null && loadedBundle.Contains(prefabName))
            {
                s_registeredPrefabs.Add(prefabName);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Filter Unity log messages to suppress "Failed to find expected binary shader data" warnings.
    /// </summary>
    private static bool FilterUnityLogMessage(string message)
    {
        // A Harmony prefix returning false skips the original log handler, so the matching message
        // never reaches BepInEx logs.
        if (message != null && message.Contains("Failed to find expected binary shader data"))
        {
            return false; // Suppress this message
        }
        return true; // Allow other messages through
    }

    /// <summary>
    /// Build a cache of ALL available materials and shaders in the game.
    /// Called once on first use.
    /// </summary>
    private static void BuildShaderCache()
    {
        // Built once; assets loaded later are not seen until RebuildCache is called.
        if (s_cacheBuilt) return;

        // Find all shaders, PREFER supported shaders when duplicates exist
        var allShaders = Resources.FindObjectsOfTypeAll<Shader>();
        var unsupportedShaders = new Dictionary<string, Shader>();

        foreach (var shader in allShaders)
        {
            if (shader == null || string.IsNullOrEmpty(shader.name))
                continue;

            // A shader counts as usable only if the platform supports it and it has at least one
            // pass. For example, a name present as both a stub and a real shader resolves to the
            // real one whatever order FindObjectsOfTypeAll returns them in.
            bool isSupported = shader.isSupported && shader.passCount > 0;

            if (isSupported)
            {
                // Always update with supported shader (overwrite any unsupported)
                s_shaderCache[shader.name] = shader;
            }
            else
            {
                // Only store unsupported if we don't have this shader at all
                if (!s_shaderCache.ContainsKey(shader.name))
                {
                    unsupportedShaders[shader.name] = shader;
                }
            }
        }

        // Add back any unsupported shaders we don't have supported versions for
        foreach (var kvp in unsupportedShaders)
        {
            if (!s_shaderCache.ContainsKey(kvp.Key))
            {
                s_shaderCache[kvp.Key] = kvp.Value;
            }
        }

        // Find all materials, PREFER supported shaders when duplicates exist
        var allMaterials = Resources.FindObjectsOfTypeAll<Material>();
        var unsupportedMaterials = new Dictionary<string, Material>();

        foreach (var material in allMaterials)
        {
            if (material == null || string.IsNullOrEmpty(material.name))
                continue;

            var matShader = material.shader;
            if (matShader == null)
                continue;

            bool isSupported = matShader.isSupported && matShader.passCount > 0;

            // Skip instanced materials
            if (material.name.Contains("(Instance)"))
                continue;

            if (isSupported)
            {
                // Always update with supported shader (overwrite any unsupported)
                s_materialCache[material.name] = material;
            }
            else
            {
                // Only store unsupported if we don't have this material at all
                if (!s_materialCache.ContainsKey(material.name))
                {
                    unsupportedMaterials[material.name] = material;
                }
            }
        }

        // Add back any unsupported materials we don't have supported versions for
        foreach (var kvp in unsupportedMaterials)
        {
            if (!s_materialCache.ContainsKey(kvp.Key))
            {
                s_materialCache[kvp.Key] = kvp.Value;
            }
        }

        s_cacheBuilt = true;
    }

    /// <summary>
    /// Recursively fix all shaders and material shaders on renderers within a GameObject hierarchy.
    /// This includes ParticleSystems, MeshRenderers, EffectList prefabs, and all nested children.
    /// </summary>
    public static void FixShaders(GameObject gameObject)
    {
        if (gameObject == null) return;

        // Build cache on first use
        BuildShaderCache();

        // Reset per root call. A nested FixShaders call made during a walk would clear the visited
        // set of the outer walk.
        s_processedObjects.Clear();
        s_totalFixed = 0;
        FixShadersRecursive(gameObject, 0);
    }

    private static void FixShadersRecursive(GameObject gameObject, int depth)
    {
        // The depth limit of 10 bounds prefab-to-prefab recursion through reflected fields, in
        // addition to the visited-ID check.
        if (gameObject == null || depth > 10) return;

        // Track processed GameObjects to avoid infinite loops
        var goId = gameObject.GetInstanceID();
        if (s_processedObjects.Contains(goId)) return;
        s_processedObjects.Add(goId);

        // FIRST: Fix any Renderer components directly on THIS GameObject
        FixRenderersOnObject(gameObject);

        // Then walk through all components using reflection to find references
        var allComponents = gameObject.GetComponentsInChildren<Component>(true);
        foreach (var component in allComponents)
        {
            if (component == null) continue;

            FindAndFixReferences(component, depth);
        }
    }

    private static void FindAndFixReferences(Component component, int depth)
    {
        if (component == null) return;

        var componentType = component.GetType();

        var fields = componentType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (var field in fields)
        {
            // Any getter or field that throws is swallowed so one bad component does not abort the
            // whole walk.
            try
            {
                var value = field.GetValue(component);
                if (value == null) continue;

                // GameObject (e.g., m_prefab in EffectList.EffectData)
                if (value is GameObject fieldGo)
                {
                    FixShadersRecursive(fieldGo, depth + 1);
                    continue;
                }
                // Material (e.g., material fields)
                if (value is Material fieldMaterial)
                {
                    FixMaterial(fieldMaterial);
                    continue;
                }
                // GameObject[]
                if (value is GameObject[] goArray)
                {
                    foreach (var go in goArray) FixShadersRecursive(go, depth + 1);
                    continue;
                }
                // Material[]
                if (value is Material[] matArray)
                {
                    foreach (var mat in matArray) FixMaterial(mat);
                    continue;
                }
                // EffectList - iterate its entries
                if (value is EffectList effectList)
                {
                    FixEffectList(effectList, depth);
                    continue;
                }

                // Generic IList - catch any collection of objects with m_prefab
                if (value is System.Collections.IList fieldList && fieldList.Count > 0)
                {
                    foreach (var item in fieldList)
                    {
                        if (item == null) continue;
                        var itemType = item.GetType();
                        var prefabField = itemType.GetField("m_prefab");
                        if (prefabField != null)
                        {
                            var prefabValue = prefabField.GetValue(item);
                            if (prefabValue is GameObject prefabGo)
                                FixShadersRecursive(prefabGo, depth + 1);
                        }
                    }
                }
            }
            catch
            {
                // Some fields can't be accessed, skip silently
            }
        }
    }

    private static void FixEffectList(EffectList effectList, int depth)
    {
        if (effectList?.m_effectPrefabs == null) return;

        foreach (var effectData in effectList.m_effectPrefabs)
        {
            if (effectData?.m_prefab != null)
            {
                FixShadersRecursive(effectData.m_prefab, depth + 1);
            }
        }
    }

    /// <summary>
    /// Fix shaders on all renderers on the given GameObject.
    /// </summary>
    private static void FixRenderersOnObject(GameObject gameObject)
    {
        // Fix any Renderer component
        var renderers = gameObject.GetComponentsInChildren<Renderer>(true);
        foreach (var renderer in renderers)
        {
            if (renderer == null) continue;

            // sharedMaterials returns a copy of the array, so it has to be assigned back for the
            // replacements to apply. The assets themselves are shared, not per-instance.
            var materials = renderer.sharedMaterials;
            bool changed = false;

            for (int i = 0; i < materials.Length; i++)
            {
                var replacement = GetReplacementMaterial(materials[i]);
                if (replacement != null)
                {
                    materials[i] = replacement;
                    changed = true;
                }
            }

            if (changed)
            {
                renderer.sharedMaterials = materials;
            }
        }
    }

    // ========================================================
    // MATERIAL REPLACEMENT (for Instantiate patches)
    // ========================================================

    /// <summary>
    /// Get a replacement material from the cache. Returns null if no replacement needed.
    /// </summary>
    private static Material GetReplacementMaterial(Material material)
    {
        if (material == null || material.shader == null)
            return null;

        // Find matching material in cache
        var materialName = material.name;
        // Name match wins over shader mapping. A material with the same name but a different
        // instance is swapped for the cached asset even if its shader was fine.
        if (s_materialCache.TryGetValue(materialName, out var cachedMaterial))
        {
            // Found matching material - replace ALL (materials with missing shaders)
            if (material.GetInstanceID() != cachedMaterial.GetInstanceID())
            {
                s_totalFixed++;
                return cachedMaterial;
            }
        }

        // No other material of that name found (the cached one may be this material itself),
        // try to fix using shader name mapping
        var shaderName = material.shader.name;
        var vanillaShaderName = shaderName;

        // Check for custom shader name mapping
        if (s_shaderNameMapping.TryGetValue(shaderName, out var mappedName))
        {
            vanillaShaderName = mappedName;
        }

        // Look up the vanilla shader
        if (!s_shaderCache.TryGetValue(vanillaShaderName, out var vanillaShader))
            return null;

        // Only replace if the shader is different
        if (material.shader.GetInstanceID() == vanillaShader.GetInstanceID())
            return null;

        // Apply the vanilla shader directly to this material (no clone)
        material.shader = vanillaShader;
        s_totalFixed++;
        return null; // No replacement needed, we modified in place
    }

    /// <summary>
    /// Fix a material's shader if needed. Returns true if the shader was replaced.
    /// </summary>
    private static bool FixMaterial(Material material)
    {
        if (material == null || material.shader == null)
            return false;

        var shaderName = material.shader.name;
        var vanillaShaderName = shaderName;

        // Check for custom shader name mapping
        if (s_shaderNameMapping.TryGetValue(shaderName, out var mappedName))
        {
            vanillaShaderName = mappedName;
        }

        // Look up the vanilla shader
        if (!s_shaderCache.TryGetValue(vanillaShaderName, out var vanillaShader))
            return false;

        // Only fix if shader is different
        if (material.shader.GetInstanceID() == vanillaShader.GetInstanceID())
            return false;

        // Apply the vanilla shader (modifies in place)
        material.shader = vanillaShader;
        s_totalFixed++;
        return true;
    }

    /// <summary>
    /// Clear the cached shaders and materials. Call this if shaders may have changed.
    /// </summary>
    public static void RebuildCache()
    {
        // Clears both caches before rebuilding, so any stale reference to a destroyed asset is
        // dropped.
        s_shaderCache.Clear();
        s_materialCache.Clear();
        s_cacheBuilt = false;
        BuildShaderCache();
    }

    /// <summary>
    /// Dump all available shaders to a text file for debugging.
    /// </summary>
    public static void DumpAllShaders(string? filePath = null)
    {
        BuildShaderCache();

        if (string.IsNullOrEmpty(filePath))
            filePath = Path.Combine(BepInEx.Paths.ConfigPath, "VanillaShaders_Dump.txt");

        var lines = new List<string>
        {
            $"Valheim Shader Dump - {System.DateTime.Now}",
            $"Total shaders: {s_shaderCache.Count}",
            new string('=', 80),
            ""
        };

        var grouped = s_shaderCache
            .OrderBy(kvp => kvp.Key)
            .GroupBy(kvp =>
            {
                var firstSlash = kvp.Key.IndexOf('/');
                // The category is the text before the first slash. For example, "Custom/Lit" goes
                // under "Custom"; a name with no slash, or a leading slash, goes under "(No
                // Category)".
                return firstSlash > 0 ? kvp.Key.Substring(0, firstSlash) : "(No Category)";
            });

        foreach (var group in grouped)
        {
            lines.Add($"=== {group.Key} ===");
            foreach (var kvp in group)
            {
                var shader = kvp.Value;
                var status = (shader.isSupported && shader.passCount > 0) ? "OK" : "STUB";
                lines.Add($"  [{status}] {kvp.Key} (passes={shader.passCount})");
            }
            lines.Add("");
        }

        File.WriteAllLines(filePath, lines);
    }

    /// <summary>
    /// Dump all available materials to a text file for debugging.
    /// </summary>
    public static void DumpAllMaterials(string? filePath = null)
    {
        BuildShaderCache();

        if (string.IsNullOrEmpty(filePath))
            filePath = Path.Combine(BepInEx.Paths.ConfigPath, "VanillaMaterials_Dump.txt");

        var lines = new List<string>
        {
            $"Valheim Material Dump - {System.DateTime.Now}",
            $"Total materials: {s_materialCache.Count}",
            new string('=', 80),
            ""
        };

        var grouped = s_materialCache
            .OrderBy(kvp => kvp.Value.shader?.name ?? "(No Shader)")
            .ThenBy(kvp => kvp.Key)
            .GroupBy(kvp => kvp.Value.shader?.name ?? "(No Shader)");

        foreach (var group in grouped)
        {
            lines.Add($"=== Shader: {group.Key} ===");
            foreach (var kvp in group)
            {
                var material = kvp.Value;
                var shader = material.shader;
                var status = (shader != null && shader.isSupported && shader.passCount > 0) ? "OK" : "STUB";
                lines.Add($"  [{status}] {kvp.Key}");
            }
            lines.Add("");
        }

        File.WriteAllLines(filePath, lines);
    }

    /// <summary>
    /// Search for shaders containing a specific string in their name.
    /// </summary>
    public static List<string> SearchShaders(string searchTerm)
    {
        BuildShaderCache();

        // Case-insensitive substring match returns an alphabetic list. A null searchTerm makes
        // IndexOf throw.
        return s_shaderCache.Keys
            .Where(name => name.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
            .OrderBy(name => name)
            .ToList();
    }

    /// <summary>
    /// Fix shaders on an instantiated prefab. Call this after Object.Instantiate().
    /// </summary>
    public static void FixShadersOnInstantiate(GameObject instance)
    {
        if (instance == null) return;
        BuildShaderCache();
        // Fixes renderers only; it does not walk reflected references or EffectLists the way
        // FixShaders does.
        FixRenderersOnObject(instance);
    }

    /// <summary>
    /// Fix shaders on an instantiated prefab if the prefab is registered.
    /// </summary>
    public static void FixShadersOnInstantiateIfRegistered(GameObject instance)
    {
        if (instance == null) return;

        // Check if prefab name is registered (Unity clone suffix "(Clone)" is stripped)
        var prefabName = instance.name.Replace("(Clone)", "").Trim();
        if (!s_registeredPrefabs.Contains(prefabName) && !IsPrefabFromRegisteredBundle(prefabName))
            return;

        BuildShaderCache();
        FixRenderersOnObject(instance);
    }
}
