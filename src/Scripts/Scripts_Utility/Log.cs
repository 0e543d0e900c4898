using UnityEngine;

/** @brief the game's log: every part writes here, and the log hands on to Unity's console */
public class Log
{
    private static Log theInstance;

    private LogBackend backend;

    /** @brief informations are written only while this is on; warnings and errors always */
    public bool isNormalLogLevelEnabled { get; set; }

    public static Log instance()
    {
        if (theInstance == null)
        {
            theInstance = new Log();
        }
        return theInstance;
    }

    private Log()
    {
        isNormalLogLevelEnabled = true;
        backend = new LogBackendFilter(new LogBackendUnity(),
            (facility, severity, messages) => severity != LogBackendFilter.Severity.INFO || isNormalLogLevelEnabled);
    }

    public void write(string facility, params string[] messages)
    {
        backend.write(facility, messages);
    }

    public void write(string facility, GameObject obj, params string[] messages)
    {
        backend.write(facility, obj, messages);
    }

    public void writeWarning(string facility, params string[] messages)
    {
        backend.writeWarning(facility, messages);
    }

    public void writeWarning(string facility, GameObject obj, params string[] messages)
    {
        backend.writeWarning(facility, obj, messages);
    }

    public void writeError(string facility, params string[] messages)
    {
        backend.writeError(facility, messages);
    }

    public void writeError(string facility, GameObject obj, params string[] messages)
    {
        backend.writeError(facility, obj, messages);
    }

    public void assert(bool condition, string message)
    {
        if (!condition)
        {
            backend.writeError("ASSERT", message);
        }
    }
}
