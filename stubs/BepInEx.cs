// Stand-in for BepInEx: the plug-in attributes, and the base plug-in class with its logger, which
// prints to the console, and its config file, BepInEx/config/<GUID>.cfg under the working folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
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
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID)
        {
            this.DependencyGUID = DependencyGUID;
        }

        public string DependencyGUID { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"), true);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly List<Entry> entries = new List<Entry>();

        /// <summary>
        /// saveOnInit is ignored here, so a missing file is written only at the first Bind. BepInEx
        /// instead saves a new config file as soon as it is constructed with saveOnInit true.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath))
            {
                return;
            }
            string section = "";
            foreach (string line in File.ReadAllLines(configPath).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (!line.StartsWith("#") && line.Contains("="))
                {
                    int equals = line.IndexOf('=');
                    entries.Add(new Entry { section = section, key = line.Substring(0, equals).Trim(), value = line.Substring(equals + 1).Trim() });
                }
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>The value written in the file, or the default, written there with its description.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            Entry entry = entries.Find(e => e.section == section && e.key == key);
            if (entry == null)
            {
                entry = new Entry { section = section, key = key, value = defaultValue is bool b ? (b ? "true" : "false") : Convert.ToString(defaultValue, CultureInfo.InvariantCulture) };
                entries.Add(entry);
            }
            bool described = entry.description != null;
            entry.description = description;
            if (!described)
            {
                Save();
            }
            // Each Bind returns a new entry that holds a copy of the value, so setting Value
            // changes neither the file nor other entries. In BepInEx the entry for a key is
            // shared, and its Value setter saves the file by default.
            return new ConfigEntry<T> { Value = (T)Convert.ChangeType(entry.value, typeof(T), CultureInfo.InvariantCulture) };
        }

        private void Save()
        {
            var text = new StringBuilder();
            foreach (IGrouping<string, Entry> section in entries.GroupBy(e => e.section))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                foreach (Entry entry in section)
                {
                    if (entry.description != null)
                    {
                        text.AppendLine("## " + entry.description);
                    }
                    text.AppendLine($"{entry.key} = {entry.value}").AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        private class Entry
        {
            public string section, key, value, description;
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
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

        private void Log(string level, object data) => Console.WriteLine($"[{level}:{SourceName}] {data}");
        public void LogDebug(object data) => Log("Debug", data);
        public void LogError(object data) => Log("Error", data);
        public void LogFatal(object data) => Log("Fatal", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogMessage(object data) => Log("Message", data);
        public void LogWarning(object data) => Log("Warning", data);
    }
}
