// Stand-in for BepInEx's configuration files: entries are bound to a .cfg file that is read
// back on bind and reload and written as "[Section]", "## description" and "Key = value".
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        /// <summary>
        /// The value type is ignored here; BepInEx keeps it in a ValueType property.
        /// </summary>
        protected AcceptableValueBase(Type valueType)
        {
        }

        public abstract object Clamp(object value);

        public abstract bool IsValid(object value);

        public abstract string ToDescriptionString();
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }

        internal string GetSerializedValue() =>
            BoxedValue is bool b ? b.ToString().ToLowerInvariant() : Convert.ToString(BoxedValue, CultureInfo.InvariantCulture);

        internal void SetSerializedValue(string text)
        {
            // A value that fails to parse is dropped silently here, where BepInEx logs a warning
            // before ignoring it.
            try
            {
                BoxedValue = SettingType.IsEnum ? Enum.Parse(SettingType, text, true)
                    : TypeDescriptor.GetConverter(SettingType).ConvertFromInvariantString(text);
            }
            catch (Exception)
            {
                // A value that does not parse keeps the entry's current value.
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description) => m_value = defaultValue;

        public T Value
        {
            get => m_value;
            // BepInEx clamps the new value with AcceptableValues and raises SettingChanged before
            // saving; this setter only compares, stores and saves.
            set
            {
                if (Equals(m_value, value)) return;
                m_value = value;
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> m_entries = new();
        private readonly Dictionary<(string, string), string> m_fileValues = new();
        private readonly BepInPlugin m_owner;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = configPath;
            m_owner = ownerMetadata;
            ReadFile();
            if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            ConfigEntry<T> existing = m_entries.OfType<ConfigEntry<T>>()
                .FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key);
            if (existing != null) return existing;
            ConfigEntry<T> entry = new(this, new ConfigDefinition(section, key), defaultValue, configDescription);
            if (m_fileValues.TryGetValue((section, key), out string text)) entry.SetSerializedValue(text);
            m_entries.Add(entry);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>
        /// BepInEx also raises ConfigReloaded after a reload; this stub has no such event.
        /// </summary>
        public void Reload()
        {
            ReadFile();
            foreach (ConfigEntryBase entry in m_entries)
                if (m_fileValues.TryGetValue((entry.Definition.Section, entry.Definition.Key), out string text))
                    entry.SetSerializedValue(text);
        }

        public void Save()
        {
            StringBuilder sb = new();
            if (m_owner != null)
            {
                sb.AppendLine($"## Settings file was created by plugin {m_owner.Name} v{m_owner.Version}");
                sb.AppendLine($"## Plugin GUID: {m_owner.GUID}");
                sb.AppendLine();
            }
            // Only bound entries are written, so values in the file that no entry has bound are
            // lost on save, whereas BepInEx keeps such orphaned entries and writes them back.
            foreach (IGrouping<string, ConfigEntryBase> section in m_entries.GroupBy(e => e.Definition.Section).OrderBy(g => g.Key))
            {
                sb.AppendLine($"[{section.Key}]");
                sb.AppendLine();
                foreach (ConfigEntryBase entry in section)
                {
                    sb.AppendLine($"## {entry.Description.Description}");
                    sb.AppendLine($"# Setting type: {entry.SettingType.Name}");
                    sb.AppendLine($"# Default value: {Convert.ToString(entry.DefaultValue, CultureInfo.InvariantCulture)}");
                    if (entry.Description.AcceptableValues != null)
                        sb.AppendLine(entry.Description.AcceptableValues.ToDescriptionString());
                    sb.AppendLine($"{entry.Definition.Key} = {entry.GetSerializedValue()}");
                    sb.AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        private void ReadFile()
        {
            m_fileValues.Clear();
            if (!File.Exists(ConfigFilePath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line[1..^1];
                else if (!line.StartsWith("#") && line.Contains('='))
                {
                    int split = line.IndexOf('=');
                    m_fileValues[(section, line[..split].Trim())] = line[(split + 1)..].Trim();
                }
            }
        }
    }

    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            Modifiers = modifiers ?? Array.Empty<KeyCode>();
        }

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers { get; }
    }
}
