/*
 * A single instance, made on first use, holds named values of any type. Typed reads fall back to a
 * default when the name is missing or holds a value of another type.
 */
using System.Collections.Generic;

/** @brief the values one scene hands on to the next, kept in memory for one run of the program */
public class Registry
{
    private static Registry instance;
    private readonly Dictionary<string, object> values = new Dictionary<string, object>();

    public static Registry getInstance()
    {
        if (instance == null)
        {
            instance = new Registry();
        }
        return instance;
    }

    public void setValue(string name, object value)
    {
        values[name] = value;
    }

    public object getValue(string name)
    {
        object value;
        // A missing name and a name stored with null both read as null.
        return values.TryGetValue(name, out value) ? value : null;
    }

    public T getValueWithDefault<T>(string name, T defaultValue)
    {
        // The is-test fails for a stored null, so a name set to null still gives defaultValue,
        // although hasValue reports it as present.
        return hasValueOfType<T>(name) ? (T)values[name] : defaultValue;
    }

    public bool hasValue(string name)
    {
        return values.ContainsKey(name);
    }

    public bool hasValueOfType<T>(string name)
    {
        return getValue(name) is T;
    }

    public void removeValue(string name)
    {
        values.Remove(name);
    }

    public void clear()
    {
        values.Clear();
    }
}
