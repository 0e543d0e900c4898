/*
 * A lazily created singleton sends every write through a filter and then a fan-out.
 * LogBackendFilter drops INFO lines while isNormalLogLevelEnabled is off, and LogBackendAll hands
 * the rest to each backend in a list that starts with the Unity console backend. addBackend
 * appends to the same list the fan-out holds, so a backend added later receives every line written
 * after it joins.
 */
using System.Collections.Generic;
using UnityEngine;

/** @brief the game's log: every part writes here, and the log hands on to Unity's console */
public class Log
{
    private static Log theInstance;

    /// <summary>
    /// This is the head of the chain that every write and assert goes through; it is built once in
    /// the constructor.
    /// </summary>
    private LogBackend backend;
    private readonly List<LogBackend> backends = new List<LogBackend>();

    /** @brief informations are written only while this is on; warnings and errors always */
    public bool isNormalLogLevelEnabled { get; set; }

    public static Log instance()
    {
        if (theInstance == null)
        {
            // The log is created on the first call and the same object is returned afterwards.
            theInstance = new Log();
        }
        return theInstance;
    }

    private Log()
    {
        isNormalLogLevelEnabled = true;
        backends.Add(new LogBackendUnity());
        // Warnings and errors always pass. INFO passes only while isNormalLogLevelEnabled is true,
        // and the property is read on each write, so switching it takes effect for the next line.
        backend = new LogBackendFilter(new LogBackendAll(backends),
            (facility, severity, messages) => severity != LogBackendFilter.Severity.INFO || isNormalLogLevelEnabled);
    }

    /** @brief a further place the log's lines go to */
    public void addBackend(LogBackend other)
    {
        backends.Add(other);
    }

    private class LogBackendAll : LogBackend
    {
        private readonly List<LogBackend> backends;

        public LogBackendAll(List<LogBackend> backends)
        {
            // The class keeps the list itself rather than a copy, which is what lets addBackend
            // reach the fan-out.
            this.backends = backends;
        }

        /// <summary>
        /// Each backend gets the same facility and messages, in the order the backends were added.
        /// </summary>
        public override void write(string facility, params string[] messages) { backends.ForEach(b => b.write(facility, messages)); }
        public override void write(string facility, GameObject obj, params string[] messages) { backends.ForEach(b => b.write(facility, obj, messages)); }
        public override void writeWarning(string facility, params string[] messages) { backends.ForEach(b => b.writeWarning(facility, messages)); }
        public override void writeWarning(string facility, GameObject obj, params string[] messages) { backends.ForEach(b => b.writeWarning(facility, obj, messages)); }
        public override void writeError(string facility, params string[] messages) { backends.ForEach(b => b.writeError(facility, messages)); }
        public override void writeError(string facility, GameObject obj, params string[] messages) { backends.ForEach(b => b.writeError(facility, obj, messages)); }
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
            // A failed assert is only logged as an error under the facility ASSERT; nothing is
            // thrown and execution continues.
            backend.writeError("ASSERT", message);
        }
    }
}

public static class LogExtensions
{
    /** @brief writes an error to the log under the name of the writer's class */
    public static void LogError(this object writer, string message)
    {
        // The facility is the runtime type's short name, so a subclass logs under its own name.
        // GetType is called on writer, so a null writer throws.
        Log.instance().writeError(writer.GetType().Name, message);
    }
}
