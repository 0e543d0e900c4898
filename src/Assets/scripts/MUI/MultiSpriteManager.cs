using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/**
 * @brief reads the sprite sheet descriptions that come with an atlas texture: a line per sprite,
 * "name x y width height" in pixels
 */
public static class MultiSpriteManager
{
    private static IEnumerable<string[]> entries(string text)
    {
        foreach (var line in text.Split('\n'))
        {
            var columns = line.Trim().Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
            if (columns.Length == 5)
            {
                yield return columns;
            }
        }
    }

    public static List<string> listAllAvailableSpriteNamesInText(string text)
    {
        var names = new List<string>();
        foreach (var columns in entries(text))
        {
            names.Add(columns[0]);
        }
        return names;
    }

    /** @brief the sprite's rectangle on the sheet; an empty rectangle if the sheet lacks it */
    public static Rect searchSpriteRectFromSpriteName(string text, string name)
    {
        foreach (var columns in entries(text))
        {
            if (columns[0] == name)
            {
                float[] v = new float[4];
                for (int i = 0; i < 4; i++)
                {
                    v[i] = float.Parse(columns[i + 1], CultureInfo.InvariantCulture);
                }
                return new Rect(v[0], v[1], v[2], v[3]);
            }
        }
        return new Rect(0, 0, 0, 0);
    }
}
