/*
 * Serializable header style holding a font, a 3G font and a font colour.
 */
using UnityEngine;
using System;

[Serializable]
public class HeaderStyle
{
    public UIFont m_Font;
    public UIFont m_Font_3G;
    public Color m_FontColor;
}
