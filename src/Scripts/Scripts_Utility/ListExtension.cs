using System.Linq;
using System.Collections.Generic;

public static class ListExtension 
{
	public static bool setEquals<T> (this List<T> a, List<T> b)
	{
		if(a.Count != b.Count)
		{
			return false;
		}
		
		// Intersect and Union drop duplicates, so [1,1,2] and [1,2,2] compare as equal.
		if(a.Intersect(b).Count() != a.Union(b).Count())
		{
			return false;
		}
		
		return true;
	}
	
	public static bool contains<T>(this List<T> a, List<T> b)
	{
		// True when every distinct element of b occurs in a; duplicates in b are ignored.
		return a.Intersect(b).Count() == b.Distinct().Count();
	}
	
	// returns a list's last element, dangerous. make sure the list is not empty before calling.
	public static T last<T>(this List<T> l)
	{
		if(l.Count == 0)
		{
			throw new System.Exception ("an empty list does not have a last element");
        }
		return l[l.Count-1];
    }

	
	public static void AddRange<T>(this Queue<T> t, IEnumerable<T> l)
	{
		foreach(T x in l)
		{
			t.Enqueue(x);
		}
	}

}
