// Stand-in helper for the Google Play Games service's storage: the folder in env GAME_CLOUD_DIR (read on every use), else ./cloudsave.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GooglePlayGames
{
    internal static class CloudFolder
    {
        internal static string Dir
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("GAME_CLOUD_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Directory.GetCurrentDirectory(), "cloudsave");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        internal static string SavedGamePath(string filename)
        {
            var dir = Path.Combine(Dir, "savedgames");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, filename);
        }

        /// <summary>A kept table (leaderboards.json, achievements.json): id → value, sorted by id.</summary>
        internal static SortedDictionary<string, T> Load<T>(string file)
        {
            var path = Path.Combine(Dir, file);
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<SortedDictionary<string, T>>(File.ReadAllText(path))
                : new SortedDictionary<string, T>();
        }

        internal static void Save<T>(string file, SortedDictionary<string, T> table)
        {
            File.WriteAllText(Path.Combine(Dir, file), JsonConvert.SerializeObject(table, Formatting.Indented));
        }
    }
}
