/*
 * Defines the logging contract: info, warning and error writes, each tagged with a facility
 * string, taking any number of message parts and optionally a GameObject for context.
 */
using UnityEngine;

public abstract class LogBackend
{
    public abstract void write(string facility, params string[] messages);
    public abstract void write(string facility, GameObject obj, params string[] messages);

    public abstract void writeWarning(string facility, params string[] messages);
    public abstract void writeWarning(string facility, GameObject obj, params string[] messages);

    public abstract void writeError(string facility, params string[] messages);
    public abstract void writeError(string facility, GameObject obj, params string[] messages);




}
