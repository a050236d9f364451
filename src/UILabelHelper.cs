/*
 * Measures a label's on-screen size. When maxLineCount is positive, the text is first wrapped as
 * the label would wrap it. The printed size is then scaled by the transform's x and y.
 */
using UnityEngine;

public class UILabelHelper 
{
    public static Vector2 LabelSize(UILabel label) 
    {
        Transform cachedTransform = label.cachedTransform;
        Vector2 rawSize;

        if (label.maxLineCount > 0) {
            // lineWidth is in scaled units, so dividing by the x scale gives the wrap width in
            // font units.
            string wrappedText = label.font.WrapText(label.text, label.lineWidth / cachedTransform.localScale.x, label.maxLineCount, label.supportEncoding, label.symbolStyle);
            rawSize = label.font.CalculatePrintedSize(wrappedText, label.supportEncoding, label.symbolStyle);
        } else {
            rawSize = label.font.CalculatePrintedSize(label.text, label.supportEncoding, label.symbolStyle);
        }

        return new Vector2(rawSize.x * cachedTransform.localScale.x, rawSize.y * cachedTransform.localScale.y);
    }
}
