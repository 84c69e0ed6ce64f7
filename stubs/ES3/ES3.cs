// Stand-in for Easy Save 3 (ES3): keys kept as a JSON object in SaveFile.es3 under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

public static class ES3
{
    const string DefaultFile = "SaveFile.es3";
    static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

    static string FilePath => Path.Combine(Application.persistentDataPath, DefaultFile);

    static JsonObject ReadFile()
    {
        var path = FilePath;
        if (!File.Exists(path)) return null;
        var text = File.ReadAllText(path);
        return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject ?? new JsonObject();
    }

    static void WriteFile(JsonObject root)
    {
        var path = FilePath;
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        var temp = path + ".tmp";
        File.WriteAllText(temp, root.ToJsonString(options));
        File.Move(temp, path, true);
    }

    public static void Save<T>(string key, T value)
    {
        var root = ReadFile() ?? new JsonObject();
        // Unlike Easy Save 3, which writes each value together with a type entry beside it, this
        // stub stores only the bare JSON of the value under the key.
        root[key] = JsonSerializer.SerializeToNode(value, options);
        WriteFile(root);
    }

    public static T Load<T>(string key)
    {
        var root = ReadFile();
        if (root == null) throw new FileNotFoundException("File \"" + FilePath + "\" could not be found.");
        if (!root.TryGetPropertyValue(key, out var node)) throw new KeyNotFoundException("Key \"" + key + "\" was not found in file \"" + DefaultFile + "\".");
        return node == null ? default : node.Deserialize<T>(options);
    }

    public static bool KeyExists(string key)
    {
        var root = ReadFile();
        return root != null && root.ContainsKey(key);
    }

    public static void DeleteKey(string key)
    {
        var root = ReadFile();
        if (root == null || !root.Remove(key)) return;
        WriteFile(root);
    }
}
