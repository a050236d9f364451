/*
 * Serializable set of scene references for one visual state of a native ad cell: background,
 * native and house ad parents, labels, rating stars and the ad sprite created at runtime. SetEmpty
 * hides both ad parents, clears both labels, resets every star to the empty sprite and drops the
 * ad sprite reference.
 */
using System;
using UnityEngine;

[Serializable]
public class NativeAdSection
{
	// Public
	public const string SpriteStarEmpty = "star-empty";
	public const string SpriteStar1 = "star-fill-01";
	public const string SpriteStar2 = "star-fill-02";
	public const string SpriteStar3 = "star-fill-03";
	public const string SpriteStar4 = "star-fill-04";

	public GameObject Parent;
	public tk2dSlicedSprite BackgroundSprite;

	public GameObject ParentNativeAd;
	public GameObject ParentSizerAd;

	public tk2dSlicedSprite ActionSprite;

	public Label HeadlineLabel;
	public Label ActionLabel;
	public tk2dSprite[] RatingStars;
	/// <summary>
	/// An auto property, so Unity does not serialize it. The ad views' SetAdImage sets it and
	/// SetEmpty clears it, and their update methods skip the section while it is null.
	/// </summary>
	public tk2dSprite NativeAdSprite { get; set; }

	public GameObject ParentHouseAd;
	public GameObject HouseAdDescription;
	public Label HouseAdHeadlineLabel;
	public tk2dSlicedSprite HouseAdSprite;

	public void SetEmpty()
	{
		ParentNativeAd.SetActive(false);
		ParentHouseAd.SetActive(false);

		HeadlineLabel.text = string.Empty;
		ActionLabel.text = string.Empty;

		foreach (var starSprite in this.RatingStars)
		{
			starSprite.SetSprite(NativeAdSection.SpriteStarEmpty);
		}

		this.NativeAdSprite = null;
	}
}
