// Stand-in for Microsoft.Maui.Storage Preferences and SecureStorage: values kept in files under ZALNEVAN_DATA.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Microsoft.Maui.Storage
{
    // One JSON file of string values; read and written at each call, so a new process (or a new
    // ZALNEVAN_DATA) sees what was stored.
    internal static class StoreFile
    {
        private static readonly object Gate = new object();

        private static string PathOf(string name)
        {
            // Values sit in JSON files under this folder, unlike MAUI, which keeps preferences in
            // the platform's own store (SharedPreferences on Android).
            var folder = Environment.GetEnvironmentVariable("ZALNEVAN_DATA");
            if (string.IsNullOrEmpty(folder))
                folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".zalnevan");
            return System.IO.Path.Combine(folder, name);
        }

        private static Dictionary<string, string> Read(string path)
            => File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();

        public static string Get(string name, string key)
        {
            lock (Gate)
                return Read(PathOf(name)).TryGetValue(key, out var value) ? value : null;
        }

        public static bool Update(string name, Func<Dictionary<string, string>, bool> change)
        {
            lock (Gate)
            {
                var path = PathOf(name);
                var values = Read(path);
                var changed = change(values);
                if (changed)
                {
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                    File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(values));
                    File.Move(path + ".tmp", path, true);
                }
                return changed;
            }
        }
    }

    /// <summary>
    /// Only string, bool, int, long and double values are handled, and there is no ContainsKey or
    /// Clear, unlike MAUI's Preferences, which also takes float and DateTime values and
    /// shared-container names.
    /// </summary>
    public static class Preferences
    {
        private const string FileName = "preferences.json";

        private static T Get<T>(string key, T defaultValue, Func<string, T> parse)
        {
            var stored = StoreFile.Get(FileName, key);
            return stored == null ? defaultValue : parse(stored);
        }

        private static void Store(string key, string value)
            => StoreFile.Update(FileName, values =>
            {
                // A null string removes the key, as on the device.
                if (value == null)
                    return values.Remove(key);
                values[key] = value;
                return true;
            });

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, s => s);
        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, bool.Parse);
        public static int Get(string key, int defaultValue) => Get(key, defaultValue, s => int.Parse(s, CultureInfo.InvariantCulture));
        public static long Get(string key, long defaultValue) => Get(key, defaultValue, s => long.Parse(s, CultureInfo.InvariantCulture));
        public static double Get(string key, double defaultValue) => Get(key, defaultValue, s => double.Parse(s, CultureInfo.InvariantCulture));

        public static void Set(string key, string value) => Store(key, value);
        public static void Set(string key, bool value) => Store(key, value.ToString());
        public static void Set(string key, int value) => Store(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, long value) => Store(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, double value) => Store(key, value.ToString("R", CultureInfo.InvariantCulture));

        public static void Remove(string key) => StoreFile.Update(FileName, values => values.Remove(key));
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values are written to this file as plain JSON text, unlike MAUI's SecureStorage, which
        /// encrypts them with the platform's key store.
        /// </summary>
        private const string FileName = "securestorage.json";

        public static Task<string> GetAsync(string key) => Task.FromResult(StoreFile.Get(FileName, key));

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            StoreFile.Update(FileName, values => { values[key] = value; return true; });
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => StoreFile.Update(FileName, values => values.Remove(key));
    }
}
