/*
 * Stand-in for BepInEx, the plug-in loader, with only what the plug-in calls: the plug-in attribute,
 * the plug-in base class, the config file with its entries, and the log source. The host (example/)
 * adds the plug-in component and sets entries as the game's config menu would.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; init; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Info = new PluginInfo { Metadata = GetType().GetCustomAttribute<BepInPlugin>() };
            Logger = new ManualLogSource(Info.Metadata.Name);
        }

        public PluginInfo Info { get; }
        public ConfigFile Config { get; } = new();
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly List<object> entries = new();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue);
            entries.Add(entry);
            return entry;
        }

        /// <summary>The entry bound under this key, or null.</summary>
        public ConfigEntry<T> Find<T>(string key) => entries.OfType<ConfigEntry<T>>().FirstOrDefault(entry => entry.Key == key);
    }

    public class ConfigEntry<T>
    {
        private T value;

        internal ConfigEntry(string section, string key, T value)
        {
            Section = section;
            Key = key;
            this.value = value;
        }

        public string Section { get; }
        public string Key { get; }
        public event EventHandler SettingChanged;

        /// <summary>Setting a different value raises SettingChanged.</summary>
        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
    }
}
