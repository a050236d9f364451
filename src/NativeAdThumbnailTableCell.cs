/*
 * Ad table cell that sends its press to the NativeAdThumbnailView on the same object.
 */
using UnityEngine;

public class NativeAdThumbnailTableCell : LargeSkinnedTableCell {
    private NativeAdThumbnailView _nativeAdView;

    // -------------------
    // MonoBehaviour
    // -------------------

    public override void Awake() {
        base.Awake();
        _nativeAdView = GetComponent<NativeAdThumbnailView>();
        CellPressed = _nativeAdView.HandleOnPressed;
    }
}
