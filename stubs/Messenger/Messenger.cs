// Stand-in for the Advanced C# Messenger (a Unity community script): string-keyed global events.
// A listener's argument types must match the broadcast's; a broadcast nobody listens to does nothing.
// Cleanup() drops every listener but those of messages marked permanent.
using System;
using System.Collections.Generic;

/// <summary>
/// Keeps one combined delegate per message name and calls it on Broadcast, throwing a
/// ListenerException when a listener's delegate type differs from the others and a
/// BroadcastException when a broadcast's type does. Removing a listener from a message that has
/// none does nothing in this stub, while the Advanced C# Messenger throws a ListenerException for
/// that.
/// </summary>
public delegate void Callback();
public delegate void Callback<T>(T arg1);
public delegate void Callback<T, U>(T arg1, U arg2);
public delegate void Callback<T, U, V>(T arg1, U arg2, V arg3);

public class BroadcastException : Exception
{
    public BroadcastException(string message) : base(message) { }
}

public class ListenerException : Exception
{
    public ListenerException(string message) : base(message) { }
}

public static class Messenger
{
    private static readonly Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();
    private static readonly HashSet<string> permanentMessages = new HashSet<string>();

    public static void MarkAsPermanent(string eventType)
    {
        permanentMessages.Add(eventType);
    }

    public static void Cleanup()
    {
        foreach (var eventType in new List<string>(eventTable.Keys))
        {
            if (!permanentMessages.Contains(eventType))
            {
                eventTable.Remove(eventType);
            }
        }
    }

    private static void add(string eventType, Delegate listener)
    {
        Delegate existing;
        if (eventTable.TryGetValue(eventType, out existing) && existing != null && existing.GetType() != listener.GetType())
        {
            throw new ListenerException(string.Format("listener for \"{0}\" has type {1}, the others have {2}",
                eventType, listener.GetType().Name, existing.GetType().Name));
        }
        eventTable[eventType] = Delegate.Combine(existing, listener);
    }

    private static void remove(string eventType, Delegate listener)
    {
        Delegate existing;
        if (eventTable.TryGetValue(eventType, out existing))
        {
            var rest = Delegate.Remove(existing, listener);
            if (rest == null)
            {
                eventTable.Remove(eventType);
            }
            else
            {
                eventTable[eventType] = rest;
            }
        }
    }

    private static T listeners<T>(string eventType) where T : class
    {
        Delegate existing;
        if (!eventTable.TryGetValue(eventType, out existing) || existing == null)
        {
            return null;
        }
        var typed = existing as T;
        if (typed == null)
        {
            throw new BroadcastException(string.Format("broadcast \"{0}\" as {1}, but its listeners are {2}",
                eventType, typeof(T).Name, existing.GetType().Name));
        }
        return typed;
    }

    public static void AddListener(string eventType, Callback handler) { add(eventType, handler); }
    public static void AddListener<T>(string eventType, Callback<T> handler) { add(eventType, handler); }
    public static void AddListener<T, U>(string eventType, Callback<T, U> handler) { add(eventType, handler); }
    public static void AddListener<T, U, V>(string eventType, Callback<T, U, V> handler) { add(eventType, handler); }

    public static void RemoveListener(string eventType, Callback handler) { remove(eventType, handler); }
    public static void RemoveListener<T>(string eventType, Callback<T> handler) { remove(eventType, handler); }
    public static void RemoveListener<T, U>(string eventType, Callback<T, U> handler) { remove(eventType, handler); }
    public static void RemoveListener<T, U, V>(string eventType, Callback<T, U, V> handler) { remove(eventType, handler); }

    public static void Broadcast(string eventType)
    {
        var callback = listeners<Callback>(eventType);
        if (callback != null) callback();
    }

    public static void Broadcast<T>(string eventType, T arg1)
    {
        var callback = listeners<Callback<T>>(eventType);
        if (callback != null) callback(arg1);
    }

    public static void Broadcast<T, U>(string eventType, T arg1, U arg2)
    {
        var callback = listeners<Callback<T, U>>(eventType);
        if (callback != null) callback(arg1, arg2);
    }

    public static void Broadcast<T, U, V>(string eventType, T arg1, U arg2, V arg3)
    {
        var callback = listeners<Callback<T, U, V>>(eventType);
        if (callback != null) callback(arg1, arg2, arg3);
    }
}
