// Stand-in for the BepInEx mod loader (BepInEx, BepInEx.Configuration, BepInEx.Logging): plug-in
// metadata, a logger that prints to the console and config files under BepInEx/config.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// This stub drops Version; BepInEx's BepInPlugin keeps it as a parsed Version property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }

        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;

        public ConfigFile(string configPath)
        {
            path = configPath;
        }

        // Reads `key = value` under [section]; a setting not in the file yet is written there with
        // its description and default, for the user to change.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string current = null;
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string[] parts = line.Split('=', 2);
                if (line.StartsWith('[')) current = line.Trim().Trim('[', ']');
                else if (current == section && parts.Length == 2 && parts[0].Trim() == key)
                {
                    string value = parts[1].Trim();
                    return new ConfigEntry<T>((T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), value) : Convert.ChangeType(value, typeof(T))));
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Each missing key appends its own [section] header here, while BepInEx writes one
            // header per section.
            File.AppendAllText(path, $"[{section}]\n\n## {description}\n# Default value: {defaultValue}\n{key} = {defaultValue}\n\n");
            return new ConfigEntry<T>(defaultValue);
        }
    }

    public class ConfigEntry<T>
    {
        public ConfigEntry(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Read-only in this stub; in BepInEx, Value can be set and raises SettingChanged.
        /// </summary>
        public T Value { get; }
    }
}
