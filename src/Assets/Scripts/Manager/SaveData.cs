/*
 * Holds every saved value as a string in a dictionary that loads lazily from savedata.json the
 * first time Data is read. The typed getters and setters convert through the invariant culture or
 * JsonUtility, so a value such as 1.5 is always written with a dot. Changes stay only in memory
 * until Save writes the whole dictionary. The file stores keys and values as two parallel lists
 * because JsonUtility cannot serialize a Dictionary. Load throws away what is in memory and
 * re-reads the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

// ゲームの保存データ。値はメモリに持ち、Save() で persistentDataPath のファイルに書く。次の起動で読み戻す
public static class SaveData
{
    [Serializable]
    class Store
    {
        public List<string> keys = new List<string>();
        public List<string> values = new List<string>();
    }

    [Serializable]
    class ListWrapper<T>
    {
        public List<T> list;
    }

    static Dictionary<string, string> data;
    static string loadedPath;

    public static string FilePath
    {
        get { return Path.Combine(Application.persistentDataPath, "savedata.json"); }
    }

    static Dictionary<string, string> Data
    {
        get
        {
            // loadedPath starts as null, so the first access always loads. A later change of
            // persistentDataPath also reloads, which drops any unsaved changes.
            if (loadedPath != Application.persistentDataPath)
            {
                Load();
            }
            return data;
        }
    }

    // ファイルから読み直す（起動時、クラウドのデータを受け取った時）
    public static void Load()
    {
        loadedPath = Application.persistentDataPath;
        data = new Dictionary<string, string>();
        if (File.Exists(FilePath))
        {
            Store store = JsonUtility.FromJson<Store>(File.ReadAllText(FilePath));
            // Save keeps the two lists the same length, so index i pairs them. If a key appears
            // twice in the file, the later value wins.
            for (int i = 0; i < store.keys.Count; i++)
            {
                data[store.keys[i]] = store.values[i];
            }
        }
    }

    public static void Save()
    {
        Store store = new Store();
        foreach (var pair in Data)
        {
            store.keys.Add(pair.Key);
            store.values.Add(pair.Value);
        }
        File.WriteAllText(FilePath, JsonUtility.ToJson(store));
    }

    public static bool ContainsKey(string key)
    {
        return Data.ContainsKey(key);
    }

    public static void Clear()
    {
        // This empties only the in-memory values. The file keeps its old contents until Save is
        // called.
        Data.Clear();
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        // Values are untyped strings, so reading a key written by SetFloat, for example "1.5",
        // with GetInt makes int.Parse throw a FormatException.
        return ContainsKey(key) ? int.Parse(Data[key], CultureInfo.InvariantCulture) : defaultValue;
    }

    public static void SetInt(string key, int value)
    {
        Data[key] = value.ToString(CultureInfo.InvariantCulture);
    }

    public static float GetFloat(string key, float defaultValue = 0f)
    {
        return ContainsKey(key) ? float.Parse(Data[key], CultureInfo.InvariantCulture) : defaultValue;
    }

    public static void SetFloat(string key, float value)
    {
        Data[key] = value.ToString(CultureInfo.InvariantCulture);
    }

    public static string GetString(string key, string defaultValue = "")
    {
        return ContainsKey(key) ? Data[key] : defaultValue;
    }

    public static void SetString(string key, string value)
    {
        Data[key] = value;
    }

    // JsonUtility で写しを持つので、保存後に元のオブジェクトを変えても保存した値は変わらない
    public static T GetClass<T>(string key, T defaultValue)
    {
        return ContainsKey(key) ? JsonUtility.FromJson<T>(Data[key]) : defaultValue;
    }

    public static void SetClass<T>(string key, T value)
    {
        Data[key] = JsonUtility.ToJson(value);
    }

    public static List<T> GetList<T>(string key, List<T> defaultValue)
    {
        // The list is wrapped in an object because JsonUtility cannot serialize a bare List at the
        // top level.
        return ContainsKey(key) ? JsonUtility.FromJson<ListWrapper<T>>(Data[key]).list : defaultValue;
    }

    public static void SetList<T>(string key, List<T> value)
    {
        Data[key] = JsonUtility.ToJson(new ListWrapper<T> { list = value });
    }
}
