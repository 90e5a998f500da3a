/*
 * Keeps an in-memory cache of ES2 values for one file identifier. The constructor loads the whole
 * file once if it exists. Get fills the cache per key from that snapshot or from the default, and
 * Set updates the cache and at once saves just that key's tag. TryGet and ContainsKey see only the
 * cache, so a key stored in the file but not yet read with Get or written with Set counts as
 * absent.
 */
using System;
using System.Collections.Generic;
using GarleVia.Utils.Extensions;
using UnityEngine;

namespace PelnoNor.Utils
{
    /// <summary>
    /// Simple wrapper for using ES2 as a backing file for a Property Bag
    /// </summary>
    public class ES2Prefs
    {
        /// <summary>
        /// When true, Set logs a failed save instead of rethrowing it; the cached value has been
        /// updated either way.
        /// </summary>
        public bool IgnoreIOExceptions = false;

        private readonly string _identifier;
        private readonly EncryptionType _encryptionType;
        private readonly ES2Data _baseData;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public ES2Prefs(string identifier, EncryptionType encryptionType = EncryptionType.None)
        {
            _identifier = identifier;
            _encryptionType = encryptionType;

            try
            {
                // A missing file leaves _baseData null, so every Get then returns its default.
                _baseData = ES2.Exists(identifier) ? ES2.LoadAll(identifier, GetSettings()) : null;
            }
            catch (Exception e)
            {
                if (IgnoreIOExceptions)
                    Debug.LogException(e);
                else throw;
            }
        }

        public void Set<T>(string key, T value)
        {
            _values[key] = value;
            try
            {
                ES2.Save(value, _identifier, GetSettings(key));
            }
            catch (Exception e)
            {
                if (IgnoreIOExceptions)
                    Debug.LogException(e);
                else throw;
            }
        }

        public T Get<T>(string key, T defaultValue = default (T))
        {
            // The first Get caches whatever it returns, even a default: Get("x", 5) on a missing
            // key stores 5, and a later Get("x", 7) returns 5.
            if (!_values.ContainsKey(key))
                _values[key] = _baseData != null && _baseData.TagExists(key) ? _baseData.Load<T>(key) : defaultValue;
            return (T) _values.GetOrDefault(key, defaultValue);
        }

        public bool TryGet<T>(string key, out T value)
        {
            object outValue;
            if (_values.TryGetValue(key, out outValue))
            {
                value = (T) outValue;
                return true;
            }
            value = default (T);
            return false;
        }

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        /// <summary>
        /// A null tag gives settings for the whole file, which is what LoadAll uses, while Set
        /// passes its key so that only that tag is written. The encryption type is fixed at
        /// construction, so loads and saves always use the same settings.
        /// </summary>
        private ES2Settings GetSettings(string tag = null)
        {
            switch (_encryptionType)
            {
                case EncryptionType.Obfuscation:
                    return new ES2Settings
                    {
                        encrypt = true,
                        encryptionType = ES2Settings.EncryptionType.Obfuscate,
                        encryptionPassword = "<encryption-password>",
                        tag = tag
                    };
                case EncryptionType.Encryption:
                    return new ES2Settings
                    {
                        encrypt = true,
                        encryptionType = ES2Settings.EncryptionType.AES128,
                        encryptionPassword = "<encryption-password>",
                        tag = tag
                    };
                default:
                    return new ES2Settings
                    {
                        encrypt = false,
                        tag = tag
                    };
            }
        }

        public enum EncryptionType
        {
            None,
            Obfuscation,
            Encryption
        }

        public static bool Exists(string identifier)
        {
            return ES2.Exists(identifier);
        }
    }
}
