/*
 * Forwards log calls to Unity's console through Debug.Log, LogWarning or LogError by severity,
 * passing the GameObject as context when given so the console entry refers to it.
 */
using UnityEngine;


public class LogBackendUnity : LogBackend
{
    public LogBackendUnity()
    {
    }

    /// <summary>
    /// Format indices put the frame count beside the facility: facility "Net", frame 120 and parts
    /// "a","b" give "[Net@120] a, b"; no severity letter is added since the Debug method carries
    /// it.
    /// </summary>
    protected string layoutMessage(string facility, params string[] messages)
    {
        return string.Format("[{0}@{2}] {1}", facility, string.Join(", ", messages), Time.frameCount);
    }

    public override void write(string facility, params string[] messages)
    {
        Debug.Log(layoutMessage(facility, messages));
    }

    public override void write(string facility, GameObject obj, params string[] messages)
    {
        Debug.Log(layoutMessage(facility, messages), obj);
    }

    public override void writeWarning(string facility, params string[] messages)
    {
        Debug.LogWarning(layoutMessage(facility, messages));
    }

    public override void writeWarning(string facility, GameObject obj, params string[] messages)
    {
        Debug.LogWarning(layoutMessage(facility, messages), obj);
    }

    public override void writeError(string facility, params string[] messages)
    {
        Debug.LogError(layoutMessage(facility, messages));
    }

    public override void writeError(string facility, GameObject obj, params string[] messages)
    {
        Debug.LogError(layoutMessage(facility, messages), obj);
    }
}
