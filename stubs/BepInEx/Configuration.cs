// Stand-in for BepInEx 5's configuration: .cfg files of sections and "Key = value" lines, typed
// entries bound by plugins, and the values not bound yet kept as orphaned entries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed record ConfigDefinition(string Section, string Key);

    public abstract class AcceptableValueBase { }

    public sealed class ConfigDescription
    {
        /// <summary>acceptableValues restricts a value in BepInEx; no caller here passes one.</summary>
        public ConfigDescription(string description, AcceptableValueBase? acceptableValues = null, params object[] tags) => (Description, Tags) = (description, tags);

        public string Description { get; }
        public object[] Tags { get; }
    }

    public abstract class ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
    {
        public ConfigFile ConfigFile { get; } = configFile;
        public ConfigDefinition Definition { get; } = definition;
        public ConfigDescription Description { get; } = description;
        public Type SettingType { get; } = settingType;
        public object DefaultValue { get; } = defaultValue;
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => Serialize(BoxedValue);
        public void SetSerializedValue(string value) => BoxedValue = Deserialize(value);

        /// <summary>bool as true/false, enums by name (flags as "A, B"), numbers invariant.</summary>
        internal static string Serialize(object value) => value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture)!;

        internal object Deserialize(string value) => SettingType.IsEnum
            ? Enum.Parse(SettingType, value, true)
            : Convert.ChangeType(value, SettingType, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T>(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        : ConfigEntryBase(configFile, definition, typeof(T), defaultValue!, description)
    {
        private T _value = defaultValue;

        public event EventHandler? SettingChanged;

        /// <summary>Raises SettingChanged only on a real change, then saves the file.</summary>
        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.Save();
            }
        }

        public override object BoxedValue { get => _value!; set => Value = (T)value; }

        internal void Load(string serialized) => _value = (T)Deserialize(serialized);
    }

    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new();

        /// <summary>Reads the file, if there is one; every value in it waits as an orphaned entry until bound.</summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            string section = "";
            if (File.Exists(configPath))
                foreach (string line in File.ReadAllLines(configPath).Select(line => line.Trim()))
                {
                    if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                    else if (!line.StartsWith('#') && line.IndexOf('=') is > 0 and var equals)
                        OrphanedEntries[new ConfigDefinition(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
                }
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        /// <summary>Values read from the file whose entries are not bound yet; non-public, as in BepInEx 5.</summary>
        private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new();

        public ConfigEntryBase this[string section, string key] => _entries[new ConfigDefinition(section, key)];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>Returns the entry bound before under this definition; a new one takes the orphaned value and is saved.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription? configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            if (_entries.TryGetValue(definition, out var existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription ?? new ConfigDescription(""));
            if (OrphanedEntries.Remove(definition, out string? saved)) entry.Load(saved);
            _entries.Add(definition, entry);
            Save();
            return entry;
        }

        /// <summary>Writes the bound entries, with their descriptions, then the orphaned values, section by section.</summary>
        public void Save()
        {
            var values = _entries.Values.Select(entry => (entry.Definition, Value: entry.GetSerializedValue(), Entry: (ConfigEntryBase?)entry))
                .Concat(OrphanedEntries.Select(orphan => (Definition: orphan.Key, orphan.Value, Entry: (ConfigEntryBase?)null)));
            var text = new StringBuilder();
            foreach (var section in values.GroupBy(value => value.Definition.Section))
            {
                text.Append('[').Append(section.Key).AppendLine("]");
                foreach (var (definition, value, entry) in section)
                {
                    text.AppendLine();
                    if (entry != null)
                        text.AppendLine($"## {entry.Description.Description}").AppendLine($"# Setting type: {entry.SettingType.Name}")
                            .AppendLine($"# Default value: {ConfigEntryBase.Serialize(entry.DefaultValue)}");
                    text.AppendLine($"{definition.Key} = {value}");
                }
                text.AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath))!);
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}
