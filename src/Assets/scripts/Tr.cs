using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * @brief the game's texts in the player's language
 *
 * The table is the resource "translations": a line per key, the key and then a text per language in the
 * order of Tr.Language, separated by tabs ("\n" stands for a line break). A text a language lacks falls back
 * to English, a key the table lacks shows as itself.
 */
public static class Tr
{
    public enum Language
    {
        ENGLISH,
        GERMAN,
        FRENCH,
        ITALIAN,
        SPANISH,
    }

    private static readonly string[] twoLetterCodes = { "en", "de", "fr", "it", "es" };

    private static Language language = Language.ENGLISH;
    private static Dictionary<string, string[]> table;

    public static void setLanguage(Language newLanguage)
    {
        language = newLanguage;
    }

    public static Language getLanguage()
    {
        return language;
    }

    public static string getLanguage2LetterCode()
    {
        return twoLetterCodes[(int)language];
    }

    public static string _(string key, params object[] args)
    {
        string text = lookup(key);
        return args.Length == 0 ? text : string.Format(text, args);
    }

    private static string lookup(string key)
    {
        if (table == null)
        {
            load();
        }
        string[] texts;
        if (key == null || !table.TryGetValue(key, out texts))
        {
            return key;
        }
        int index = (int)language;
        return index < texts.Length && texts[index].Length > 0 ? texts[index] : texts[0];
    }

    private static void load()
    {
        table = new Dictionary<string, string[]>();
        var asset = Resources.Load("translations", typeof(TextAsset)) as TextAsset;
        if (asset == null)
        {
            Log.instance().writeError("TR", "no translation table");
            return;
        }
        foreach (var line in asset.text.Split('\n'))
        {
            var columns = line.TrimEnd('\r').Split('\t');
            if (columns.Length < 2 || columns[0].Length == 0 || columns[0].StartsWith("#"))
            {
                continue;
            }
            var texts = new string[columns.Length - 1];
            for (int i = 1; i < columns.Length; i++)
            {
                texts[i - 1] = columns[i].Replace("\\n", "\n");
            }
            table[columns[0]] = texts;
        }
    }
}
