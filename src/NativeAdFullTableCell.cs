/*
 * Ad table cell that sends its press to the NativeAdFullView on the same object.
 */
using UnityEngine;

public class NativeAdFullTableCell : LargeSkinnedTableCell {
    private NativeAdFullView _nativeAdView;

    // -------------------
    // MonoBehaviour
    // -------------------

    public override void Awake() {
        base.Awake();
        _nativeAdView = GetComponent<NativeAdFullView>();
        CellPressed = _nativeAdView.HandleOnPressed;
    }
}
