using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

/** @brief random numbers for decisions that are not part of the dealt game (AI choices, start player) */
public static class RandomHelper
{
    private static readonly Random random = new Random();

    /** @brief a number in [0, 1) */
    public static float next()
    {
        return (float)random.NextDouble();
    }

    /** @brief a number from min to max, both included */
    public static int next(int min, int max)
    {
        return (int)random.NextInt64(min, (long)max + 1);
    }

    public static T pickRandom<T>(IList<T> items)
    {
        return items[random.Next(items.Count)];
    }

    /** @brief a key picked with a chance proportional to its weight */
    public static T pickWeightedRandom<T>(Dictionary<T, int> weights)
    {
        int sum = weights.Values.Sum();
        int pick = random.Next(sum);
        foreach (var entry in weights)
        {
            pick -= entry.Value;
            if (pick < 0)
            {
                return entry.Key;
            }
        }
        return weights.Keys.First();
    }
}

public static class MathHelper
{
    /** @brief maps value from [fromMin, fromMax] linearly onto [toMin, toMax] */
    public static float mapIntoRange(float value, float fromMin, float fromMax, float toMin, float toMax)
    {
        if (fromMax == fromMin)
        {
            return toMin;
        }
        return toMin + (value - fromMin) / (fromMax - fromMin) * (toMax - toMin);
    }

    public static int clamp(int min, int value, int max)
    {
        return Math.Max(min, Math.Min(value, max));
    }

    public static float Lerp(float from, float to, float t)
    {
        return from + (to - from) * t;
    }
}

public static class Crc32
{
    /** @brief the CRC-32 of a string's UTF-8 bytes, as 8 hex digits */
    public static string CRC32OfString(string text)
    {
        uint crc = 0xffffffff;
        foreach (byte b in Encoding.UTF8.GetBytes(text))
        {
            crc ^= b;
            for (int i = 0; i < 8; i++)
            {
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xedb88320 : crc >> 1;
            }
        }
        return (~crc).ToString("x8");
    }
}

public static class Combinatorics
{
    /** @brief every choice of k indices out of 0..n-1, in increasing order */
    public static IEnumerable<int[]> iterateCombinations(int n, int k)
    {
        if (k < 0 || k > n)
        {
            yield break;
        }
        var indices = Enumerable.Range(0, k).ToArray();
        while (true)
        {
            yield return (int[])indices.Clone();
            int i = k - 1;
            while (i >= 0 && indices[i] == n - k + i)
            {
                i--;
            }
            if (i < 0)
            {
                yield break;
            }
            indices[i]++;
            for (int j = i + 1; j < k; j++)
            {
                indices[j] = indices[j - 1] + 1;
            }
        }
    }
}

/** @brief measures nested sections of code and logs how long each took */
public static class Profile
{
    private static readonly Stack<KeyValuePair<string, Stopwatch>> sections = new Stack<KeyValuePair<string, Stopwatch>>();

    public static void start(string name)
    {
        sections.Push(new KeyValuePair<string, Stopwatch>(name, Stopwatch.StartNew()));
    }

    public static void end()
    {
        var section = sections.Pop();
        Log.instance().write("PROFILE", string.Format("{0} took {1} ms", section.Key, section.Value.ElapsedMilliseconds));
    }
}
