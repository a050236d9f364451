/*
 * A tk2dSprite that shows a named image from the shared DynamicAtlas, fetched from a URL when it
 * is missing, with an optional placeholder meanwhile. A download ends in SetImage, which queues
 * the texture in the atlas. Each atlas rebuild re-applies the remembered name through
 * OnAtlasChanged unless the placeholder is showing, and ImageSet fires after each switch.
 */
using System;
using System.Collections;
using UnityEngine;

public class DynamicAtlasSprite : tk2dSprite
{
	public event Action ImageSet;

	public tk2dSpriteCollectionData placeholderCollection; 
	public string placeholderSpriteName;
	
	private string _spriteName;
	private string _imageURL;
	private bool _isShowingPlaceholder;
	
	public DynamicAtlas Atlas
	{
		get { return DynamicAtlas.Instance; }
	}

	public new void Start()
	{
		// Subscription happens only if DynamicAtlas.Instance already exists at Start.
		if (Atlas != null)
		{
			Atlas.OnAtlasChanged += OnAtlasChanged;
		}
	}

	public new void OnDestroy()
	{
		base.OnDestroy();
		
		if (Atlas != null)
		{
			Atlas.OnAtlasChanged -= OnAtlasChanged;
		}
	}

	public void Reset()
	{
		_spriteName = null;
	}

	public void SetToPlaceholder()
	{
		// Clearing the URL makes any pending download drop its result at the comparison in
		// FetchImageAndSetSprite.
		_imageURL = null;

		if (placeholderCollection == null || string.IsNullOrEmpty(placeholderSpriteName))
		{
			Debug.LogWarning("No placeholder set for DynamicAtlasSprite");
			return;
		}
		
		_isShowingPlaceholder = true;
		SetSprite(placeholderCollection, placeholderSpriteName);
	}

	public void SetImageURL(string name, string url)
	{
		SetToPlaceholder();

		if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(url))
		{
			return;
		}
		
		// A null _spriteName with the placeholder flag cleared makes OnAtlasChanged ignore
		// rebuilds until a downloaded texture reaches SetImage.
		_spriteName = null;
		_isShowingPlaceholder = false;
		if (Atlas.DoesImageExist(name))
		{
			SetSpriteToName(name);
			_spriteName = name;
		}
		else
		{
			_imageURL = url;
			// The coroutine runs on CoroutineProxy, so it does not depend on this sprite being
			// active.
			CoroutineProxy.Instance.StartCoroutine(FetchImageAndSetSprite(name, _imageURL));
		}
	}

	// name should be unique
	public void SetImage(string name, Texture2D texture)
	{
		if (string.IsNullOrEmpty(name) || texture == null)
		{
			SetToPlaceholder();
			return;
		}

		_spriteName = name;
		_isShowingPlaceholder = false;
		if (Atlas.DoesImageExist(_spriteName))
		{
			SetSpriteToName(_spriteName);
		}
		else
		{
			// The placeholder stays visible until the atlas rebuilds; OnAtlasChanged then switches
			// to _spriteName.
			Atlas.AddSprite(this, _spriteName, texture);
		}
	}

	private void SetSpriteToName(string spriteName)
	{
		// The switch and ImageSet are skipped when the current collection, definition or material
		// instance is missing or spriteId is out of range.
		if (IsCorrupt())
		{
			return;
		}

		Atlas.SetSpriteToName(this, spriteName);
		if (ImageSet != null)
		{
			ImageSet();
		}
	}

	private IEnumerator FetchImageAndSetSprite(string name, string url)
	{
		WWW imageRequest = new WWW(url);
		yield return imageRequest;

		// Drops stale replies: after SetImageURL("a", u1) then ("b", u2), the u1 result finds
		// _imageURL equal to u2 and is ignored.
		if (url == _imageURL)
		{
			if (string.IsNullOrEmpty(imageRequest.error))
			{
				SetImage(name, imageRequest.texture);
			}
			else
			{
				Debug.LogError(imageRequest.error);
			}
		}
	}

	public void OnAtlasChanged(DynamicAtlas atlas)
	{
		if (_isShowingPlaceholder || string.IsNullOrEmpty(_spriteName))
		{
			return;
		}

		SetSpriteToName(_spriteName);
	}

	private bool IsCorrupt()
	{
		if (collectionInst == null)
		{
			return true;
		}

		if (collectionInst.spriteDefinitions == null)
		{
			return true;
		}
		
		if (spriteId < 0 ||
		    spriteId >= collectionInst.spriteDefinitions.Length)
		{
			return true;
		}

		if (collectionInst.spriteDefinitions[spriteId] == null)
		{
			return true;
		}
		
		if (collectionInst.spriteDefinitions[spriteId].materialInst == null)
		{
			return true;
		}

		return false;
	}
}
