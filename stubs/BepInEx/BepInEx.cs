// Stand-in for BepInEx, the loader of the plug-in: its plug-in base class, the config folder, the
// .cfg file and the log. A small working replacement written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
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
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public static class Paths
    {
        // The folder of the .cfg files and of the plug-in's own json files; the host sets it.
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), info);
        }

        protected ManualLogSource Logger { get; }

        protected ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogError(object data) => Log("Error", data);

        void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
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
        /// This stub accepts any pair of bounds, while BepInEx throws an ArgumentException unless
        /// the minimum is lower than the maximum.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
                return MinValue;
            if (MaxValue.CompareTo(value) < 0)
                return MaxValue;
            return value;
        }

        public override string ToDescriptionString() => $"# Acceptable value range: From {ConfigFile.Write(MinValue)} to {ConfigFile.Write(MaxValue)}";
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigFile file;
        internal string section, key;
        internal ConfigDescription description;

        public object DefaultValue { get; internal set; }

        internal abstract object BoxedValue { get; set; }

        internal Type SettingType => DefaultValue.GetType();
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;

        public T Value
        {
            get => value;
            set
            {
                T clamped = Clamped(value);
                if (Equals(this.value, clamped))
                    return;
                this.value = clamped;
                file.Save();
            }
        }

        internal override object BoxedValue
        {
            get => value;
            set => this.value = Clamped(value);
        }

        T Clamped(object raw) => description.AcceptableValues == null ? (T)raw : (T)description.AcceptableValues.Clamp(raw);
    }

    public class ConfigFile
    {
        readonly string path;
        readonly BepInPlugin owner;
        readonly Dictionary<(string, string), string> inFile = new Dictionary<(string, string), string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, BepInPlugin owner)
        {
            path = configPath;
            this.owner = owner;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (!File.Exists(path))
                return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && line.Contains("="))
                {
                    int at = line.IndexOf('=');
                    inFile[(section, line.Substring(0, at).Trim())] = line.Substring(at + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        // A value already in the file is read back; a missing one, or one that doesn't parse,
        // takes the default. The file is written again with every bound entry.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            ConfigEntry<T> entry = (ConfigEntry<T>)entries.Find(e => e.section == section && e.key == key);
            if (entry != null)
                return entry;
            entry = new ConfigEntry<T> { file = this, section = section, key = key, description = configDescription ?? new ConfigDescription(""), DefaultValue = defaultValue };
            entry.BoxedValue = inFile.TryGetValue((section, key), out string text) && Read(text, typeof(T), out object read) ? read : defaultValue;
            entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Only enums, bool and float are read in this stub, so a stored value of any other type,
        /// such as string or int, falls back to the default; BepInEx converts those types as well.
        /// </summary>
        internal static bool Read(string text, Type type, out object value)
        {
            value = null;
            if (type.IsEnum && Enum.TryParse(type, text, true, out object e) && Enum.IsDefined(type, e))
                value = e;
            else if (type == typeof(bool) && bool.TryParse(text, out bool b))
                value = b;
            else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                value = f;
            return value != null;
        }

        internal static string Write(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// This stub writes only the bound entries, so keys in the file that no Bind has asked for
        /// are lost on the first save; BepInEx keeps such orphaned entries in the file.
        /// </summary>
        public void Save()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine($"## Settings file was created by plugin {owner.Name} v{owner.Version}");
            text.AppendLine($"## Plugin GUID: {owner.GUID}");
            List<string> sections = new List<string>();
            foreach (ConfigEntryBase e in entries)
            {
                if (!sections.Contains(e.section))
                    sections.Add(e.section);
            }
            foreach (string section in sections)
            {
                text.AppendLine().AppendLine($"[{section}]");
                foreach (ConfigEntryBase e in entries.FindAll(e => e.section == section))
                {
                    text.AppendLine().AppendLine("## " + e.description.Description);
                    text.AppendLine("# Setting type: " + e.SettingType.Name);
                    text.AppendLine("# Default value: " + Write(e.DefaultValue));
                    if (e.description.AcceptableValues != null)
                        text.AppendLine(e.description.AcceptableValues.ToDescriptionString());
                    else if (e.SettingType.IsEnum)
                        text.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(e.SettingType)));
                    text.AppendLine($"{e.key} = {Write(e.BoxedValue)}");
                }
            }
            File.WriteAllText(path, text.ToString());
        }
    }
}
