/*
 * BepInEx replacement (the mod loader's settings file). Bind reads a setting from the file when
 * it is there and parses, else takes the default, then writes the file with every bound setting
 * under its [section], its description as a comment and "key = value", so a user can edit the
 * file and the next load honours it. Setting a Value clamps it into its range, saves the file
 * and raises SettingChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>(); // "section\nkey" -> text
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) saved[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>Raised after any setting of this file has been given a new value.</summary>
        public event EventHandler SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            // A section and key bound a second time get a second entry, which is saved twice in
            // the file; BepInEx instead hands back the entry already bound.
            if (saved.TryGetValue(section + "\n" + key, out string text)) entry.Load(text);
            entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            // The file is written without the header lines that BepInEx puts at its top to name
            // the plug-in, and each setting lacks BepInEx's setting-type and default-value comment
            // lines.
            var sb = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append('[').Append(section.Key).Append("]\n\n");
                foreach (ConfigEntryBase e in section)
                {
                    sb.Append("# ").Append(e.Description.Description).Append('\n');
                    if (e.Description.AcceptableValues != null) sb.Append("# ").Append(e.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                    sb.Append(e.Key).Append(" = ").Append(e.Text).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        internal void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigFile file, string section, string key, ConfigDescription description)
        {
            ConfigFile = file;
            Section = section;
            Key = key;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }

        internal abstract string Text { get; }
        internal abstract void Load(string text);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(file, section, key, description)
        {
            value = Clamp(defaultValue);
        }

        public T Value
        {
            get => value;
            set
            {
                T v = Clamp(value);
                if (Equals(v, this.value)) return;
                this.value = v;
                // Only the file raises SettingChanged here; BepInEx's ConfigEntry also has its own
                // SettingChanged event, which this entry lacks.
                ConfigFile.Save();
                ConfigFile.OnSettingChanged();
            }
        }

        private T Clamp(T v) => Description.AcceptableValues == null ? v : (T)Description.AcceptableValues.Clamp(v);

        internal override string Text => Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>A value from the file that does not parse leaves the default in place.</summary>
        internal override void Load(string text)
        {
            try { value = Clamp((T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)); }
            catch (FormatException) { }
        }
    }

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
        internal abstract object Clamp(object value);
        internal abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        internal override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        internal override string ToDescriptionString() =>
            FormattableString.Invariant($"Acceptable value range: From {MinValue} to {MaxValue}");
    }
}
