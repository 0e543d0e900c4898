/*
 * Helpers that copy a sequence into a list or join it into one space-separated debug string.
 */
using System.Collections.Generic;

public static class IEnumerableExtension 
{
	public static List<T> toList<T>(this IEnumerable<T> l)
	{
		return new List<T>(l);
    }

    public static string contentToString<T>(this IEnumerable<T> l)
    {
        string res = string.Empty;
        foreach (T x in l)
        {
            string item_str = x.ToString();
            // Items longer than 100 characters are cut to 100 and marked with "...", and every
            // item, including the last, is followed by a space.
            int maxlen = 100;
            if (item_str.Length > maxlen)
            {

                item_str = item_str.Substring(0, System.Math.Min(item_str.Length, maxlen)) + "...";
            }
            res += item_str + " ";
        }
        return res;
    }
}
