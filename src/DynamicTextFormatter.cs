/*
 * Measures and line-wraps text for a label drawn with a dynamic Unity font, scaling glyph advances
 * by fontScale and pixelDensity. The constructor copies limits from a label (maxLines, overflow,
 * and maxSize rounded into rectWidth and rectHeight) and font settings from a dynamic text. From
 * those it derives finalSize and finalLineHeight, which both CalculatePrintedSize and WrapText
 * read. Each of those two methods calls Prepare first, so the font texture holds the needed glyphs
 * at finalSize before GetGlyphWidth queries them. CalculatePrintedSize breaks a line at whichever
 * character overflows, while WrapText prefers breaking at spaces, honors the line cap and writes
 * newlines into a copy of the text.
 */
using System.Text;
using UnityEngine;

public class DynamicTextFormatter
{
    public enum Overflow { FreeWidth, Wrap, Truncate, ShrinkToFit }

    public Font dynamicFont;
    public FontStyle fontStyle;
    private int _fontSize;
    public float fontScale = 1;
    public float pixelDensity = 1;

    public float spacingX;
    public float spacingY;

    public int finalSize;
    /// <summary>
    /// Added to every printed glyph's advance, both when measuring and when wrapping; the
    /// constructor leaves it at 0.
    /// </summary>
    public float finalSpacingX;
    /// <summary>
    /// WrapText returns empty text and false when this is below 1.
    /// </summary>
    public float finalLineHeight;
    public float baseline;

    /// <summary>
    /// The 1000000 defaults leave width and height effectively unbounded until the constructor
    /// overwrites them.
    /// </summary>
    public int rectWidth = 1000000;
    public int rectHeight = 1000000;

    /// <summary>
    /// A value of 0 or less lifts the line cap in WrapText, so only rectHeight bounds the line
    /// count.
    /// </summary>
    public int maxLines = 1;
    public Overflow overflow;

    public DynamicTextFormatter(Label label, DynamicText dynamicText)
    {
        maxLines = label.maxLines;
        overflow = label.overflow;
        rectWidth = Mathf.RoundToInt(label.maxSize.x);
        rectHeight = Mathf.RoundToInt(label.maxSize.y);
        dynamicFont = dynamicText.font;
        fontStyle = dynamicText.fontStyle;
        // pixelDensity still holds its initializer value 1 here, so finalSize is just the rounded
        // size; setting fontSize later recomputes it with the current density.
        finalSize = Mathf.RoundToInt(dynamicText.size / pixelDensity);
        finalLineHeight = dynamicText.size * dynamicText.lineSpacing * fontScale;
    }

    public int fontSize
    {
        get { return _fontSize; }
        set
        {
            _fontSize = value;
            // With a density of 2, fontSize 24 becomes finalSize 12 for glyph requests, and
            // GetGlyphWidth multiplies the advances back up by the density.
            finalSize = Mathf.RoundToInt(_fontSize / pixelDensity);
        }
    }

    public void Prepare(string text)
    {
        if (dynamicFont != null)
        {
            // Glyphs must be in the texture at finalSize and fontStyle before GetCharacterInfo can
            // report them; a missing glyph yields width 0.
            dynamicFont.RequestCharactersInTexture(text, finalSize, fontStyle);
        }
    }

    public float GetGlyphWidth(int ch, int prev)
    {
        CharacterInfo cInfo;
        if (dynamicFont.GetCharacterInfo((char)ch, out cInfo, finalSize, fontStyle))
        {
            // Round advance to find the advance size in screenspace, rather than using Mathf.Ceil on every return value
            return Mathf.Round(cInfo.advance * fontScale * pixelDensity);
        }
        // Both callers treat 0 as a non-printing character and skip it.
        return 0;
    }

    public Vector2 CalculatePrintedSize(string text)
    {
        Vector2 v = Vector2.zero;
        if (!string.IsNullOrEmpty(text))
        {
            Prepare(text);
            float lineWidth = 0;
            float lineHeight = 0;
            float maxLineWidth = 0;
            int textLen = text.Length;
            int ch = 0;
            int prevCh = 0;

            for (int i = 0; i < textLen; i++)
            {
                ch = text[i];

                if (ch == 10)        // New Line
                {
                    if (lineWidth > maxLineWidth)
                    {
                        maxLineWidth = lineWidth;
                    }
                    lineWidth = 0;
                    lineHeight += finalLineHeight;
                    continue;
                }
                // Control characters below 32, other than newline, add no width.
                if (ch < 32)                        // Control characters
                {
                    continue;
                }

                float charWidth = GetGlyphWidth(ch, prevCh);
                if (charWidth != 0)                 // Character was printed
                {
                    charWidth += finalSpacingX;
                    // Lines break per character, with no word boundary. With rectWidth 100 and
                    // glyphs 30 wide plus spacing 2, three glyphs reach 96 and the fourth would
                    // reach 128, so that glyph starts a new line at 32 and the finished line
                    // records 94 after dropping its trailing spacing.
                    if (Mathf.RoundToInt(lineWidth + charWidth) > rectWidth)
                    {
                        if (lineWidth > maxLineWidth)
                        {
                            maxLineWidth = lineWidth - finalSpacingX;
                        }
                        lineWidth = charWidth;
                        lineHeight += finalLineHeight;
                    }
                    else
                    {
                        lineWidth += charWidth;
                    }
                    prevCh = ch;
                }
            }
            v.x = lineWidth > maxLineWidth ? lineWidth - finalSpacingX : maxLineWidth;
            // The height also counts the first line, so text holding one newline is two line
            // heights tall.
            v.y = lineHeight + finalLineHeight;
        }
        return v;
    }

    public bool WrapText(string text, out string finalText)
    {
        return WrapText(text, out finalText, false);
    }

    public bool WrapText(string text, out string finalText, bool keepCharCount)
    {
        if (rectWidth < 1 || rectHeight < 1 || finalLineHeight < 1.0f)
        {
            finalText = string.Empty;
            return false;
        }

        // With rectHeight 100, finalLineHeight 30 and maxLines 0, the result is 3 lines (100 / 30
        // = 3.33). With maxLines 2 the height is capped at 60, giving 2 lines. The added 0.01
        // keeps a quotient just under a whole number from flooring one line short.
        float feasibleFieldHeight = (maxLines > 0 ? Mathf.Min(rectHeight, finalLineHeight * maxLines) : rectHeight);
        int maxPossibleLines = maxLines > 0 ? maxLines : 1000000; // safeguard in case somewhere there is a missing '\n'
        maxPossibleLines = Mathf.FloorToInt(Mathf.Min(maxPossibleLines, feasibleFieldHeight / finalLineHeight) + 0.01f);

        if (maxPossibleLines == 0)
        {
            finalText = string.Empty;
            return false;
        }

        if (string.IsNullOrEmpty(text))
        {
            // Empty input is replaced by one space, so the loop still runs and produces one line.
            text = " ";
        }

        Prepare(text);

        StringBuilder fString = new StringBuilder();
        int textLen = text.Length;
        // lineWidth is the width left on the current line and counts down. start marks the first
        // character not yet copied into fString.
        float lineWidth = rectWidth;
        int start = 0;
        int pos = 0;
        int lineCount = 1;
        int prevChar = 0;
        bool isFreshLine = true;
        bool fit = true;
        bool isLanguageWithoutSpaceDelimiter = false;


        for (; pos < textLen; pos++)
        {
            char charAtPos = text[pos];

            // Once any character above 0x2fff appears, spaces stop acting as word breaks for the
            // rest of the text, and an overflow no longer clears fit.
            if (charAtPos > 0x2fff)
            {
                isLanguageWithoutSpaceDelimiter = true;
            }
            if (charAtPos == 10) // Newline
            {
                // On the last allowed line, a newline ends wrapping and everything after it is
                // dropped.
                if (lineCount == maxPossibleLines)
                {
                    break;
                }
                lineWidth = rectWidth;
                if (start < pos)
                {
                    fString.Append(text.Substring(start, pos - start + 1));
                }
                else // Empty lines
                {
                    fString.Append(charAtPos);
                }
                isFreshLine = true;
                lineCount++;
                start = pos + 1;
                prevChar = 0;
                continue;
            }

            float charWidth = GetGlyphWidth(charAtPos, prevChar);
            if (charWidth == 0)
            {
                // Zero-width characters cost nothing but stay in the pending range, so they are
                // still copied.
                continue;
            }
            charWidth = finalSpacingX + charWidth;
            lineWidth -= charWidth;

            if (charAtPos == ' ' && isLanguageWithoutSpaceDelimiter == false)
            {
                // Each space that follows another space is appended on its own, and the pending
                // range moves past it.
                if (prevChar == 32)
                {
                    fString.Append(' ');
                    start = pos + 1;
                }
                else if (prevChar != 32 && start < pos)
                {
                    int length = (pos - start + 1);
                    // On the last line, when this space itself overflows, the space is left off
                    // the committed word.
                    if (lineCount == maxPossibleLines && lineWidth <= 0 && pos < textLen && text[pos] <= ' ')
                    {
                        length--;
                    }
                    fString.Append(text.Substring(start, length));
                    isFreshLine = false;
                    start = pos + 1;
                    prevChar = charAtPos;
                }
            }

            if (Mathf.RoundToInt(lineWidth) < 0) // New line
            {
                // Either no whole word is on this line yet or no later line exists, so the text is
                // cut at pos. A cut at a non-space character in space-delimited text clears fit.
                if (isFreshLine || lineCount == maxPossibleLines)
                {
                    fString.Append(text.Substring(start, Mathf.Max(0, pos - start)));
                    if (charAtPos != ' ' && isLanguageWithoutSpaceDelimiter == false)
                    {
                        fit = false;
                    }

                    // The post-increment compares the old count. On the last line, setting start
                    // to pos keeps the tail from being appended after the loop.
                    if (lineCount++ == maxPossibleLines)
                    {
                        start = pos;
                        break;
                    }

                    if (keepCharCount)
                        ReplaceSpaceWithNewline(ref fString);
                    else
                        EndLine(ref fString);

                    isFreshLine = true;
                    // An overflowing space is dropped, while any other character opens the next
                    // line with its width already charged.
                    if (charAtPos == ' ')
                    {
                        start = pos + 1;
                        lineWidth = rectWidth;
                    }
                    else
                    {
                        start = pos;
                        lineWidth = rectWidth - charWidth;
                    }
                    prevChar = 0;
                }
                else // fresh line
                {
                    isFreshLine = true;
                    lineWidth = rectWidth;
                    // A word is already committed to this line, so pos rewinds to start - 1 and
                    // the loop's increment replays the pending word on a fresh line.
                    pos = (start - 1);
                    prevChar = 0;

                    if (lineCount++ == maxPossibleLines)
                    {
                        break;
                    }
                    if (keepCharCount)
                        ReplaceSpaceWithNewline(ref fString);
                    else
                        EndLine(ref fString);
                }
            }
            else
            {
                prevChar = charAtPos;
            }
        }

        // Last line which doesn't require any line wrapping because all text has been processed
        if (start < pos)
        {
            fString.Append(text.Substring(start, pos - start));
        }

        finalText = fString.ToString();
        // The result is true only if fit stayed set and either every character was consumed or
        // lineCount is within min(maxLines, maxPossibleLines). With maxLines 0 that minimum is 0,
        // so only a full pass counts.
        return fit && ((pos == textLen) || !(lineCount > Mathf.Min(maxLines, maxPossibleLines)));
    }

    /// <summary>
    /// Used when keepCharCount is set. The break replaces a trailing space and adds no character,
    /// so if the builder does not end in a space, no break is written.
    /// </summary>
    private void ReplaceSpaceWithNewline(ref StringBuilder s)
    {
        // Because the check is endPos > 0, a builder of one character is never changed.
        int endPos = s.Length - 1;
        if (endPos > 0 && s[endPos] == ' ')
        {
            s[endPos] = '\n';
        }
    }

    /// <summary>
    /// Reuses a trailing space as the break when one is present; otherwise it appends one newline.
    /// </summary>
    private void EndLine(ref StringBuilder s)
    {
        int endPos = s.Length - 1;
        if (endPos > 0 && s[endPos] == ' ')
        {
            s[endPos] = '\n';
        }
        else
        {
            s.Append('\n');
        }
    }
}
