// Stand-in for the Xam.Plugins.Settings package (Plugin.Settings): the app's key/value settings,
// kept in a JSON file whose path is itself a setting.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Only string, int and bool overloads are declared here, with no optional file-name argument;
    /// the plugin's interface also has long, double, decimal, Guid and DateTime overloads, and
    /// Remove, Clear and Contains.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);

        int GetValueOrDefault(string key, int defaultValue);

        bool GetValueOrDefault(string key, bool defaultValue);

        bool AddOrUpdateValue(string key, string value);

        bool AddOrUpdateValue(string key, int value);

        bool AddOrUpdateValue(string key, bool value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly FileSettings settings = new FileSettings();

        /// <summary>
        /// The JSON file the settings live in. Defaults to the APP_SETTINGS_FILE environment
        /// variable, else settings.json in the user's local application data folder. Setting it
        /// makes the settings read from the new file.
        /// </summary>
        public static string FilePath
        {
            get { return settings.Path; }
            set { settings.Load(value ?? DefaultPath()); }
        }

        public static ISettings Current
        {
            get { return settings; }
        }

        internal static string DefaultPath()
        {
            var fromEnvironment = Environment.GetEnvironmentVariable("APP_SETTINGS_FILE");
            if (!string.IsNullOrEmpty(fromEnvironment))
            {
                return fromEnvironment;
            }

            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return System.IO.Path.Combine(folder, "settings.json");
        }
    }

    /// <summary>
    /// Settings held in memory and written through to one JSON object file on every change.
    /// </summary>
    class FileSettings : ISettings
    {
        readonly object gate = new object();
        JObject values;
        string path;

        public string Path
        {
            get
            {
                lock (gate)
                {
                    EnsureLoaded();
                    return path;
                }
            }
        }

        public void Load(string newPath)
        {
            lock (gate)
            {
                path = newPath;
                values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            }
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            return Get(key, defaultValue);
        }

        public int GetValueOrDefault(string key, int defaultValue)
        {
            return Get(key, defaultValue);
        }

        public bool GetValueOrDefault(string key, bool defaultValue)
        {
            return Get(key, defaultValue);
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            return Set(key, value);
        }

        public bool AddOrUpdateValue(string key, int value)
        {
            return Set(key, value);
        }

        public bool AddOrUpdateValue(string key, bool value)
        {
            return Set(key, value);
        }

        T Get<T>(string key, T defaultValue)
        {
            lock (gate)
            {
                EnsureLoaded();
                var token = values[key];
                if (token == null || token.Type == JTokenType.Null)
                {
                    return defaultValue;
                }

                return token.ToObject<T>();
            }
        }

        bool Set<T>(string key, T value)
        {
            lock (gate)
            {
                EnsureLoaded();
                var token = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                if (JToken.DeepEquals(values[key], token))
                {
                    return false;
                }

                values[key] = token;
                var folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
                Directory.CreateDirectory(folder);
                File.WriteAllText(path, values.ToString(Formatting.Indented));
                return true;
            }
        }

        void EnsureLoaded()
        {
            if (values == null)
            {
                Load(CrossSettings.DefaultPath());
            }
        }
    }
}
