/*
 * Table cell that downloads a feature's image, turns it into a sprite sized to the width of a
 * sizer sprite, and runs the feature's action when tapped. SetFeature starts a coroutine for each
 * new feature, and a download that finishes after another feature was set is dropped. Each resize
 * recomputes the cell height and stretches both background sprites, and FeatureImageDidLoad tells
 * listeners once a new image is in place. The sprite and its collection are destroyed when they
 * are replaced and when the cell is destroyed.
 */
using System;
using System.Collections;
using UnityEngine;

public class FeatureTableCell : TableCell
{
	public float height;
	
	public tk2dSprite featureSprite;
	public tk2dSprite sizerSprite;
	
	public tk2dSlicedSprite normalBGSprite;
    public tk2dSlicedSprite pressedBGSprite;
	
    public event Action<FeatureTableCell> FeatureImageDidLoad;
	
	private Feature _feature;
	private Feature _actionFeature;
	private bool _actionHandlerAdded;
	
	public override void Awake()
    {
    	base.Awake();

		Autolayout autolayout = sizerSprite.gameObject.GetComponent<Autolayout> ();
		// When the sizer's layout changes, UpdateSize runs again so the image keeps fitting the
		// new width.
		autolayout.LayoutUpdated += LayoutUpdated;
    }
	
	public void OnDestroy()
	{
		DeleteOldSprite();
	}

	public void SetFeature(Feature feature)
	{
		// The check compares references, so assigning a different object with the same content
		// still reloads the image.
		if (_feature == feature)
		{
			return; // Nothing to do, ignore this
		}
		
		_feature = feature;
		
		StartCoroutine(SetFeatureCoroutine(feature));
	}
	
	private IEnumerator SetFeatureCoroutine(Feature feature)
	{
		// The old image is removed at once, and taps do nothing until the new image has loaded.
		DeleteOldSprite();
		_actionFeature = null;
		
		String url = feature.imageURLString;
		// On the "2x" platform the HD image URL is used instead.
		if (tk2dSystem.CurrentPlatform == "2x")
		{
			url = feature.hdImageURLString;
		}
		
		WWW imageRequest = new WWW(url);
		yield return imageRequest;
		
		if (!String.IsNullOrEmpty(imageRequest.error))
		{
			yield break;
		}
		
		// A different feature was set while this download ran, so this result is dropped.
		if (_feature != feature)
		{
			yield break;
		}
		
		// The sprite is deleted again here because an earlier load of the same feature may have
		// finished while this one waited.
		DeleteOldSprite();
			
		// The sprite's pivot is the image's centre, half its width and half its height, at 1 pixel
		// per meter.
		GameObject spriteObject = tk2dSprite.CreateFromTexture(imageRequest.texture, tk2dSpriteCollectionSize.PixelsPerMeter(1.0f), 
				new Rect(0, 0, imageRequest.texture.width, imageRequest.texture.height), 
				Vector2.Scale(new Vector2(0.5f, 0.5f), new Vector2(imageRequest.texture.width, imageRequest.texture.height)));
			
		spriteObject.name = "Feature cell message";
		spriteObject.transform.parent = CachedTransform;
		spriteObject.transform.localPosition =  sizerSprite.transform.localPosition;
			
		featureSprite = spriteObject.GetComponent<tk2dSprite>();
		UpdateSize();
		
		if (FeatureImageDidLoad != null)
		{
			FeatureImageDidLoad(this);
		}
						
		// One handler is added on the first successful load; it runs the action of the feature whose
		// image is shown, and nothing while a new image loads or after it fails.
		_actionFeature = feature;
		if (!_actionHandlerAdded)
		{
			_actionHandlerAdded = true;
			CellPressed += delegate
			{
				if (_actionFeature != null)
				{
					CalloutAction.DoAction(_actionFeature.action, _actionFeature.actionURLString);
				}
			};
		}

	}
	
	private void DeleteOldSprite()
	{
		if (featureSprite == null)
		{
			return;
		}
		
		if (featureSprite.Collection != null)
		{
			// The sprite's collection is destroyed along with it, so a replaced image does not
			// leave its collection behind.
			Destroy(featureSprite.Collection.gameObject);
		}

		Destroy(featureSprite.gameObject);
		featureSprite = null;
	}
	
	private void LayoutUpdated()
	{
		UpdateSize();
	}

	private void UpdateSize()
	{
		if (featureSprite == null)
		{
			return;
		}
		
		featureSprite.scale = Vector3.one;
		
		Vector3 imageSize = featureSprite.GetCurrentPixelSize();
		Vector3 availableSize = sizerSprite.GetCurrentPixelSize();
		// This leaves a 16 pixel margin. For example, a 320 pixel sizer gives 304 pixels of room;
		// a 608 pixel wide image then gets scale 0.5, and if it is 152 pixels tall the cell height
		// becomes 76 + 20 = 96.
		availableSize.x -= 16;
		
		// A zero-width image would divide by zero, so the available width is used as the scale
		// instead.
		float scale = imageSize.x == 0 ? availableSize.x : availableSize.x / imageSize.x;
		featureSprite.scale = new Vector3(scale, scale, 1);
		
		height = featureSprite.GetCurrentPixelSize().y + 20;
		
		normalBGSprite.dimensions = new Vector2 (normalBGSprite.dimensions.x, height);
		pressedBGSprite.dimensions = new Vector2 (pressedBGSprite.dimensions.x, height);
	}
}
