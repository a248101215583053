// Stand-in for the ServerSync library (compiled into the plugin): it keeps the config entries
// and values a mod registers for syncing. Setting a synced value raises ValueChanged when the
// value changes; there is no network transport here.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ServerSync
{
    public class ConfigSync
    {
        public readonly string Name;
        public string DisplayName;
        public string CurrentVersion;
        public string MinimumRequiredVersion;
        public bool ModRequired;

        public readonly List<OwnConfigEntryBase> allConfigs = new();
        public readonly List<CustomSyncedValueBase> allCustomValues = new();
        public OwnConfigEntryBase lockedConfig;

        public ConfigSync(string name) => Name = name;

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            SyncedConfigEntry<T> syncedEntry = new(configEntry);
            allConfigs.Add(syncedEntry);
            return syncedEntry;
        }

        public SyncedConfigEntry<T> AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) where T : IConvertible
        {
            SyncedConfigEntry<T> entry = AddConfigEntry(lockingConfig);
            lockedConfig = entry;
            return entry;
        }
    }

    public abstract class OwnConfigEntryBase
    {
        public bool SynchronizedConfig = true;

        public abstract ConfigEntryBase BaseConfig { get; }
    }

    public class SyncedConfigEntry<T> : OwnConfigEntryBase
    {
        public readonly ConfigEntry<T> SourceConfig;

        public SyncedConfigEntry(ConfigEntry<T> sourceConfig) => SourceConfig = sourceConfig;

        public override ConfigEntryBase BaseConfig => SourceConfig;
    }

    public abstract class CustomSyncedValueBase
    {
        public readonly string Identifier;
        public event Action ValueChanged;

        protected CustomSyncedValueBase(ConfigSync configSync, string identifier)
        {
            Identifier = identifier;
            configSync.allCustomValues.Add(this);
        }

        protected void OnValueChanged() => ValueChanged?.Invoke();
    }

    public sealed class CustomSyncedValue<T> : CustomSyncedValueBase
    {
        private T m_value;

        /// <summary>
        /// The priority argument is ignored in this stub, while ServerSync's CustomSyncedValue
        /// stores it as the value's priority.
        /// </summary>
        public CustomSyncedValue(ConfigSync configSync, string identifier, T value = default, int priority = 0) : base(configSync, identifier) => m_value = value;

        public T Value
        {
            get => m_value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_value, value)) return;
                m_value = value;
                OnValueChanged();
            }
        }
    }
}
