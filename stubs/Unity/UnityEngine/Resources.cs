// Stand-in for Unity's UnityEngine.Resources: files of the resources folder as TextAssets, component prefabs from path.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using StandIn;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> Loaded = new Dictionary<string, Object>();
        static readonly string[] TextKinds = { ".bytes", ".txt", ".csv", ".json" };

        /// <summary>
        /// Only .bytes, .txt, .csv and .json files are found here, each returned as a TextAsset,
        /// while Unity's Resources.Load also loads other asset kinds such as textures and audio
        /// clips.
        /// </summary>
        public static Object Load(string path)
        {
            if (Loaded.TryGetValue(path, out var o)) return o;
            var file = TextKinds.Select(e => Path.Combine(World.ResourcesPath, path + e)).FirstOrDefault(File.Exists);
            return file == null ? null : Loaded[path] = new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
        }

        public static T Load<T>(string path) where T : Object
        {
            if (!typeof(Component).IsAssignableFrom(typeof(T))) return Load(path) as T;
            var key = typeof(T).FullName + ":" + path;
            if (Loaded.TryGetValue(key, out var o)) return o as T;
            var file = Path.Combine(World.ResourcesPath, path + ".json");
            if (!File.Exists(file)) return null;
            var go = new GameObject(path, false);
            var c = go.AddComponentInternal(typeof(T));
            JsonConvert.PopulateObject(File.ReadAllText(file), c, Serializer.JsonSettings);
            Serializer.ApplyDefaults(c);
            Loaded[key] = c;
            return c as T;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => World.Find(typeof(T), true).Cast<T>().ToArray();
    }
}
