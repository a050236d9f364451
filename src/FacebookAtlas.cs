/*
 * Publishes the last awakened component as static Instance until it is destroyed, and points
 * sprites at PlaceholderAtlas's "cell-avatar" sprite as their placeholder.
 */
using UnityEngine;

public class FacebookAtlas : MonoBehaviour {
	public DynamicAtlas FacebookFaces;
	public tk2dSpriteCollectionData PlaceholderAtlas;

	public static FacebookAtlas Instance;

	public void Awake()
	{
		Instance = this;
	}

	public void OnDestroy()
	{
		Instance = null;
	}

	public void SetSpritePlaceholder(DynamicAtlasSprite sprite) {
		sprite.placeholderCollection = PlaceholderAtlas;
		sprite.placeholderSpriteName = "cell-avatar";
	}
}
