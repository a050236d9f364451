/*
 * Full-size native ad layout. It builds a sprite from the ad's main image for both the normal and
 * the pressed section, scales it to the sizer sprite's width, and grows the background and the
 * collider to fit the image plus a footer. The resulting height is stored in CellHeight.
 */
using UnityEngine;

public class NativeAdFullView : NativeAdViewBase
{
	[SerializeField] private float _offset = 0f;
	[SerializeField] private float _footerCellHeight = 70f;

	protected override void SetAdImage()
	{
		this.NormalControls.NativeAdSprite = this.CreateAdTexure(NativeAdResource.MainImage.Texure, NormalControls.ParentSizerAd);
		this.PressedControls.NativeAdSprite = this.CreateAdTexure(NativeAdResource.MainImage.Texure, PressedControls.ParentSizerAd);
	}

	/// <summary>
	/// Creates the sprite at one pixel per unit with its anchor at the image centre, then parents
	/// it under the given object at the sizer's local position.
	/// </summary>
	private tk2dSprite CreateAdTexure(Texture2D imageSource, GameObject parent)
	{
		var nativeAdGo = tk2dSprite.CreateFromTexture(imageSource,
			tk2dSpriteCollectionSize.PixelsPerMeter(1f),
			new Rect(0f, 0f, imageSource.width, imageSource.height),
			Vector2.Scale(new Vector2(0.5f, 0.5f), new Vector2(imageSource.width, imageSource.height)));
		nativeAdGo.name = "Native Ad sprite";

		nativeAdGo.transform.parent = parent.transform;
		nativeAdGo.transform.localPosition = this.NativeSizerSprite.transform.localPosition;
		return nativeAdGo.GetComponent<tk2dSprite>();
	}

	protected override void UpdateNativeAd(NativeAdSection section)
	{
		// Sections without a created ad sprite are left as they are.
		if (section.NativeAdSprite == null) return;

		var spriteHeight = this.UpdateAdSprite(section.NativeAdSprite, this.NativeSizerSprite, section.ParentNativeAd);
		this.CellHeight = this.UpdateBackgroundSprite(section.NativeAdSprite, section.BackgroundSprite, spriteHeight);
	}

	/// <summary>
	/// Scale is reset to one first so the measured size is the image's own. The factor maps that
	/// width onto the sizer's width; for example, a 600-pixel image and a 300-pixel sizer give 0.5.
	/// A zero width leaves the factor at the sizer width.
	/// </summary>
	private float UpdateAdSprite(tk2dBaseSprite adSprite, tk2dBaseSprite sizerSprite, GameObject parentNativeAd)
	{
		adSprite.scale = Vector3.one;

		var iconPixelSize = adSprite.GetCurrentPixelSize();

		var sizerPixelSize = this.NativeSizerSprite.GetCurrentPixelSize();

		var scale = sizerPixelSize.x;
		if (iconPixelSize.x != 0) scale = sizerPixelSize.x/iconPixelSize.x;

		adSprite.scale = new Vector3(scale, scale, 1);

		var spritePixelHeight = adSprite.GetCurrentPixelSize().y;

		// The image sits half a footer above centre, and its parent moves down by half the scaled
		// height, both reduced by the offset.
		var spriteY = _footerCellHeight/2f - _offset;
		var parentY = -(spritePixelHeight/2f) - _offset;

		adSprite.transform.localPosition = new Vector3(0, spriteY, adSprite.transform.localPosition.z);
		parentNativeAd.transform.localPosition = new Vector3(0, parentY, parentNativeAd.transform.position.z);

		return spritePixelHeight;
	}

	private float UpdateBackgroundSprite(tk2dBaseSprite adSprite, tk2dSlicedSprite backgroundSprite, float spriteHeight)
	{
		// Example: a 150-high image, a 70 footer and an offset of 0 give a height of 220, which
		// the collider copies.
		var height = spriteHeight + _footerCellHeight + _offset*3;
        backgroundSprite.dimensions = new Vector2(backgroundSprite.dimensions.x, height);
        this._boxCollider2d.size = new Vector2(this._boxCollider2d.size.x, height);

		return height;
	}
}
