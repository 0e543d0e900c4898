/*
 * Measures, truncates and word-wraps TextMesh text against widths in world units. calcTextSize
 * turns the font's pixel measurement into world units, and every other method relies on it to test
 * candidate strings. The wrapping methods split on spaces and fill lines greedily. The truncating
 * methods cut characters off the end one at a time until the text fits.
 */
using UnityEngine;
using System.Collections.Generic;

public static class TextMeshExtensions
{
    /// <summary>
    /// The pixel size from the GUIStyle is multiplied by characterSize and divided by 10. For
    /// example, 200 pixels at characterSize 0.5 gives 10 units.
    /// </summary>
    public static Vector2 calcTextSize( this TextMesh textMesh, string text )
    {
        GUIStyle guiStyle = new GUIStyle();
        guiStyle.font = textMesh.font;
        Vector2 size = guiStyle.CalcSize( new GUIContent( text ) );
        return size * textMesh.characterSize / 10.0f;
    }

    /// <summary>
    /// Removes trailing characters one at a time until the text fits. If even one character is too
    /// wide, the result is empty.
    /// </summary>
    public static void shrinkToFit( this TextMesh textMesh, float maxWidth )
    {
        string tempText = textMesh.text;

        while( textMesh.calcTextSize( tempText ).x > maxWidth && tempText.Length > 0 )
        {
            tempText = tempText.Substring( 0, tempText.Length - 1 );
        }

        textMesh.text = tempText;
    }

    /// this is a silly function that does not do word wrapping, it just puts new lines inside weirdly between words
    /// it should be called wordSeperatedByNewlineWordWithMaxLongLinesAvoidedTryToEstimate!!! but no it's just called wordWrap.
    public static string wordWrapAndInsertNewline( this TextMesh textMesh, string text, float maxLineSizeInWorldUnits )
    {
        // Gives the same result as joining the parts with "\n".
        List<string> parts = textMesh.wordWrap( text, maxLineSizeInWorldUnits );
        string result = string.Empty;

        for( int i = 0; i < parts.Count; i++ )
        {
            if( i == 0 )
            {
                result += parts[i];
            }
            else
            {
                result += "\n" + parts[i];
            }
        }
        return result;
    }

    /// <summary>
    /// Each existing line is trimmed and wrapped on its own. Blank lines produce no parts, so they
    /// disappear from the result.
    /// </summary>
    public static List<string> wordWrap( this TextMesh textMesh, string text, float maxLineSizeInWorldUnits )
    {
        List<string> words = new List<string>();

        string[] lines = text.Split( new char[] { '\n' } );

        foreach( string line in lines )
        {
            words.AddRange( textMesh.wordWrapLine( line.Trim(), maxLineSizeInWorldUnits ) );
        }

        return words;
    }

    public static List<string> wordWrapLine( this TextMesh textMesh, string text, float maxLineSizeInWorldUnits )
    {
        // Runs of whitespace give empty parts, which are skipped, so multiple spaces collapse into
        // one.
        string[] parts = text.Split( new char[] { ' ', '\n', '\t', '\r' } );

        List<string> wordPartsPostSizeCheck = new List<string>();
        string longestLine = string.Empty;

        foreach( string part in parts )
        {
            if( part.Length == 0 )
            {
                continue;
            }

            // The first word always starts a line, so a single word wider than the limit stays
            // unbroken on its own line.
            if( longestLine.Length == 0 )
            {
                longestLine += part;
            }
            else if( textMesh.calcTextSize( longestLine + " " + part ).x <= maxLineSizeInWorldUnits )
            {
                longestLine += " " + part;
            }
            else
            {
                wordPartsPostSizeCheck.Add( longestLine );
                longestLine = part;
            }
        }

        if( longestLine.Length > 0 )
        {
            wordPartsPostSizeCheck.Add( longestLine );
        }

        return wordPartsPostSizeCheck;
    }

    public static void wordWrapInPlace( this TextMesh textMesh, float maxLineSizeInWorldUnits )
    {
        List<string> parts = textMesh.wordWrap( textMesh.text, maxLineSizeInWorldUnits );
        textMesh.text = string.Join( "\n", parts.ToArray() );
    }

    /// <summary>
    /// Text that already fits is left unchanged. Otherwise characters are dropped from the end and
    /// "..." is appended until the result fits; for example, "Hello World" is tried as "Hello
    /// World...", then "Hello Worl...". If nothing fits, the text becomes just "...".
    /// </summary>
    public static void shortenInPlace( this TextMesh textMesh, float maxLineSizeInWorldUnits )
    {
        string currentText = textMesh.text;

        if( textMesh.calcTextSize( currentText ).x > maxLineSizeInWorldUnits )
        {
            int shortenedIndex = currentText.Length;
            while( true )
            {
                string shortenedString = currentText.Substring( 0, shortenedIndex ) + "...";
                if( textMesh.calcTextSize( shortenedString ).x > maxLineSizeInWorldUnits )
                {
                    shortenedIndex = shortenedIndex - 1;
                }
                else
                {
                    textMesh.text = shortenedString;
                    break;
                }

                if( shortenedIndex == 0 )
                {
                    textMesh.text = "...";
                    break;
                }
            }
        }
    }
}
