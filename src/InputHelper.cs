/*
 * Drives a text field made of a tk2d button and two UILabels. Clicking the button selects the
 * field, adds a trailing "|" cursor to the label and subscribes to the UI manager's per-frame
 * input update, where typed characters pass through an optional validator before being stored.
 * Outside the editor a touch-screen keyboard is also opened and polled by a coroutine. A press on
 * any other UI item, or the keyboard closing, deselects the field and unsubscribes. When the text
 * is empty and not being edited, a placeholder label replaces the input label.
 */
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class InputHelper : MonoBehaviour
{
    /// <summary>
    /// Gets the text typed so far and returns the character to append, possibly replaced, or
    /// (char)0 to reject it.
    /// </summary>
    public delegate char Validator(string currentText, char nextChar);

    public tk2dUIItem selectionBtn;
    public UILabel inputLabel;
    public UILabel emptyDisplayLabel;
    [HideInInspector]
    public GameObject inputLabelGO;
    [HideInInspector]
    public GameObject emptyDisplayLabelGO;
    /// <summary>
    /// Zero means no limit; otherwise the Text setter cuts longer values, so with 5, setting
    /// "abcdefg" stores "abcde".
    /// </summary>
    public int maxCharacterLength = 0;
    public string emptyDisplayText;
    public TouchScreenKeyboardType KeyboardType = TouchScreenKeyboardType.Default;
    public Validator validator = null;

    string text = string.Empty;

    public bool IsFocus { get { return isSelected; } }
    public string Text
    {
        get { return text; }
        set
        {
            if (text != value)
            {
                text = value;
                if (text == null) { text = string.Empty; } // convert null into empty string, for InputHelper.Text == null won't return true
                if (maxCharacterLength != 0 && text.Length > maxCharacterLength)
                {
                    text = text.Substring(0, maxCharacterLength);
                }
                FormatTextForDisplay(text);
            }
        }
    }

    bool isSelected;
    bool wasStartedCalled = false;
    bool wasOnAnyPressEventAttached = false;
    // InputHelper is cross platform, so sometimes we want to fire up the native keyboard.
    TouchScreenKeyboard keyboard = null;
    bool listenForKeyboardText = false;

    /// <summary>
    /// Lets ShowDisplayText and HideDisplayText toggle game objects only when the shown label
    /// actually changes.
    /// </summary>
    bool isDisplayTextShown = false;

    bool isCursorActive = false;

    void Awake()
    {
        inputLabelGO = inputLabel.gameObject;
        emptyDisplayLabelGO = emptyDisplayLabel.gameObject;
        ShowDisplayText();
    }

    void Start()
    {
        wasStartedCalled = true;
        if (tk2dUIManager.Instance__NoCreate != null)
        {
            tk2dUIManager.Instance.OnAnyPress += AnyPress;
        }
        wasOnAnyPressEventAttached = true;
    }

    void OnEnable()
    {
        // OnEnable runs before Start on first activation, so that first AnyPress subscription is
        // left to Start; later re-enables subscribe here after OnDisable cleared the flag.
        if (wasStartedCalled && !wasOnAnyPressEventAttached)
        {
            if (tk2dUIManager.Instance__NoCreate != null)
            {
                tk2dUIManager.Instance.OnAnyPress += AnyPress;
            }
        }

        // Added on each enable and removed in OnDisable, so the click handler is attached once
        // while active.
        selectionBtn.OnClick += InputSelected;
    }

    void OnDisable()
    {
        if (tk2dUIManager.Instance__NoCreate != null)
        {
            tk2dUIManager.Instance.OnAnyPress -= AnyPress;

            if (listenForKeyboardText)
            {
                tk2dUIManager.Instance.OnInputUpdate -= ListenForKeyboardTextUpdate;
            }
        }
        wasOnAnyPressEventAttached = false;

        selectionBtn.OnClick -= InputSelected;
        // Cleared so the next InputSelected subscribes to OnInputUpdate again.
        listenForKeyboardText = false;
    }

    public void SetFocus()
    {
        if (!IsFocus)
        {
            InputSelected();
        }
    }

    void FormatTextForDisplay(string modifiedText)
    {
        inputLabel.text = modifiedText;
        // The cursor marker goes only into the label, never into text.
        if (isSelected)
        {
            inputLabel.text += "|";
        }

        // A selected empty field keeps the input label with its cursor; the placeholder returns
        // only once keystrokes are no longer listened for.
        if (modifiedText.Length == 0 && !listenForKeyboardText)
        {
            ShowDisplayText();
        }
        else
        {
            HideDisplayText();
        }
    }

    void ListenForKeyboardTextUpdate()
    {
        bool textModified = false;
        // Edits a local copy and assigns once at the end, so truncation and display run once per
        // frame; with text "ab" and input "c\bd" the result is "abd".
        string newText = this.text;
        string updateString = Input.inputString;
        foreach (char inputChar in updateString)
        {
            char c = inputChar;
            if (c == "\b"[0])   // backspace
            {
                if (newText.Length > 0)
                {
                    newText = newText.Substring(0, newText.Length - 1);
                    textModified = true;
                }
            }
            else if (c == "\n"[0] || c == "\r"[0])  // enter/return
            {
                // ignored
            }
            else if (c != '\t' && c != (char)27)    // ignore tab and escape characters
            {
                if (validator != null)
                {
                    c = validator(newText, c);
                }
                if (c == (char)0) { continue; } // 0 is null, the validator has rejected this char
                newText += c;
                textModified = true;
            }
        }
        if (textModified)
        {
            // Goes through the setter so maxCharacterLength and the label update apply.
            Text = newText;
        }
    }

    void InputSelected()
    {
        if (!isCursorActive)
        {
            // Shows the cursor at once, before any keystroke reaches FormatTextForDisplay.
            inputLabel.text = text + "|";
            isCursorActive = true;
        }
        if (text.Length == 0)
        {
            HideDisplayText();
        }
        isSelected = true;

        // Prevents a second subscription when an already listening field is selected again.
        if (!listenForKeyboardText)
        {
            tk2dUIManager.Instance.OnInputUpdate += ListenForKeyboardTextUpdate;
        }
        listenForKeyboardText = true;

        // Use the native keyboard outside the editor.
        if (Application.platform == RuntimePlatform.WindowsEditor
            || Application.platform == RuntimePlatform.OSXEditor) { return; }

        TouchScreenKeyboard.hideInput = false;
        keyboard = TouchScreenKeyboard.Open(text, KeyboardType, false, false, false, false);
        StartCoroutine(TouchScreenKeyboardLoop());
    }

    IEnumerator TouchScreenKeyboardLoop()
    {
        // Copies the native keyboard's text into Text every frame until the user finishes or the
        // keyboard goes inactive.
        while(keyboard != null && !keyboard.done && keyboard.active)
        {
            Text = keyboard.text;
            yield return null;
        }
        if (keyboard != null)
        { // User must have actually pushed the done button, instead of the app killing the keyboard
            Text = keyboard.text;
        }
        // If AnyPress already deselected the field, keyboard is null and isSelected false, so this
        // is skipped.
        if (isSelected)
        {
            InputDeselected();
        }
    }

    void InputDeselected()
    {
        if (isCursorActive)
        {
            inputLabel.text = text;
            isCursorActive = false;
        }
        if (text.Length == 0)
        {
            ShowDisplayText();
        }
        isSelected = false;

        if (listenForKeyboardText)
        {
            tk2dUIManager.Instance.OnInputUpdate -= ListenForKeyboardTextUpdate;
        }
        listenForKeyboardText = false;

        // Closes the native keyboard only if the user had not finished it; clearing the reference
        // also ends TouchScreenKeyboardLoop.
        if(keyboard != null && !keyboard.done)
        {
            keyboard.active = false;
        }
        keyboard = null;
    }

    void AnyPress()
    {
        // Presses on the field's own button keep it selected; InputSelected handles those.
        if (isSelected && tk2dUIManager.Instance.PressedUIItem != selectionBtn)
        {
            InputDeselected();
        }
    }

    void ShowDisplayText()
    {
        if (!isDisplayTextShown)
        {
            isDisplayTextShown = true;

            if (emptyDisplayLabel != null)
            {
                emptyDisplayLabel.text = emptyDisplayText;
                tk2dUIBaseItemControl.ChangeGameObjectActiveState(emptyDisplayLabelGO, true);
            }
            tk2dUIBaseItemControl.ChangeGameObjectActiveState(inputLabelGO, false);
        }
    }

    void HideDisplayText()
    {
        if (isDisplayTextShown)
        {
            isDisplayTextShown = false;

            tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(emptyDisplayLabelGO, false);
            tk2dUIBaseItemControl.ChangeGameObjectActiveState(inputLabelGO, true);
        }
    }
}
