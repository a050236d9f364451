// Stand-in for 2D Toolkit's sprites and sprite collections: sprites hold colour, scale, sprite name, dimensions and collection; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class tk2dSystem
{
    /// <summary>The art set in use ("1x" or "2x").</summary>
    public static string CurrentPlatform = "";
}

/// <summary>Render units per texture pixel of a collection.</summary>
public class tk2dSpriteCollectionSize
{
    internal float unitsPerPixel = 1f;
    public static tk2dSpriteCollectionSize Explicit(float orthoSize, float targetHeight) { return new tk2dSpriteCollectionSize { unitsPerPixel = 2f * orthoSize / targetHeight }; }
    public static tk2dSpriteCollectionSize PixelsPerMeter(float pixelsPerMeter) { return new tk2dSpriteCollectionSize { unitsPerPixel = 1f / pixelsPerMeter }; }
}

[Serializable]
public class tk2dSpriteDefinition
{
    static readonly Material blankMaterial = new Material((Shader)null);
    public string name = "";
    public Vector3[] boundsData = { Vector3.zero, Vector3.zero };          // centre, size (render units)
    public Vector3[] untrimmedBoundsData = { Vector3.zero, Vector3.zero };
    public Vector2 texelSize = Vector2.one;                                // render units per pixel
    public Vector2[] uvs = new Vector2[4];                                 // bottom-left, bottom-right, top-left, top-right
    public Material materialInst = blankMaterial;

    /// <summary>A sprite cut from region (pixels, top-left origin) of a texture, anchored at anchor (pixels from the region's top-left).</summary>
    internal static tk2dSpriteDefinition Make(string name, Rect region, Vector2 anchor, Vector2 textureSize, float unitsPerPixel)
    {
        var center = new Vector3((region.width / 2f - anchor.x) * unitsPerPixel, (anchor.y - region.height / 2f) * unitsPerPixel, 0f);
        var size = new Vector3(region.width * unitsPerPixel, region.height * unitsPerPixel, 0f);
        float u0 = region.x / textureSize.x, u1 = region.xMax / textureSize.x;
        float v0 = 1f - region.yMax / textureSize.y, v1 = 1f - region.y / textureSize.y;
        return new tk2dSpriteDefinition
        {
            name = name,
            boundsData = new[] { center, size },
            untrimmedBoundsData = new[] { center, size },
            texelSize = new Vector2(unitsPerPixel, unitsPerPixel),
            uvs = new[] { new Vector2(u0, v0), new Vector2(u1, v0), new Vector2(u0, v1), new Vector2(u1, v1) },
        };
    }

    /// <summary>Missing art: a blank 64x64 pixel sprite centred on its anchor.</summary>
    internal static tk2dSpriteDefinition Blank(string name)
    {
        return Make(name, new Rect(0, 0, 64, 64), new Vector2(32, 32), new Vector2(64, 64), 1f);
    }
}

/// <summary>
/// The sprites of an atlas. A collection without textures is missing art: every name asked of it
/// gets a blank definition.
/// </summary>
public class tk2dSpriteCollectionData : MonoBehaviour
{
    static tk2dSpriteCollectionData blank;
    public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
    public Texture[] textures = new Texture[0];
    public tk2dSpriteCollectionData inst { get { return this; } }

    /// <summary>What a sprite without a collection draws from.</summary>
    internal static tk2dSpriteCollectionData Blank
    {
        get
        {
            if (blank == null)
            {
                var go = new GameObject("tk2dBlankCollection");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                blank = go.AddComponent<tk2dSpriteCollectionData>();
            }
            return blank;
        }
    }

    internal int GetSpriteIdByName(string name)
    {
        for (int i = 0; i < spriteDefinitions.Length; i++)
            if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name) return i;
        if (textures.Length > 0) return -1;
        var defs = new List<tk2dSpriteDefinition>(spriteDefinitions) { tk2dSpriteDefinition.Blank(name) };
        spriteDefinitions = defs.ToArray();
        return spriteDefinitions.Length - 1;
    }
}

/// <summary>The editor-side collection object; only its built data is used.</summary>
public class tk2dSpriteCollection : MonoBehaviour
{
    public tk2dSpriteCollectionData spriteCollection;
}

namespace tk2dRuntime
{
    public static class SpriteCollectionGenerator
    {
        /// <summary>Adds a collection of the named regions (pixels, top-left origin) of texture to parentObject, or to a new object.</summary>
        public static tk2dSpriteCollectionData CreateFromTexture(GameObject parentObject, Texture texture, tk2dSpriteCollectionSize size, Vector2 textureDimensions,
            string[] names, Rect[] regions, Rect[] trimRects, Vector2[] anchors, bool[] rotated)
        {
            GameObject go = parentObject != null ? parentObject : new GameObject("SpriteCollection");
            var data = go.AddComponent<tk2dSpriteCollectionData>();
            data.textures = new[] { texture };
            data.spriteDefinitions = new tk2dSpriteDefinition[names.Length];
            for (int i = 0; i < names.Length; i++)
                data.spriteDefinitions[i] = tk2dSpriteDefinition.Make(names[i], regions[i], anchors[i], textureDimensions, size.unitsPerPixel);
            return data;
        }
    }
}

/// <summary>
/// A sprite. Its collection is kept only at run time (a prefab's art is not here); the sprite's
/// name, colour and scale are serialized so they survive Instantiate.
/// </summary>
public class tk2dBaseSprite : MonoBehaviour
{
    public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleRight, UpperLeft, UpperCenter, UpperRight }

    tk2dSpriteCollectionData collection;
    [SerializeField] string _spriteName = "";
    [SerializeField] Color _color = Color.white;
    [SerializeField] Vector3 _scale = Vector3.one;

    public tk2dSpriteCollectionData Collection { get { return collection; } set { collection = value; } }
    protected tk2dSpriteCollectionData collectionInst { get { return collection != null ? collection.inst : tk2dSpriteCollectionData.Blank; } }
    public int spriteId { get { return collectionInst.GetSpriteIdByName(_spriteName); } }
    public string spriteName { get { return _spriteName; } set { SetSprite(value); } }
    public Color color { get { return _color; } set { _color = value; } }
    public float alpha { get { return _color.a; } set { _color.a = value; } }
    public Vector3 scale { get { return _scale; } set { _scale = value; } }

    public tk2dSpriteDefinition CurrentSprite
    {
        get
        {
            int id = spriteId;
            tk2dSpriteDefinition[] defs = collectionInst.spriteDefinitions;
            return id >= 0 && id < defs.Length && defs[id] != null ? defs[id] : tk2dSpriteDefinition.Blank(_spriteName);
        }
    }

    public void SetSprite(string name)
    {
        if (collectionInst.GetSpriteIdByName(name ?? "") < 0) { Debug.LogError("tk2d: no sprite named " + name + " in " + collectionInst.name); return; }
        _spriteName = name ?? "";
    }
    public void SetSprite(tk2dSpriteCollectionData newCollection, string name)
    {
        collection = newCollection;
        SetSprite(name);
    }

    /// <summary>Local bounds of the current sprite at the sprite's scale.</summary>
    public Bounds GetBounds()
    {
        tk2dSpriteDefinition def = CurrentSprite;
        Vector3 size = Vector3.Scale(def.boundsData[1], _scale);
        return new Bounds(Vector3.Scale(def.boundsData[0], _scale), new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)));
    }

    public void OnDestroy() { }
}

public class tk2dSprite : tk2dBaseSprite
{
    /// <summary>A new object with a sprite of region (pixels) of texture, in a collection of its own.</summary>
    public static GameObject CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
    {
        var collectionObject = new GameObject("SpriteFromTexture");
        tk2dSpriteCollectionData data = tk2dRuntime.SpriteCollectionGenerator.CreateFromTexture(collectionObject, texture, size,
            new Vector2(texture.width, texture.height), new[] { "Unnamed" }, new[] { region }, null, new[] { anchor }, null);
        var go = new GameObject("Sprite");
        go.AddComponent<tk2dSprite>().SetSprite(data, "Unnamed");
        return go;
    }
}

/// <summary>A nine-sliced sprite stretched to dimensions (pixels).</summary>
public class tk2dSlicedSprite : tk2dBaseSprite
{
    [SerializeField] Vector2 _dimensions = new Vector2(50, 50);
    public Anchor anchor;
    public float borderLeft, borderRight;
    public Vector2 dimensions { get { return _dimensions; } set { _dimensions = value; } }
}

/// <summary>A sprite tiled over dimensions (pixels).</summary>
public class tk2dTiledSprite : tk2dBaseSprite
{
    [SerializeField] Vector2 _dimensions = new Vector2(50, 50);
    public Anchor anchor;
    public Vector2 dimensions { get { return _dimensions; } set { _dimensions = value; } }
}

/// <summary>Plays sprite animation clips; no clips exist here, so there is nothing to step.</summary>
public class tk2dSpriteAnimator : MonoBehaviour
{
    public virtual void LateUpdate() { UpdateAnimation(Time.deltaTime); }
    public void UpdateAnimation(float deltaTime) { }
}
