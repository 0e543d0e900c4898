/*
 * Sends formatted log lines to an on-screen LogBackendScreenBehavior that this backend creates,
 * and destroys that component's GameObject when disposed.
 */
using System;
using UnityEngine;


public class LogBackendScreen : LogBackendFormated, IDisposable
{
    LogBackendScreenBehavior behavior = null;

    /// <summary>
    /// With a parent, the behavior comes from parent.createChildWith; without one, a standalone
    /// root object that survives scene loads holds it. Both paths set the same button position and
    /// text.
    /// </summary>
    public LogBackendScreen(GameObject parent, Vector2 buttonPosition, string buttonText)
    {
        if (parent != null)
        {
            this.behavior = parent.createChildWith<LogBackendScreenBehavior>("LogBackendScreenBehavior");
            this.behavior.buttonPosition = buttonPosition;
            this.behavior.buttonText = buttonText;
        }
        else
        {
            GameObject root = new GameObject();
            GameObject.DontDestroyOnLoad(root);
            root.name = "LogBackendScreenBehavior";
            this.behavior = root.AddComponent<LogBackendScreenBehavior>();
            this.behavior.buttonPosition = buttonPosition;
            this.behavior.buttonText = buttonText;
        }
    }

    public void Dispose()
    {
        if (this.behavior != null)
        {
            GameObject.Destroy(this.behavior.gameObject);
            this.behavior = null;
        }
    }

    /// <summary>
    /// After Dispose the behavior is null, so later lines are dropped silently instead of throwing.
    /// </summary>
    protected override void writeFormatedLine (string line)
    {
        if (this.behavior != null)
        {
            this.behavior.enqueue(line);
        }
    }
}
