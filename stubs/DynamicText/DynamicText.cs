// Stand-in for the DynamicText text mesh: holds text, colour, size and anchor and measures the text with the font's glyph metrics; nothing is drawn.
using System;
using UnityEngine;

public enum DynamicTextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleRight, LowerLeft, LowerCenter, LowerRight, BaselineLeft, BaselineCenter, BaselineRight }

[RequireComponent(typeof(MeshFilter))]
public class DynamicText : MonoBehaviour
{
    static readonly Font defaultFont = new Font();
    public Font font = defaultFont;
    public FontStyle fontStyle;
    public float size = 16f;
    public float lineSpacing = 1f;
    public Color color = Color.white;
    public DynamicTextAnchor anchor = DynamicTextAnchor.UpperLeft;
    public bool pixelSnapTransformPos = true;
    [SerializeField] string _text = "";
    Camera _cam;

    public Camera cam { get { return _cam; } set { _cam = value; } }
    public string GetText() { return _text; }
    public void SetText(string text) { _text = text ?? ""; }

    /// <summary>The text's box in local space: the widest line by the lines' height, placed by the anchor.</summary>
    public Bounds bounds
    {
        get
        {
            Font f = font != null ? font : defaultFont;
            string[] lines = _text.Split('\n');
            float width = 0f;
            foreach (string line in lines)
            {
                float w = 0f;
                foreach (char ch in line)
                {
                    CharacterInfo info;
                    if (ch >= 32 && f.GetCharacterInfo(ch, out info, Mathf.RoundToInt(size), fontStyle)) w += info.advance;
                }
                width = Math.Max(width, w);
            }
            float height = _text.Length == 0 ? 0f : size + (lines.Length - 1) * size * lineSpacing;
            string a = anchor.ToString();
            float left = a.EndsWith("Left") ? 0f : a.EndsWith("Right") ? -width : -width / 2f;
            float top = a.StartsWith("Upper") ? 0f : a.StartsWith("Lower") ? height : a.StartsWith("Middle") ? height / 2f : size * 0.8f;
            return new Bounds(new Vector3(left + width / 2f, top - height / 2f, 0f), new Vector3(width, height, 0f));
        }
    }
}
