// Stand-in for Unity's assets: asset bundles, shaders, materials, renderers, audio, particles,
// animators and TextMeshPro text. An asset bundle here is a plain text file: its first line is
// the bundle's name, each further line a prefab name followed by the names of its components.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, GameObject> m_prefabs = new();

        /// <summary>
        /// Reads the text format described at the top of the file instead of Unity's binary bundle
        /// data. Blank lines and lines beginning with # are skipped, and a component name that
        /// matches no loaded type throws InvalidDataException.
        /// </summary>
        public static AssetBundle LoadFromStream(Stream stream)
        {
            string[] lines = new StreamReader(stream).ReadToEnd().Split('\n')
                .Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).ToArray();
            AssetBundle bundle = new() { name = lines[0] };
            foreach (string line in lines.Skip(1))
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                GameObject prefab = new(words[0]) { m_isAsset = true };
                foreach (string typeName in words.Skip(1)) prefab.AddComponent(FindComponentType(typeName));
                bundle.m_prefabs[prefab.name] = prefab;
            }
            return bundle;
        }

        private static Type FindComponentType(string typeName) =>
            AppDomain.CurrentDomain.GetAssemblies().Reverse()
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => (t.FullName == typeName || t.Name == typeName) && typeof(Component).IsAssignableFrom(t))
            ?? throw new InvalidDataException("Unknown component type in asset bundle: " + typeName);

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => s_alive.OfType<AssetBundle>().ToList();

        public bool Contains(string name) => m_prefabs.ContainsKey(name);

        public T LoadAsset<T>(string name) where T : Object => m_prefabs.TryGetValue(name, out GameObject prefab) ? prefab as T : null;

        public T[] LoadAllAssets<T>() where T : Object => m_prefabs.Values.OfType<T>().ToArray();
    }

    public class Shader : Object
    {
        /// <summary>
        /// Fixed to true in this stub, whereas Unity reports whether the running graphics hardware
        /// can use the shader.
        /// </summary>
        public bool isSupported { get; set; } = true;
        public int passCount { get; set; } = 1;
    }

    public class Material : Object
    {
        public Material(Shader shader) => this.shader = shader;

        public Shader shader { get; set; }
    }

    public class Renderer : Component
    {
        private Material[] m_materials = Array.Empty<Material>();

        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set => m_materials = (Material[])value.Clone();
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
    }

    public class Light : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> m_bools = new();
        private readonly Dictionary<int, float> m_floats = new();

        public static int StringToHash(string name) => name.Aggregate(17, (hash, c) => hash * 31 + c);

        public bool GetBool(int id) => m_bools.TryGetValue(id, out bool value) && value;

        public void SetBool(string name, bool value) => m_bools[StringToHash(name)] = value;

        public float GetFloat(string name) => m_floats.TryGetValue(StringToHash(name), out float value) ? value : 0f;

        public void SetFloat(string name, float value) => m_floats[StringToHash(name)] = value;
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixer : Object
    {
        public readonly List<AudioMixerGroup> m_groups = new();

        public AudioMixerGroup[] FindMatchingGroups(string subPath) => m_groups.Where(g => g.name.Contains(subPath)).ToArray();
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text { get; set; } = "";
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
