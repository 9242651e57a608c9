// Stand-in for the BepInEx loader's config file: entries bound by section and key, read from and
// written to a plain text file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public string Description { get; internal set; }

        internal abstract string ValueText { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// Setting Value here only stores it; in BepInEx the setter raises SettingChanged and, by
        /// default, saves the file.
        /// </summary>
        public T Value { get; set; }

        internal override string ValueText => Value is bool b ? (b ? "true" : "false") : Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    public class ConfigFile
    {
        private readonly Dictionary<string, string> m_stored = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (!line.StartsWith("#") && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    m_stored[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>
        /// The value stored in the file for this key, else the default (with a warning when the text cannot be read).
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Every Bind makes a new entry, even for a key bound before, where BepInEx returns the
            // earlier entry; a key bound twice is written twice by Save.
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, Value = defaultValue };
            if (m_stored.TryGetValue(section + "." + key, out string text))
            {
                try
                {
                    entry.Value = typeof(T).IsEnum
                        ? (T)Enum.Parse(typeof(T), text, true)
                        : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    System.Console.WriteLine($"[Warning:BepInEx] [{section}] {key} = {text} cannot be read, the default value {entry.ValueText} is kept");
                }
            }
            m_entries.Add(entry);
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            using (var writer = new StreamWriter(ConfigFilePath))
            {
                foreach (IGrouping<string, ConfigEntryBase> section in m_entries.GroupBy(e => e.Section))
                {
                    writer.WriteLine("[" + section.Key + "]");
                    writer.WriteLine();
                    foreach (ConfigEntryBase entry in section)
                    {
                        writer.WriteLine("## " + entry.Description);
                        writer.WriteLine(entry.Key + " = " + entry.ValueText);
                        writer.WriteLine();
                    }
                }
            }
        }
    }
}
