// Replacement for Xam.Plugins.Settings (Plugin.Settings), which the registry does not serve.
// Values are kept in a file in the app's private storage, as SharedPreferences are, so they
// survive a restart of the app.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        bool GetValueOrDefault(string key, bool defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, string value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        static readonly object Gate = new object();

        /// <summary>Read on every call, so the folder follows Application.Context.</summary>
        static string FilePath => Path.Combine(Android.App.Application.Context.FilesDir.ToString(), "settings.json");

        public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, defaultValue);
        public int GetValueOrDefault(string key, int defaultValue) => Get(key, defaultValue);
        public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue);
        public bool AddOrUpdateValue(string key, bool value) => Set(key, value);
        public bool AddOrUpdateValue(string key, int value) => Set(key, value);
        public bool AddOrUpdateValue(string key, string value) => Set(key, value);

        static T Get<T>(string key, T defaultValue)
        {
            lock (Gate)
            {
                JsonElement value;
                return Load().TryGetValue(key, out value) ? value.Deserialize<T>() : defaultValue;
            }
        }

        static bool Set<T>(string key, T value)
        {
            lock (Gate)
            {
                var values = Load();
                values[key] = JsonSerializer.SerializeToElement(value);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                return true;
            }
        }

        static Dictionary<string, JsonElement> Load()
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                : new Dictionary<string, JsonElement>();
        }
    }
}
