/*
 * Loads a saved object, list or dictionary by identifier, or returns a new empty one when ES2 has
 * nothing under that identifier; the new value is not saved.
 */
using System.Collections.Generic;

namespace PelnoNor.Utils
{
    public static class ES2Utils
    {
        public static T LoadOrCreate<T>(string identifier) where T : new()
        {
            return ES2.Exists(identifier) ? ES2.Load<T>(identifier) : new T();
        }

        public static List<T> LoadListOrCreate<T>(string identifier)
        {
            return ES2.Exists(identifier) ? ES2.LoadList<T>(identifier) : new List<T>();
        }

        public static Dictionary<TKey, TValue> LoadDictionaryOrCreate<TKey, TValue>(string identifier)
        {
            return ES2.Exists(identifier) ? ES2.LoadDictionary<TKey, TValue>(identifier) : new Dictionary<TKey, TValue>();
        }
    }
}
