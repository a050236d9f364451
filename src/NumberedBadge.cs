/*
 * Shows a count badge whose background widens to fit the number. Setting Number or IsHidden
 * re-runs Layout, which keeps the object inactive while hidden or when the number is 0.
 */
using UnityEngine;

public class NumberedBadge : BehaviourBase
{
    public tk2dSlicedSprite BGSprite;
    public Label label;

    private int _number;
    public int Number
    {
        get
        {
            return _number;
        }
        set
        {
            _number = value;
            Layout();
        }
    }

    private bool _isHidden;
    public bool IsHidden
    {
        set
        {
            _isHidden = value;
            Layout();
        }
    }

    private void Layout()
    {
        if (_isHidden)
        {
            this.CachedGameObject.SetActive(false);
            return;
        }

        UpdateBadgeCount(Number);
        bool isVisible = (Number != 0);
        this.CachedGameObject.SetActive(isVisible);
    }

    private void UpdateBadgeCount(int value)
    {
        string text = value.ToString();
        label.text = text;

        Vector2 textSize = label.Size;
        float textWidthInScaledPixels = Mathf.CeilToInt(textSize.x * label.CachedTransform.localScale.x);
        // The minimum width is both sliced borders plus 1 pixel, and the text width adds half of
        // that. With borders of 8 and 8 (minimum 17) and text 12.3 wide at scale 1, the width is
        // 13 + 8.5 = 21.5.
        float buttonWidthInScaledPixels = BGSprite.BorderLeftInPixels() + BGSprite.BorderRightInPixels() + 1; // 1 pixel padding
        float newBagdeWidth = (textWidthInScaledPixels + (buttonWidthInScaledPixels / 2));
        newBagdeWidth = Mathf.Max(newBagdeWidth, buttonWidthInScaledPixels);
        BGSprite.dimensions = new Vector2(newBagdeWidth, BGSprite.dimensions.y);
    }
}
