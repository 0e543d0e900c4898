using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class StorageManager
{

    /// <summary>
    /// The instance of the storage manager.
    /// </summary>
    private static StorageManager instance;

    /// <summary>
    /// The filename of the storages file path.
    /// </summary>
    private string filename;

    /// <summary>
    /// The data.
    /// Init with emptyHashtable to make tests work.
    /// </summary>
    private Hashtable data = new Hashtable();
    
    public StorageManager (string filename) {
        this.filename = filename;
    }

    /// <summary>
    /// Gets the instance (uses default name).
    /// </summary>
    /// <returns>
    /// The instance.
    /// </returns>
    public static StorageManager getInstance() {
        if (instance == null) {
            instance = new StorageManager(Application.persistentDataPath + "/data.json");
            Log.instance().write("STORAGE", "filename=" + StorageManager.instance.filename);
            StorageManager.instance.load();
        }
        return instance;
    }

    /// <summary>
    /// Creates an own storage file relative to the application default directory. Before this method will return the
    /// StorageManager will attempt to attempt to load the file.
    /// </summary>
    /// <returns>
    /// The in data path.
    /// </returns>
    /// <param name='filename'>
    /// Filename.
    /// </param>
    public static StorageManager createInDataPath(string filename) {
        StorageManager s = new StorageManager(Application.persistentDataPath + "/" + filename);
        s.load ();
        return s;
    }

    private T getValueWithDefault<T>(string name, T defaultValue) {
        try {
            if (hasValue(name)) {
                return (T) data[name];
            } else {
                return defaultValue;
            }
        } catch {
            return defaultValue;
        }
    }

    public void removeValue(string name) {
        if (data.ContainsKey(name)) {
            data.Remove(name);
            save();
        }
    }

    private void setValueWithType<T>(string name, T v) {
        setValue(name, v);
    }

    private void setValue(string name, object v) {
        data[name] = v;
        save();
    }

    public bool hasValue(string name) {
        return data.ContainsKey(name);
    }

    public override string ToString() {
        string s = string.Empty;
        if (data != null) {
            foreach(var key in data.Keys) {
                s += string.Format("{0}={1}, ", key, data[key]);
            }
        }
        return s;
    }

    public void clear() {
        data.Clear();
        save();
    }

    public void save() {
        using (StreamWriter fs = File.CreateText(filename)) {
            var s = SerializeHelper.Encode(data);
            Log.instance().write("STORAGE", "save: " + s);
            fs.Write(s);
        }
    }

    public void load() {
        Log.instance().write("STORAGE", "start load...");

        try {
            string s = File.ReadAllText(filename);
            Log.instance().write("STORAGE", "load: " + s);

            data = (Hashtable) SerializeHelper.Decode(s);

            if (data == null) {
                Log.instance().writeWarning("STORAGE", "invalid storage file content: " + s);
                data = new Hashtable();
            }
        } catch(Exception e) {
            data = new Hashtable();
            Log.instance().writeWarning("STORAGE-" + filename, e.ToString());
        }
    }

    public string getStringValue(string name) {
        return getValueWithDefault(name, string.Empty);
    }

    public string getStringValueWithDefault(string name, string defaultValue) {
        return getValueWithDefault(name, defaultValue);
    }

    public void setStringValue(string name, string val) {
        setValueWithType(name, val);
    }

    public bool getBoolValue(string name) {
        return getValueWithDefault(name, false);
    }

    public bool getBoolValueWithDefault(string name, bool defaultValue) {
        return getValueWithDefault(name, defaultValue);
    }

    public void setBoolValue(string name, bool val) {
        setValueWithType(name, val);
    }

    public int getIntValue(string name) {
        return (int) getValueWithDefault(name, 0d);
    }

    public int getIntValueWithDefault(string name, int defaultValue) {
        return (int) getValueWithDefault(name, (double) defaultValue);
    }

    public void extendIntValue(string name, int val) {
        setIntValue(name, Math.Max(val, getIntValue(name)));
    }

    public void setIntValue(string name, int val) {
        setValueWithType(name, (double) val);
    }

    /// <summary>
    /// Increments an int value in the storage by adding the increment.
    /// </summary>
    /// <returns>The new value.</returns>
    /// <param name="name">The name under which the value is stored.</param>
    /// <param name="increment">The increment to add.</param>
    public int incrementIntValue(string name, int increment) {
        var newValue = getIntValueWithDefault(name, 0) + increment;
        setIntValue(name, newValue);
        return newValue;
    }

                                      public float getFloatValue(string name) {
        return (float) getValueWithDefault(name, 0d);
    }

    public float getFloatValueWithDefault(string name, float defaultValue) {
        return (float) getValueWithDefault(name, (double) defaultValue);
    }

    public void setFloatValue(string name, float val) {
        setValueWithType(name, (double) val);
    }

    /// <summary>
    /// Increments an float value in the storage by adding the increment.
    /// </summary>
    /// <returns>The new value.</returns>
    /// <param name="name">The name under which the value is stored.</param>
    /// <param name="increment">The increment to add.</param>
    public float incrementFloatValue(string name, float increment) {
        var newValue = getFloatValueWithDefault(name, 0) + increment;
        setFloatValue(name, newValue);
        return newValue;               
    }
}
