// Stand-in for NGUI's text classes (UILabel, UIFont, UITable, NGUIMath): text is measured with fixed glyph metrics; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>A bitmap font. Sizes are in units of the font's size (a label's scale is its font size).</summary>
public class UIFont : MonoBehaviour
{
    public enum SymbolStyle { None }
    const int MeasureSize = 100;
    static readonly Font metrics = new Font();
    UIFont mReplacement;

    public UIFont replacement { get { return mReplacement; } set { mReplacement = value; } }

    static string Strip(string text, bool encoding) { return encoding ? Regex.Replace(text ?? "", @"\[([0-9a-fA-F]{6}|-)\]", "") : text ?? ""; }

    static float LineWidth(string line)
    {
        float w = 0f;
        foreach (char ch in line)
        {
            CharacterInfo info;
            if (ch >= 32 && metrics.GetCharacterInfo(ch, out info, MeasureSize)) w += info.width;
        }
        return w / MeasureSize;
    }

    /// <summary>Width of the widest line by the number of lines.</summary>
    public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle)
    {
        string[] lines = Strip(text, encoding).Split('\n');
        float width = 0f;
        foreach (string line in lines) width = Math.Max(width, LineWidth(line));
        return new Vector2(width, text == null || text.Length == 0 ? 0f : lines.Length);
    }

    /// <summary>Breaks the text between words so no line is wider than maxWidth, keeping at most maxLineCount lines (0: any number).</summary>
    public string WrapText(string text, float maxWidth, int maxLineCount, bool encoding, SymbolStyle symbolStyle)
    {
        var lines = new List<string>();
        foreach (string paragraph in Strip(text, encoding).Split('\n'))
        {
            var line = new StringBuilder();
            foreach (string word in paragraph.Split(' '))
            {
                string next = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && maxWidth > 0 && LineWidth(next) > maxWidth) { lines.Add(line.ToString()); line.Clear().Append(word); }
                else line.Clear().Append(next);
            }
            lines.Add(line.ToString());
        }
        if (maxLineCount > 0 && lines.Count > maxLineCount) lines.RemoveRange(maxLineCount, lines.Count - maxLineCount);
        return string.Join("\n", lines);
    }
}

public class UILabel : MonoBehaviour
{
    [SerializeField] UIFont mFont;
    [SerializeField] string mText = "";
    [SerializeField] Color mColor = Color.white;
    public int lineWidth;
    public int maxLineCount;
    public bool supportEncoding = true;
    public UIFont.SymbolStyle symbolStyle;

    public UIFont font { get { return mFont; } set { mFont = value; } }
    public string text { get { return mText; } set { mText = value ?? ""; } }
    public float alpha { get { return mColor.a; } set { mColor.a = value; } }
    public Transform cachedTransform { get { return transform; } }
}

/// <summary>Lays its children out in a grid.</summary>
public class UITable : MonoBehaviour
{
    public int columns;
    public Vector2 padding;

    /// <summary>The active child transforms, in order.</summary>
    public List<Transform> children
    {
        get
        {
            var list = new List<Transform>();
            for (int i = 0; i < transform.childCount; i++)
                if (transform.GetChild(i).gameObject.activeSelf) list.Add(transform.GetChild(i));
            return list;
        }
    }
}

public static class NGUIMath
{
    /// <summary>The box around every label under t (t included), in t's local space; labels are centred on their position.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform t)
    {
        bool any = false;
        var b = new Bounds(Vector3.zero, Vector3.zero);
        foreach (UILabel label in t.GetComponentsInChildren<UILabel>())
        {
            if (label.font == null) continue;
            Vector2 s = label.font.CalculatePrintedSize(label.text, label.supportEncoding, label.symbolStyle) / 2f;
            foreach (Vector3 corner in new[] { new Vector3(-s.x, -s.y), new Vector3(s.x, s.y) })
            {
                Vector3 p = t.InverseTransformPoint(label.transform.TransformPoint(corner));
                if (!any) { b = new Bounds(p, Vector3.zero); any = true; }
                else b.Encapsulate(p);
            }
        }
        return b;
    }
}
