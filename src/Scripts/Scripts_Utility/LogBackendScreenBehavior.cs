/*
 * Keeps a bounded queue of single-line log messages and, when _OnGUI is called during a GUI pass,
 * draws a small toggle button that opens a full-screen scrolling list of them.
 */
using System.Collections.Generic;
using UnityEngine;

public class LogBackendScreenBehavior : MonoBehaviour
{
    public bool isOpen = false;
    public Vector2 buttonPosition = Vector2.zero;
    public string buttonText;

    GUIStyle style = null;
    Vector2 scrollPosition = Vector2.zero;

    Queue<string> messages = new Queue<string>();
    int maxLineWidth = 0;
    public int maxLines = 500;

    public LogBackendScreenBehavior()
    {
    }

    /// <summary>
    /// Newlines become spaces so each message fits one row; past maxLines the oldest are dropped,
    /// e.g. with 500 the 501st message evicts the first. Width is at least Screen.width, widened to
    /// the longest message only once _OnGUI has created the style.
    /// </summary>
    public void enqueue(string message)
    {

        messages.Enqueue(message.Replace("\n", " "));
        while(messages.Count > this.maxLines)
        {
            messages.Dequeue();
        }

        maxLineWidth = Screen.width;
        if(style != null)
        {
            foreach(string l in messages)
            {
                maxLineWidth = System.Math.Max(maxLineWidth, (int)style.CalcSize(new GUIContent(l)).x);
            }
        }
    }

    public void _OnGUI()
    {

        if (style == null)
        {
            style = new GUIStyle(GUI.skin.box);
            style.alignment = TextAnchor.MiddleLeft;
        }


        int buttonSize = 20;

        if (isOpen)
        {
            float w = Screen.width;
            float h = Screen.height;

            float lineHeight = style.lineHeight + 7;

            Vector2 pos = new Vector2(0.0f, 0.0f);


            // Content height uses maxLines, not the current message count, so the scroll area is
            // always sized for a full queue.
            scrollPosition = GUI.BeginScrollView(new Rect(0, 0, w, h), scrollPosition, new Rect(0, 0, maxLineWidth, maxLines * lineHeight));
               
		foreach (string s in messages)
		{		
			GUI.Box(new Rect(pos.x, pos.y, maxLineWidth, lineHeight), s, style);
			pos += new Vector2(0.0f, lineHeight);
		}
            GUI.EndScrollView();   
        }


        if (GUI.Button(new Rect(buttonPosition.x, buttonPosition.y, buttonSize, buttonSize), buttonText))
        {
            isOpen = !isOpen;
        }
    }
}
