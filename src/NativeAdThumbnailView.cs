/*
 * Icon-size native ad layout. It builds a sprite from the ad's icon image for the normal and
 * pressed sections, fits it to the sizer's width at the sizer's position, and sizes the background
 * to the icon height plus margins. Unlike the full view it also sizes house ads, and it only ever
 * grows the collider and the view frame.
 */
using UnityEngine;


public class NativeAdThumbnailView : NativeAdViewBase
{
	public float iconMargin = 8;

	protected override void SetAdImage()
	{
		this.NormalControls.NativeAdSprite = this.CreateAdTexure(NativeAdResource.IconImage.Texure, NormalControls.ParentSizerAd);
		this.PressedControls.NativeAdSprite = this.CreateAdTexure(NativeAdResource.IconImage.Texure, PressedControls.ParentSizerAd);
	}

	private tk2dSprite CreateAdTexure(Texture2D imageSource, GameObject parent)
	{
		var iconGo = tk2dSprite.CreateFromTexture(imageSource,
			tk2dSpriteCollectionSize.PixelsPerMeter(1f),
			new Rect(0f, 0f, imageSource.width, imageSource.height),
			Vector2.Scale(new Vector2(0.5f, 0.5f), new Vector2(imageSource.width, imageSource.height)));
		iconGo.name = "Native Ad sprite";

		iconGo.transform.parent = parent.transform;
		iconGo.transform.localPosition = this.NativeSizerSprite.transform.localPosition;
		return iconGo.GetComponent<tk2dSprite>();
	}

	protected override void UpdateNativeAd(NativeAdSection section)
	{
		if (section.NativeAdSprite == null) return;

		this.UpdateAdSprite(section.NativeAdSprite, this.NativeSizerSprite);
		this.CellHeight = this.UpdateBackgroundSprite(section.NativeAdSprite, section.BackgroundSprite);
	}

	/// <summary>
	/// House ads are measured by the house sprite's own height; no scaling is applied.
	/// </summary>
	protected override void UpdateHouseAd(NativeAdSection section)
	{
		if (section.HouseAdSprite == null) return;

		this.CellHeight = this.UpdateBackgroundSprite(section.HouseAdSprite, section.BackgroundSprite);
	}

	/// <summary>
	/// Same width fitting as the full view: a 128-pixel icon and a 64-pixel sizer give a scale of
	/// 0.5.
	/// </summary>
	private void UpdateAdSprite(tk2dBaseSprite adSprite, tk2dBaseSprite sizerSprite)
	{
		adSprite.scale = Vector3.one;

		var iconPixelSize = adSprite.GetCurrentPixelSize();

		var sizerPixelSize = sizerSprite.GetCurrentPixelSize();

		var scale = sizerPixelSize.x;
		if (iconPixelSize.x != 0) scale = sizerPixelSize.x/iconPixelSize.x;

		adSprite.scale = new Vector3(scale, scale, 1);
		adSprite.transform.localPosition = sizerSprite.transform.localPosition;
	}

	private float UpdateBackgroundSprite(tk2dBaseSprite adSprite, tk2dSlicedSprite backgroundSprite)
	{
		// With an icon 64 high and the default margin of 8, the height is 64 + 16 + 9 = 89.
		var height = adSprite.GetCurrentPixelSize().y + iconMargin * 2 + 9;

		backgroundSprite.dimensions = new Vector2(backgroundSprite.dimensions.x, height);

		// The collider and the frame are null-checked and only enlarged, so a smaller ad keeps the
		// larger size set earlier.
		if (_boxCollider2d != null)
		{
			if (_boxCollider2d.size.y < height)
			{
				_boxCollider2d.size = new Vector2(_boxCollider2d.size.x, height);
			}
		}

		if (_viewFrame != null && _viewFrame.Size.y < height)
		{
			_viewFrame.Size = new Vector2(_viewFrame.Size.x, height);
		}

		return height;
	}
}
