/*
 * Serializable containers that match a language file's list of key and value string pairs.
 */
using System;

// 言語ファイルの形 { "items": [ { "key": ..., "value": ... } ] }
[Serializable]
public class LocalizationData
{
    public LocalizationItem[] items;
}

[Serializable]
public class LocalizationItem
{
    public string key;
    public string value;
}
