using UnityEngine;

[RequireComponent(typeof(UIFont))]
public class DPIFontPicker : MonoBehaviour 
{
    public UIFont SDFont;
    public UIFont HDFont;
    public float DPIThreshold;

    /// <summary>
    /// Must be called explicitly. With DPIThreshold left at 0, any density from 50 to 750 picks the
    /// HD font.
    /// </summary>
    public void PickFont() 
    {
        UIFont font = GetComponent<UIFont>();
        float dpi = Screen.dpi;
        if (dpi < 50 || dpi > 750) {
            // something is wrong with determining the DPI, so we default to the @2x
            font.replacement = HDFont;
        } else if (dpi > DPIThreshold) {
            // if the screen DPI is higher than our threshold, pick the higher-rez atlas
            font.replacement = HDFont;
        } else {
            // otherwise, pick the lower-rez version
            font.replacement = SDFont;
        }
    }
}
