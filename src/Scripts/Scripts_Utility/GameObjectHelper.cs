/*
 * Creates a named GameObject at the world origin, optionally kept across scene loads, and returns
 * a new component of type T on it; the name-only overload never persists it.
 */
using UnityEngine;

public static class GameObjectHelper
{
    public static T createWithComponent<T> (string name, bool dontDestroyOnLoad) where T:Component
    {
        GameObject res = new GameObject(name);
        res.transform.position = Vector3.zero;
        if(dontDestroyOnLoad)
        {
            GameObject.DontDestroyOnLoad(res);
        }
        return res.AddComponent<T>();
    }

    public static T createWithComponent<T>(string name) where T:Component
    {
        return createWithComponent<T>(name, false);
    }
}
