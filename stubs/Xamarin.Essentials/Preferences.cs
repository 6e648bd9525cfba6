// Stands in for Xamarin.Essentials.Preferences (the bool values the app keeps): kept in a JSON file in
// the app's data folder, so they last across runs; a missing key gives the default.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object gate = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "shared_prefs", "xamarin_essentials.json");

        public static bool Get(string key, bool defaultValue)
        {
            lock (gate)
                return Read().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, bool value)
        {
            lock (gate)
            {
                var values = Read();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        static Dictionary<string, bool> Read()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, bool>();
            return JsonConvert.DeserializeObject<Dictionary<string, bool>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, bool>();
        }
    }
}
