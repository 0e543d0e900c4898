/*
 * Returns the value stored for the key, or the caller's default when the key is absent; this does
 * a contains check followed by the indexer.
 */
using UnityEngine;
using System.Collections.Generic;

public static class DictionaryExtensions
{
    public static V getValueWithDefault<K, V>( this Dictionary<K, V> dictionary, K key, V defaultValue )
    {
        if( dictionary.ContainsKey( key ) )
        {
            return dictionary[key];
        }
        return defaultValue;
    }
}
