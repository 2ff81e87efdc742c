// Stand-in for the Xam.Plugins.Settings package (Plugin.Settings), which no registry here serves:
// string settings kept in settings.json in the app's data folder, so they outlast a restart.
// The file is read at each call, so a change of data folder (XDG_DATA_HOME) takes effect at once.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Plugin.Settings
{
    public class SettingsFile
    {
        // Create: without it GetFolderPath answers "" while the folder does not exist yet.
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "QuariDex", "settings.json");

        static Dictionary<string, string> Read()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, string>();
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath));
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            return Read().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            var values = Read();
            values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            return true;
        }
    }

    public static class CrossSettings
    {
        public static SettingsFile Current { get; } = new SettingsFile();
    }
}
