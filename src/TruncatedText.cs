/*
 * Keeps a single-line UILabel's text within its lineWidth. The full string lives in OriginalText,
 * and the text is measured again when Text is set, at Start, on RefreshTruncatedText, and whenever
 * Update sees lineWidth change, in edit mode too. If the scaled printed width reaches the limit,
 * characters are dropped from the end until the text plus "..." fits.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
[ExecuteInEditMode]
public class TruncatedText : BehaviourBase 
{
    public string OriginalText;
    public bool DeleteTrailingWhiteSpaces;

    private UILabel _label;
    private int _previousLabelWidth;

    public string Text 
    {
        get {
            return OriginalText;
        }

        set {
            OriginalText = value;
            FigureOutLabelWidth();
        }
    }

    public void Start() 
    {
        if (_label == null) {
            _label = GetComponent<UILabel>();
        }

        // Records the starting width so that Update does not redo the work on the first frame.
        _previousLabelWidth = _label.lineWidth;

        if (!string.IsNullOrEmpty(OriginalText)) {
            FigureOutLabelWidth();
        } else {
            OriginalText = string.Empty;
        }
    }

    public void RefreshTruncatedText() 
    {
        FigureOutLabelWidth();
    }

    public void Update() 
    {
        if (_previousLabelWidth != _label.lineWidth) {
            FigureOutLabelWidth();
            // The width is stored after the call because FigureOutLabelWidth may itself set
            // lineWidth to 0. Storing afterwards stops the change from triggering again next
            // frame.
            _previousLabelWidth = _label.lineWidth;
        }
    }

    private void FigureOutLabelWidth() 
    {
        if (_label == null) {
            _label = GetComponent<UILabel>();

            _previousLabelWidth = _label.lineWidth;

            if (_label == null) {
                Debug.LogError("There is no reference to UILabel. Not setting text for label!");
                return;
            }
        }

        if (OriginalText != null) {

            string input = OriginalText;
            Vector2 labelSize = _label.font.CalculatePrintedSize(input, false, UIFont.SymbolStyle.None);
            // Printed size is in font units; scaling by the transform's x gives the same units as
            // lineWidth.
            int printedWidth = Mathf.CeilToInt(labelSize.x * CachedTransform.localScale.x);           

            // A lineWidth of 0 means no limit. Labels allowing several lines are left to wrap by
            // themselves.
            if (_label.lineWidth != 0 && _label.maxLineCount <= 1) {
                // number of lines is limited to one, so handle truncation manually

                if (_label.lineWidth > 10) {

                    if (printedWidth > 0 && printedWidth >= _label.lineWidth) {
                        input = TruncatedString(input, printedWidth, _label.lineWidth);
                    }

                } else {

                    // For widths of 10 or less, text that reaches the limit becomes "!". lineWidth
                    // is then cleared, so later passes skip truncation.
                    if (printedWidth >= _label.lineWidth) {
                        input = "!";
                    }

                    _label.lineWidth = 0;
                }
            }

            _label.text = input;
        }
    }
    
    /// <summary>
    /// Drops one character per pass, plus trailing spaces when DeleteTrailingWhiteSpaces is set,
    /// until the text with "..." fits. For example, "Hello World" tries "Hello Worl...", then
    /// "Hello Wor...", and so on. textWidth is not read.
    /// </summary>
    private string TruncatedString(string text, int textWidth, int labelWidth) 
    {
        string sub = text;
        int newWidth = 0;

        do {
            sub = sub.Substring(0, (sub.Length - 1));

            if (DeleteTrailingWhiteSpaces) {
                while (sub.EndsWith(" ")) {
                    sub = sub.Substring(0, (sub.Length - 1));
                }
            }

            newWidth = Mathf.CeilToInt(_label.font.CalculatePrintedSize(sub + "...", false, UIFont.SymbolStyle.None).x * CachedTransform.localScale.x);

        } while (newWidth > labelWidth);

        return (sub + "...");
    }

}
