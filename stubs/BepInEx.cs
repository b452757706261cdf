// A stand-in for BepInEx 5, the plugin loader: the plugin attributes, BaseUnityPlugin with its Logger and Config,
// the config file (written with defaults and descriptions, read back on the next start), ManualLogSource, Paths, and
// the chainloader that adds a plugin to its manager object as BepInEx does. Only what the mod and the start call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        /// <summary>
        /// The GUID is dropped here, so no dependency is ever checked; BepInEx keeps it, and its
        /// chainloader will not load a plugin whose hard dependency is missing.
        /// </summary>
        public BepInDependency(string DependencyGUID) { }
    }

    public static class Paths
    {
        public static string BepInExRootPath { get; internal set; } = "BepInEx";
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), info);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Points BepInEx at its folder and adds the plugin to a new manager object, which runs its Awake.</summary>
        public static BaseUnityPlugin Load(Type pluginType, string bepInExRoot)
        {
            Paths.BepInExRootPath = bepInExRoot;
            return (BaseUnityPlugin)new GameObject("BepInEx_Manager").AddComponent(pluginType);
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Only three levels exist here; BepInEx also has None, Fatal, Message, Debug and All.
    /// </summary>
    public enum LogLevel { Error = 2, Warning = 4, Info = 16 }

    public sealed class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level, object source)
        {
            Data = data;
            Level = level;
            Source = source;
        }

        public object Data { get; }
        public LogLevel Level { get; }
        public object Source { get; }
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }
        public event EventHandler<LogEventArgs> LogEvent;

        public void Log(LogLevel level, object data)
        {
            Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
            LogEvent?.Invoke(this, new LogEventArgs(data, level, this));
        }

        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// Nothing here checks that minValue is below maxValue; BepInEx's constructor throws
        /// ArgumentException when it is not.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        public override string ToDescriptionString() => $"# Acceptable value range: From {MinValue} to {MaxValue}";
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, string section, string key, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => Serialize(BoxedValue);

        /// <summary>Sets the value from its text in the file; text that does not parse leaves it as it is.</summary>
        public void SetSerializedValue(string value)
        {
            // Convert.ChangeType cannot turn text into an enum, so an enum setting saved in the
            // file is never read back here, while BepInEx parses enum names.
            try { BoxedValue = Convert.ChangeType(value.Trim(), DefaultValue.GetType(), CultureInfo.InvariantCulture); }
            catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException) { }
        }

        internal static string Serialize(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        internal object ClampValue(object value) => Description.AcceptableValues?.Clamp(value) ?? value;
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(file, section, key, defaultValue, description) => _value = (T)ClampValue(defaultValue);

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                value = (T)ClampValue(value);
                if (Equals(_value, value)) return;
                _value = value;
                ConfigFile.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public class ConfigFile
    {
        private readonly string _path;
        private readonly BepInPlugin _owner;
        private readonly List<ConfigEntryBase> _entries = new();
        // What the file held when opened, by section and key, for entries not bound yet.
        private readonly Dictionary<(string, string), string> _read = new();

        public ConfigFile(string configPath, BepInPlugin ownerMetadata)
        {
            _path = configPath;
            _owner = ownerMetadata;
            if (!File.Exists(_path)) return;
            string section = "";
            foreach (var line in File.ReadAllLines(_path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                    _read[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>
        /// A key that was never bound throws InvalidOperationException here, where BepInEx throws
        /// KeyNotFoundException.
        /// </summary>
        public ConfigEntryBase this[string section, string key] => _entries.First(e => e.Section == section && e.Key == key);

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // Binding the same section and key twice adds a second entry here; BepInEx returns the
            // entry already bound.
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription ?? new ConfigDescription(""));
            _entries.Add(entry);
            if (_read.TryGetValue((section, key), out var text)) entry.SetSerializedValue(text);
            Save();
            return entry;
        }

        /// <summary>
        /// Keys read from the file but never bound are dropped when this rewrites the file; BepInEx
        /// keeps them as orphaned entries and writes them back.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            using var file = new StreamWriter(_path);
            file.WriteLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}");
            file.WriteLine($"## Plugin GUID: {_owner.GUID}");
            foreach (var section in _entries.GroupBy(e => e.Section).OrderBy(g => g.Key))
            {
                file.WriteLine();
                file.WriteLine($"[{section.Key}]");
                foreach (var entry in section.OrderBy(e => e.Key))
                {
                    file.WriteLine();
                    file.WriteLine($"## {entry.Description.Description}");
                    file.WriteLine($"# Setting type: {entry.DefaultValue.GetType().Name}");
                    file.WriteLine($"# Default value: {ConfigEntryBase.Serialize(entry.DefaultValue)}");
                    if (entry.Description.AcceptableValues != null) file.WriteLine(entry.Description.AcceptableValues.ToDescriptionString());
                    file.WriteLine($"{entry.Key} = {entry.GetSerializedValue()}");
                }
            }
        }
    }
}
