// Stand-in for Easy Save 2's ES2, ES2Data, ES2Settings and ES2InvalidDataException: one JSON file per identifier in Application.persistentDataPath.
//
// File content (UTF-8 JSON, Newtonsoft.Json): {"tags":{"<tag>":<value>,...}} when saved with tags, or {"value":<value>}
// when saved without a tag (the whole file's value). With settings.encrypt the same text is stored AES-encrypted:
// 16 bytes IV, then the AES-128-CBC cipher text, key derived from the password (PBKDF2-SHA256).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Saves and loads values as JSON text per identifier. Save serializes the value to a token, merges
/// it into the file or replaces the file, and writes it back. Read parses the file, decrypting it
/// first if asked. Load and ES2Data turn tokens back into values, and parse, decryption and
/// conversion errors are all rethrown as ES2InvalidDataException.
/// </summary>
public static class ES2
{
    internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        ObjectCreationHandling = ObjectCreationHandling.Replace
    });

    public static bool Exists(string identifier)
    {
        return File.Exists(PathOf(identifier));
    }

    public static void Delete(string identifier)
    {
        File.Delete(PathOf(identifier));
    }

    public static void Save<T>(T param, string identifier)
    {
        Save(param, identifier, new ES2Settings());
    }

    /// <summary>
    /// With settings.tag only that tag of the file is replaced; without, the whole file. An existing
    /// file is read first, so a damaged one throws ES2InvalidDataException.
    /// </summary>
    public static void Save<T>(T param, string identifier, ES2Settings settings)
    {
        var writer = new JTokenWriter();
        Serializer.Serialize(writer, param, typeof(T));
        JObject file;
        if (settings.tag == null)
        {
            if (Exists(identifier)) Read(identifier, settings);
            file = new JObject { ["value"] = writer.Token };
        }
        else
        {
            file = Exists(identifier) ? Read(identifier, settings) : new JObject();
            if (!(file["tags"] is JObject)) file = new JObject { ["tags"] = new JObject() };
            file["tags"][settings.tag] = writer.Token;
        }
        Write(identifier, settings, file.ToString(Formatting.Indented));
    }

    public static T Load<T>(string identifier)
    {
        var value = Read(identifier, new ES2Settings())["value"];
        if (value == null) throw new ES2InvalidDataException($"ES2: '{identifier}' holds no untagged value", null);
        return ES2Data.Convert<T>(value, identifier);
    }

    public static List<T> LoadList<T>(string identifier)
    {
        return Load<List<T>>(identifier);
    }

    public static Dictionary<TKey, TValue> LoadDictionary<TKey, TValue>(string identifier)
    {
        return Load<Dictionary<TKey, TValue>>(identifier);
    }

    /// <summary>Reads every tag of the file.</summary>
    public static ES2Data LoadAll(string identifier, ES2Settings settings)
    {
        return new ES2Data(Read(identifier, settings)["tags"] as JObject ?? new JObject(), identifier);
    }

    private static string PathOf(string identifier)
    {
        return Path.Combine(Application.persistentDataPath, identifier);
    }

    private static JObject Read(string identifier, ES2Settings settings)
    {
        byte[] bytes = File.ReadAllBytes(PathOf(identifier));
        try
        {
            string text = settings.encrypt ? Decrypt(bytes, settings.encryptionPassword) : Encoding.UTF8.GetString(bytes);
            var file = JObject.Parse(text);
            if (file["tags"] is JObject || file["value"] != null) return file;
        }
        catch (Exception e) when (e is JsonException || e is CryptographicException || e is ArgumentException)
        {
            throw new ES2InvalidDataException($"ES2: '{identifier}' is not valid data", e);
        }
        throw new ES2InvalidDataException($"ES2: '{identifier}' is not valid data", null);
    }

    private static void Write(string identifier, ES2Settings settings, string text)
    {
        string path = PathOf(identifier);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        byte[] bytes = settings.encrypt ? Encrypt(text, settings.encryptionPassword) : Encoding.UTF8.GetBytes(text);
        File.WriteAllBytes(path, bytes);
    }

    private static Aes MakeAes(string password)
    {
        var aes = Aes.Create();
        aes.Key = Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, Encoding.UTF8.GetBytes("ES2 stand-in"), 10000, HashAlgorithmName.SHA256, 16);
        return aes;
    }

    private static byte[] Encrypt(string text, string password)
    {
        using (var aes = MakeAes(password))
        {
            aes.GenerateIV();
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            var bytes = new byte[16 + cipher.Length];
            aes.IV.CopyTo(bytes, 0);
            cipher.CopyTo(bytes, 16);
            return bytes;
        }
    }

    private static string Decrypt(byte[] bytes, string password)
    {
        if (bytes.Length < 32 || bytes.Length % 16 != 0) throw new CryptographicException("not AES data");
        using (var aes = MakeAes(password))
            return new UTF8Encoding(false, true).GetString(aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16)));
    }
}

/// <summary>All tags of one file, as read by ES2.LoadAll.</summary>
public class ES2Data
{
    private readonly JObject _tags;
    private readonly string _identifier;

    internal ES2Data(JObject tags, string identifier)
    {
        _tags = tags;
        _identifier = identifier;
    }

    public bool TagExists(string tag)
    {
        return _tags[tag] != null;
    }

    public T Load<T>(string tag)
    {
        var value = _tags[tag];
        if (value == null) throw new ES2InvalidDataException($"ES2: '{_identifier}' has no tag '{tag}'", null);
        return Convert<T>(value, _identifier);
    }

    internal static T Convert<T>(JToken value, string identifier)
    {
        try
        {
            return value.ToObject<T>(ES2.Serializer);
        }
        catch (Exception e) when (e is JsonException || e is ArgumentException || e is FormatException || e is InvalidCastException)
        {
            throw new ES2InvalidDataException($"ES2: '{identifier}' holds no {typeof(T).Name}", e);
        }
    }
}

public class ES2Settings
{
    public bool encrypt;
    public string encryptionPassword;
    public EncryptionType encryptionType;
    public string tag;

    /// <summary>Both kinds are stored AES-encrypted with the password.</summary>
    public enum EncryptionType
    {
        AES128,
        Obfuscate
    }
}

public class ES2InvalidDataException : Exception
{
    public ES2InvalidDataException(string message, Exception inner) : base(message, inner)
    {
    }
}
