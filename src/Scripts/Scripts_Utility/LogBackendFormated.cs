/*
 * LogBackendFormated turns each write into a single text line and hands it to writeFormatedLine,
 * which subclasses implement as the actual output. LogBackendFilter instead wraps another backend.
 * It forwards each call unchanged, to the same overload, only when a caller-supplied predicate
 * accepts the facility, severity and messages. The two can be combined, for example a filter
 * wrapping a formatted backend.
 */
using System;
using UnityEngine;

public abstract class LogBackendFormated : LogBackend
{
    protected abstract void writeFormatedLine(string line);

    protected LogBackendFormated()
    {
    }

    /// <summary>
    /// Maps a Unity LogType to a one-letter severity tag; the write methods here only use Log
    /// ("I"), Warning ("W") and Error ("E"), and any unlisted value yields "?".
    /// </summary>
    protected string typeToPrefix(LogType type)
    {
        switch(type)
        {
            case LogType.Assert:return "A";
            case LogType.Error: return "E";
            case LogType.Exception: return "X";
            case LogType.Log: return "I";
            case LogType.Warning: return "W";
            default: return "?";
        }
    }

    protected string layoutMessage(string facility, string severity, GameObject obj, params string[] messages)
    {
        return string.Format("[{0}] {1} @{2} {3}", facility, severity, obj, string.Join(", ", messages));
    }

    protected string layoutMessage(string facility, string severity, params string[] messages)
    {
        return string.Format("[{0}] {1} {2}", facility, severity, string.Join(", ", messages));
    }

    public override void write(string facility, params string[] messages)
    {
        this.writeFormatedLine(this.layoutMessage(facility, this.typeToPrefix(LogType.Log), messages));
    }

    public override void write(string facility, GameObject obj, params string[] messages)
    {
        this.writeFormatedLine(this.layoutMessage(facility, this.typeToPrefix(LogType.Log), obj, messages));
    }

    public override void writeWarning(string facility, params string[] messages)
    {
        this.writeFormatedLine(this.layoutMessage(facility, this.typeToPrefix(LogType.Warning), messages));
    }

    public override void writeWarning(string facility, GameObject obj, params string[] messages)
    {
        this.writeFormatedLine(this.layoutMessage(facility, this.typeToPrefix(LogType.Warning), obj, messages));
    }

    public override void writeError(string facility, params string[] messages)
    {
        this.writeFormatedLine(this.layoutMessage(facility, this.typeToPrefix(LogType.Error), messages));
    }

    public override void writeError(string facility, GameObject obj, params string[] messages)
    {
        this.writeFormatedLine(this.layoutMessage(facility, this.typeToPrefix(LogType.Error), obj, messages));
    }
}

/// <summary>
/// Decides per call whether to log; the GameObject is not passed to the predicate, so filtering can
/// rely only on facility, severity and message parts.
/// </summary>
public class LogBackendFilter : LogBackend
{
    
    /// <summary>
    /// Ordered from least to most severe, so a predicate can compare values, e.g. severity &gt;=
    /// Severity.WARNING to drop info lines.
    /// </summary>
    public enum Severity
    {
        INFO = 0,
        WARNING = 1,
        ERROR = 2
    }

    public delegate bool ShouldWriteThis(string facility, Severity severity, string[] messages);

    private LogBackend wrappedLogBackend;
    private ShouldWriteThis shouldWriteThis;

    public LogBackendFilter(LogBackend wrappedLogBackend, ShouldWriteThis shouldWriteThis)
    {
        this.wrappedLogBackend = wrappedLogBackend;
        this.shouldWriteThis = shouldWriteThis;
    }

    public override void write(string facility, params string[] messages)
    {
        // Info writes query the predicate with Severity.INFO; the warning and error overloads
        // below do the same with WARNING and ERROR.
        if(this.shouldWriteThis(facility, Severity.INFO, messages))
        {
            this.wrappedLogBackend.write(facility, messages);
        }
    }

    public override void write(string facility, GameObject obj, params string[] messages)
    {
        if (this.shouldWriteThis(facility, Severity.INFO, messages))
        {
            this.wrappedLogBackend.write(facility, obj, messages);
        }
    }

    public override void writeWarning(string facility, params string[] messages)
    {
        if (this.shouldWriteThis(facility, Severity.WARNING, messages))
        {
            this.wrappedLogBackend.writeWarning(facility, messages);
        }
    }

    public override void writeWarning(string facility, GameObject obj, params string[] messages)
    {
        if (this.shouldWriteThis(facility, Severity.WARNING, messages))
        {
            this.wrappedLogBackend.writeWarning(facility, obj, messages);
        }
    }

    public override void writeError(string facility, params string[] messages)
    {
        if (this.shouldWriteThis(facility, Severity.ERROR, messages))
        {
            this.wrappedLogBackend.writeError(facility, messages);
        }
    }

    public override void writeError(string facility, GameObject obj, params string[] messages)
    {
        if (this.shouldWriteThis(facility, Severity.ERROR, messages))
        {
            this.wrappedLogBackend.writeError(facility, obj, messages);
        }
    }
}
