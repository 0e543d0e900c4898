using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/** @brief JSON text to and from Hashtables of plain values (numbers, strings, bools, lists, Hashtables) */
public static class SerializeHelper
{
	public static string Encode(Hashtable table)
	{
		return JsonConvert.SerializeObject(table);
	}

	public static Hashtable Decode(string json)
	{
		return JObjectToHashtable(JObject.Parse(json));
	}

	public static void Decode(object encoded, ref Hashtable table)
	{
		var decoded = JObjectToHashtable(encoded);
		if (decoded != null)
		{
			foreach (DictionaryEntry entry in decoded)
			{
				table[entry.Key] = entry.Value;
			}
		}
	}

	/** @brief a Hashtable from a JObject, JSON text or a Hashtable; null for anything else */
	public static Hashtable JObjectToHashtable(object value)
	{
		if (value is Hashtable)
		{
			return (Hashtable)value;
		}
		if (value is string)
		{
			return JObjectToHashtable(JObject.Parse((string)value));
		}
		var jobject = value as JObject;
		if (jobject == null)
		{
			return null;
		}
		var table = new Hashtable();
		foreach (var property in jobject.Properties())
		{
			table[property.Name] = toPlain(property.Value);
		}
		return table;
	}

	private static object toPlain(JToken token)
	{
		switch (token.Type)
		{
		case JTokenType.Object:
			return JObjectToHashtable(token);
		case JTokenType.Array:
			return new ArrayList(token.Select(toPlain).ToList());
		case JTokenType.Null:
		case JTokenType.Undefined:
			return null;
		default:
			return ((JValue)token).Value;
		}
	}
}
