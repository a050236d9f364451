/*
 * Builds and rebuilds one runtime tk2d sprite collection from textures supplied at runtime,
 * reachable through the static Instance set in Awake. AddSprite only queues a texture by name.
 * Update waits until nothing has been queued for over a second and no build is running. It then
 * turns existing sprites back into textures, merges them with the queue, packs all of them into
 * one atlas texture, replaces SpriteCollectionData and raises OnAtlasChanged. DoesImageExist and
 * SetSpriteToName return false or do nothing until the first build.
 */
using System;
using UnityEngine;

public class DynamicAtlas : MonoBehaviour
{
	private static DynamicAtlas _instance = null;
	public static DynamicAtlas Instance
	{
		get
		{
			return _instance;
		}
	}

	[HideInInspector]
	public tk2dSpriteCollectionData SpriteCollectionData;
	private Texture2D _atlasTexture;
	private bool _creatingAtlas;
	/// <summary>
	/// Passed to PackTextures as the atlas size limit; Unity scales textures down when they do not
	/// fit within it.
	/// </summary>
	private int _maxTextureSize = 2048;
	private Vector2 _anchor = new Vector2(0.5f, 0.5f);
	private tk2dSpriteCollectionSize _spriteCollectionSize = tk2dSpriteCollectionSize.Explicit(240, 480);

	/// <summary>
	/// Keyed by sprite name; queuing a name again replaces its texture.
	/// </summary>
	private System.Collections.Generic.Dictionary<String, Texture2D> _spritesQueue;
	private float _lastQueuedTime;
	public event Action<DynamicAtlas> OnAtlasChanged;

	public void Awake()
	{
		_instance = this;
	}

	public void Destroy()
	{
		OnAtlasChanged = null;
	}

	public bool DoesImageExist(string name)
	{
		if (SpriteCollectionData == null)
		{
			return false;
		}

		foreach (tk2dSpriteDefinition definition in SpriteCollectionData.spriteDefinitions)
		{
			if (definition.name == name)
			{
				return true;
			}
		}

		return false;
	}

	public void SetSpriteToName(tk2dBaseSprite sprite, string name)
	{
		if (SpriteCollectionData == null)
		{
			return;
		}

		sprite.SetSprite(SpriteCollectionData, name);
	}

	/// <summary>
	/// Each call resets the quiet-period timer, so additions less than a second apart lead to a
	/// single rebuild.
	/// </summary>
	public void AddSprite(tk2dBaseSprite sprite, string name, Texture2D texture)
	{
		if (_spritesQueue == null)
		{
			_spritesQueue = new System.Collections.Generic.Dictionary<string, Texture2D>();
		}
		if (_spritesQueue.ContainsKey(name))
		{
			_spritesQueue[name] = texture;
		}
		else
		{
			_spritesQueue.Add(name, texture);
		}

		_lastQueuedTime = Time.time;
	}

	public void Update()
	{
		if (!_creatingAtlas &&
		    _spritesQueue != null &&
		    _spritesQueue.Count > 0 &&
		    Time.time - _lastQueuedTime > 1)
		{
			AddSpritesFromQueue();
		}
	}

	private void AddSpritesFromQueue()
	{
		_creatingAtlas = true;

		string[] names;
		Texture2D[] textures;
		if (SpriteCollectionData == null)
		{
			// On the first build only the queued textures are packed.
			names = _spritesQueue.KeysArray();
			textures = _spritesQueue.ValuesArray();
		}
		else
		{
			string[] oldNames;
			Texture2D[] oldTextures;
			TakeApartSpriteCollection(SpriteCollectionData, out oldNames, out oldTextures);

			MergeSprites(oldNames, oldTextures, _spritesQueue, out names, out textures);
		}

		Rect[] regions = CreateAtlas(textures);

		CreateSpriteCollection(_atlasTexture, names, regions);

		// Every packed source texture is destroyed, including those handed to AddSprite, so
		// callers must not use them afterwards.
		foreach (Texture2D texture in textures)
		{
			Destroy(texture);
		}
		// This also empties the dictionary that MergeSprites filled with the old sprites, since it
		// is the same object.
		_spritesQueue.Clear();
		_creatingAtlas = false;
	}

	private Rect[] CreateAtlas(Texture2D[] textures)
	{
		if (_atlasTexture == null)
		{
			_atlasTexture = new Texture2D(1, 1);
		}
		// Flipping y turns a bottom-left origin into top-left: a region at y 0.75 with height 0.25
		// becomes y 0, the top edge.
		Rect[] regions = _atlasTexture.PackTextures(textures, 0, _maxTextureSize);
		// convert region to top-left origin & pixel based (instead of normalized UVs).
		for (int i = 0; i < regions.Length; i++)
		{
			Rect region = regions[i];
			region.y = 1f - region.y - region.height;
			regions[i] = region.Product(_atlasTexture.width, _atlasTexture.height);
		}

		return regions;	
	}

	private void CreateSpriteCollection(Texture2D atlas, string[] names, Rect[] regions)
	{
		if (SpriteCollectionData != null)
		{
			// Sprites still using the old collection are expected to re-point through
			// OnAtlasChanged, raised below.
			Destroy(SpriteCollectionData);
		}

		Vector2[] anchors = ScaledAnchorsForBaseAnchor(regions, _anchor);

		Vector2 texelSize = new Vector2(atlas.width, atlas.height);
		SpriteCollectionData = tk2dRuntime.SpriteCollectionGenerator.CreateFromTexture(
			gameObject,
			atlas,
			_spriteCollectionSize,
			texelSize,
			names,
			regions,
			null, // no trim rects
			anchors,
			null // no manual offsets
		);

		if (OnAtlasChanged != null)
		{
			OnAtlasChanged(this);
		}
	}

	/// <summary>
	/// Scales the normalized anchor by each region's size: a 100×40 region with anchor (0.5, 0.5)
	/// gets (50, 20).
	/// </summary>
	private Vector2[] ScaledAnchorsForBaseAnchor(Rect[] regions, Vector2 anchor)
	{
		var anchors = new Vector2[regions.Length];
		for (int i = 0; i < regions.Length; i++)
		{
			Rect rect = regions[i];
			Vector2 size = new Vector2(rect.width, rect.height);
			anchors[i] = Vector2.Scale(anchor, size);
		}
		return anchors;
	}

	/// <summary>
	/// Rebuilds each sprite's pixels from the collection's first texture, treating uvs[0] and
	/// uvs[3] as opposite corners of its rectangle.
	/// </summary>
	private void TakeApartSpriteCollection(tk2dSpriteCollectionData spriteCollectionData, out string[] names, out Texture2D[] textures)

	{
		int numSprites = spriteCollectionData.spriteDefinitions.Length;
		names = new string[numSprites];
		textures = new Texture2D[numSprites];
		int spriteIndex = 0;
		foreach (tk2dSpriteDefinition definition in spriteCollectionData.spriteDefinitions)
		{
			if (spriteIndex >= numSprites)
			{
				return;
			}
			const int textureIndex = 0;
			Texture2D atlas = spriteCollectionData.textures[textureIndex] as Texture2D;

			Rect rect = Rect.MinMaxRect(
				definition.uvs[0].x * atlas.width,
				definition.uvs[0].y * atlas.height,
				definition.uvs[3].x * atlas.width,
				definition.uvs[3].y * atlas.height
				);
			
			Color[] pixels = atlas.GetPixels((int)rect.xMin, 
			                                 (int)rect.yMin, 
			                                 (int)rect.width, 
			                                 (int)rect.height);

			var texture = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGBA32, false);
			texture.SetPixels(pixels);
			texture.Apply();

			names[spriteIndex] = definition.name;
			textures[spriteIndex] = texture;
			
			spriteIndex++;
		}
	}

	private void MergeSprites(string[] oldNames,
	                          Texture2D[] oldTextures,
	                          System.Collections.Generic.Dictionary<String, Texture2D> newSprites,
	                          out string[] mergedNames,
	                          out Texture2D[] mergedTextures)
	{
		// An old sprite is kept only when the queue holds no sprite of the same name, so a queued
		// texture replaces an existing one.
		for (int i = 0; i < oldNames.Length; i++)
		{
			if (i >= oldNames.Length || i >= oldTextures.Length)
			{
				break;
			}
			string name = oldNames[i];
			if (!newSprites.ContainsKey(name))
			{
				Texture2D texture = oldTextures[i];
				newSprites.Add(name, texture);
			}
		}

		// CreateSpriteCollection pairs names[i] with the region packed from textures[i], so both
		// arrays must line up index by index.
		mergedNames = newSprites.KeysArray();
		mergedTextures = newSprites.ValuesArray();
	}
}
