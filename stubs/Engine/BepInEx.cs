// Stand-in for BepInEx 6 (Unity Mono): plug-in metadata, the config file at BepInEx/config/<GUID>.cfg
// under the working folder, logging to the console, and HarmonyX's UnpatchSelf handed on to Lib.Harmony.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; } public string Name { get; } public Version Version { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = Version.Parse(version); }
    }

    // The start loads the plug-ins in dependency order itself, so nothing reads these.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string guid, string versionRange) { }
        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { }
    }

    public sealed class PluginInfo { public BepInPlugin Metadata { get; internal set; } }
}

namespace BepInEx.Unity.Mono
{
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Info = new PluginInfo { Metadata = metadata }; Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", metadata.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase { public abstract object Clamp(object value); }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        readonly T min, max;
        public AcceptableValueRange(T minValue, T maxValue) { min = minValue; max = maxValue; }
        public override object Clamp(object value) => min.CompareTo(value) > 0 ? min : max.CompareTo(value) < 0 ? max : value;
    }

    public sealed class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
    }

    public abstract class ConfigEntryBase
    {
        public string Section, Key; public ConfigDescription Description;
        internal abstract object Boxed { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;
        /// <summary>
        /// Setting Value neither saves the file nor raises an event; in BepInEx, where
        /// SaveOnConfigSet is on by default, each set writes the file.
        /// </summary>
        public T Value { get => value; set => this.value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value); }
        internal override object Boxed => value;
    }

    public sealed class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string, string), string> saved = new Dictionary<(string, string), string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path; if (!File.Exists(path)) return;
            string section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && line.Contains('=')) saved[(section, line.Split('=')[0].Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>Returns the saved value, or the default when none is saved; a new setting is written at once.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            // Binding the same section and key twice adds a second entry, which Save then writes
            // twice; BepInEx returns the entry already bound.
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = description };
            // A saved text that Convert.ChangeType cannot read throws here; BepInEx logs a warning
            // and keeps the default instead.
            entry.Value = saved.TryGetValue((section, key), out var text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
            entries.Add(entry);
            if (!saved.ContainsKey((section, key))) Save();
            return entry;
        }

        /// <summary>
        /// Saved settings that no Bind has claimed are dropped on save; BepInEx keeps them as
        /// orphaned entries and writes them back.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var text = entries.GroupBy(e => e.Section).Select(g => "[" + g.Key + "]\n" + string.Concat(g.Select(e => "\n## " + e.Description.Description + "\n" + e.Key + " = " + Convert.ToString(e.Boxed, CultureInfo.InvariantCulture) + "\n")));
            File.WriteAllText(path, string.Join("\n", text));
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        readonly string source;
        public ManualLogSource(string source) { this.source = source; }
        public void LogInfo(object data) => Console.WriteLine("[Info   :" + source + "] " + data);
        public void LogWarning(object data) => Console.WriteLine("[Warning:" + source + "] " + data);
    }
}

namespace HarmonyLib
{
    /// <summary>HarmonyX's UnpatchSelf: removes only the patches made under this instance's id.</summary>
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
