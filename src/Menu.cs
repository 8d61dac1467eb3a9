/*
 * Draws a horizontal GUILayout meter: a background strip holds a bar whose width is the clamped
 * value times the given width. Both fills come from solid-colour 1×1 textures, created on first
 * use of a colour and cached by the colour's string form. GameManager's HUD calls GetMeter inside
 * its own GUILayout area.
 */
using UnityEngine;
using System.Collections.Generic;


public class Menu : MonoBehaviour
{
    /// <summary>
    /// Keyed by Color.ToString(), so colours with identical string forms share one texture; entries
    /// are never removed.
    /// </summary>
    Dictionary<string, Texture2D> textures = new Dictionary<string,Texture2D>();

    private GUIStyle GetBackgroundStyle(Color color)
    {
        var style = new GUIStyle();

        style.stretchWidth = true;
        style.stretchHeight = true;

        // Creates the texture only for an unseen colour key; Apply uploads the SetPixel change so
        // the GUI draws the colour.
        if (!textures.ContainsKey(color.ToString()))
        {
            textures.Add(color.ToString(), new Texture2D(1, 1));
            textures[color.ToString()].SetPixel(0, 0, color);
            textures[color.ToString()].Apply();
        }
        style.normal.background = textures[color.ToString()];

        style.padding = new RectOffset(0, 0, 0, 0);
        // Right and bottom margins of 5 px surround the background strip.
        style.margin = new RectOffset(0, 5, 0, 5);
        style.overflow = new RectOffset(0, 0, 0, 0);
        return style;
    }

    private GUIStyle GetWindowStyle(Color windowColor)
    {
        var style = new GUIStyle();

        style.stretchWidth = true;
        style.stretchHeight = true;

        if (!textures.ContainsKey(windowColor.ToString()))
        {
            textures.Add(windowColor.ToString(), new Texture2D(1, 1));
            textures[windowColor.ToString()].SetPixel(0, 0, windowColor);
            textures[windowColor.ToString()].Apply();
        }
        style.normal.background = textures[windowColor.ToString()];

        style.overflow = new RectOffset(0, 0, 0, 0);
        style.padding = new RectOffset(10, 10, 10, 10);
        return style;
    }

    private GUIStyle GetBarStyle(Color color)
    {
        var style = new GUIStyle();
        
        if (!textures.ContainsKey(color.ToString()))
        {
            textures.Add(color.ToString(), new Texture2D(1, 1));
            textures[color.ToString()].SetPixel(0, 0, color);
            textures[color.ToString()].Apply();
        }

        style.normal.background = textures[color.ToString()];

        style.margin = new RectOffset(0, 0, 0, 0);
        style.stretchWidth = true;
        style.stretchHeight = true;
        style.overflow = new RectOffset(0, 0, 0, 0);
        return style;
    }

    public void GetMeter(float width, float height, float value, Color backgroundColor, Color barColor, string text="")
    {
        GUILayout.BeginVertical(GUILayout.MaxWidth(width));
        // The optional caption is drawn above the bar only when text is non-empty.
        if (text != string.Empty)
            GUILayout.Label(text);
        GUILayout.BeginHorizontal(GetBackgroundStyle(backgroundColor),
            GUILayout.MinWidth(width),
            GUILayout.MaxHeight(height));
        // The value is clamped to 0–1 before scaling; health 0.25 in a 200 px meter gives a 50 px
        // bar.
        GUILayout.Box(string.Empty, GetBarStyle(barColor), 
            GUILayout.Width(Mathf.Clamp01(value)*width), GUILayout.MaxHeight(height));
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
    }
}
