// Stand-in for NGUI's localization pieces: Localization (static string table read from a CSV whose first row is
// "KEY,<language names...>"), ByteReader (reads a TextAsset as CSV rows) and BetterList<T> (NGUI's plain list).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class BetterList<T>
{
    T[] buffer = new T[8];
    public int size = 0;

    public T this[int i]
    {
        get { return buffer[i]; }
        set { buffer[i] = value; }
    }

    internal void Add(T item)
    {
        if (size == buffer.Length) Array.Resize(ref buffer, size * 2);
        buffer[size++] = item;
    }
}

public class ByteReader
{
    readonly string text;
    int pos;

    public ByteReader(TextAsset asset)
    {
        text = asset.text ?? "";
        if (text.Length > 0 && text[0] == '\uFEFF') pos = 1;
    }

    // The next row's fields (quoted fields may hold commas, doubled quotes and line breaks; "\n" reads as a line break),
    // or null when no row is left. Blank lines are skipped.
    public BetterList<string> ReadCSV()
    {
        while (pos < text.Length && (text[pos] == '\r' || text[pos] == '\n')) pos++;
        if (pos >= text.Length) return null;
        BetterList<string> row = new BetterList<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;
        while (pos < text.Length)
        {
            char c = text[pos++];
            if (quoted)
            {
                if (c != '"') field.Append(c);
                else if (pos < text.Length && text[pos] == '"') { field.Append('"'); pos++; }
                else quoted = false;
            }
            else if (c == '"') quoted = true;
            else if (c == ',') { row.Add(field.ToString().Replace("\\n", "\n")); field.Clear(); }
            else if (c == '\r' || c == '\n') break;
            else field.Append(c);
        }
        row.Add(field.ToString().Replace("\\n", "\n"));
        return row;
    }
}

public static class Localization
{
    static string[] languages = new string[0];
    static readonly Dictionary<string, string[]> table = new Dictionary<string, string[]>();
    static bool loaded;

    public static string language = "English";

    public static string[] knownLanguages
    {
        get { EnsureLoaded(); return languages; }
    }

    public static bool LoadCSV(TextAsset asset)
    {
        loaded = true;
        ByteReader reader = new ByteReader(asset);
        BetterList<string> header = reader.ReadCSV();
        if (header == null || header.size < 2) return false;
        languages = new string[header.size - 1];
        for (int i = 1; i < header.size; i++) languages[i - 1] = header[i].Trim();
        table.Clear();
        for (BetterList<string> row = reader.ReadCSV(); row != null; row = reader.ReadCSV())
        {
            if (string.IsNullOrEmpty(row[0])) continue;
            string[] values = new string[languages.Length];
            for (int i = 0; i < values.Length; i++) values[i] = i + 1 < row.size ? row[i + 1] : "";
            table[row[0]] = values;
        }
        return true;
    }

    public static bool Exists(string key)
    {
        EnsureLoaded();
        return table.ContainsKey(key);
    }

    // The text for the current language (the first language's when that one is empty); the key itself when missing.
    public static string Get(string key)
    {
        EnsureLoaded();
        string[] values;
        if (!table.TryGetValue(key, out values)) return key;
        int index = Array.IndexOf(languages, language);
        string text = index >= 0 ? values[index] : "";
        return string.IsNullOrEmpty(text) && values.Length > 0 ? values[0] : text;
    }

    // Forgets the table (the engine is reset: UnityEngine.StandIn.Engine.Reset); the next use reads it again.
    internal static void Reset()
    {
        loaded = false;
        languages = new string[0];
        table.Clear();
        language = "English";
    }

    // Like NGUI, the first use without a loaded table reads the "Localization" text asset from Resources if there is one.
    static void EnsureLoaded()
    {
        if (loaded) return;
        loaded = true;
        TextAsset asset = Resources.Load<TextAsset>("Localization");
        if (asset != null) LoadCSV(asset);
    }
}
