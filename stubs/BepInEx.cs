// Doublure de BepInEx 6 (IL2CPP), le chargeur de mods qu'aucun registre ne sert ici : les membres
// qu'appellent src/ et l'exemple, et le travail du chargeur sur les plugins d'un assembly.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    public static class MetadataHelper
    {
        /// <summary>Attribut [BepInPlugin] du type du plugin.</summary>
        public static BepInPlugin GetMetadata(object plugin) => plugin.GetType().GetCustomAttribute<BepInPlugin>();
    }

    public static class Paths
    {
        /// <summary>Dossier BepInEx du jeu, fixé par l'hôte.</summary>
        public static string BepInExRootPath { get; set; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; init; }
        public object Instance { get; init; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    /// <summary>Réglages d'un plugin, gardés en mémoire.</summary>
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), object> _entries = [];

        /// <summary>Réglage déjà lié sous cette section et cette clé, sinon un nouveau à sa valeur par défaut.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (_entries.TryGetValue((section, key), out var entry)) return (ConfigEntry<T>)entry;
            var created = new ConfigEntry<T> { Value = defaultValue };
            _entries[(section, key)] = created;
            return created;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin() => Log = Logger.CreateLogSource(MetadataHelper.GetMetadata(this).Name);

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; } = new();

        public abstract void Load();
    }

    public class IL2CPPChainloader
    {
        /// <summary>Chargeur en cours, null avant que l'hôte ne le crée.</summary>
        public static IL2CPPChainloader Instance { get; set; }

        /// <summary>Plugins chargés, par GUID.</summary>
        public Dictionary<string, PluginInfo> Plugins { get; } = [];

        /// <summary>Crée chaque classe [BepInPlugin] de l'assembly, l'enregistre, puis la charge.</summary>
        public void LoadPlugins(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                var metadata = type.GetCustomAttribute<BepInPlugin>();
                if (metadata == null || type.IsAbstract || !typeof(BasePlugin).IsAssignableFrom(type)) continue;
                var plugin = (BasePlugin)Activator.CreateInstance(type);
                Plugins[metadata.GUID] = new PluginInfo { Metadata = metadata, Instance = plugin };
                plugin.Load();
            }
        }
    }
}
