/// <summary>
/// Converts tk2d sprite sizes between pixel units and the sprite's scale or dimensions. Pixel
/// measures come from the untrimmed bounds size, untrimmedBoundsData[1], divided by texelSize.
/// GetSourcePixelSize gives the unscaled source size, and GetCurrentPixelSize folds in scale, plus
/// dimensions for sliced and tiled sprites. SetSizeWithPixelSize goes the other way, writing scale
/// for plain sprites and dimensions for sliced or tiled ones.
/// </summary>
public static class tk2dBaseSpriteExtension
{
    public static void SetSizeWithPixelSize(this tk2dBaseSprite sprite, UnityEngine.Vector3 pixelSize)
    {
        var currentSprite = sprite.CurrentSprite;
        var expectedRenderSize = new UnityEngine.Vector2(currentSprite.texelSize.x * pixelSize.x, currentSprite.texelSize.y * pixelSize.y);
        var currentSize = UnityEngine.Vector3.zero;
        var sprite2d = sprite as tk2dSprite;
        var slicedSprite = sprite as tk2dSlicedSprite;
        var tiledSprite = sprite as tk2dTiledSprite;
        // A sprite that matches none of the three types is left unchanged.
        if (sprite2d != null)
        {
            currentSize = sprite2d.CurrentSprite.untrimmedBoundsData[1];
            // The wanted world size divided by the untrimmed size gives the scale. For example,
            // texel 0.01 with 200 pixels and bounds 1 gives a scale of 2. pixelSize.z is copied
            // straight into the z scale.
            UnityEngine.Vector3 newScale = new UnityEngine.Vector3(expectedRenderSize.x / currentSize.x, expectedRenderSize.y / currentSize.y, pixelSize.z);
            sprite.scale = newScale;            
        }
        else if (slicedSprite != null)
        {                        
            // Sliced and tiled sprites take the pixel size as their dimensions, and their scale is
            // left untouched.
            slicedSprite.dimensions = new UnityEngine.Vector2(pixelSize.x, pixelSize.y);
        }
        else if (tiledSprite != null)
        {
            tiledSprite.dimensions = new UnityEngine.Vector2(pixelSize.x, pixelSize.y);
        }
    }

    public static UnityEngine.Vector3 GetSourcePixelSize(this tk2dBaseSprite sprite)
    {
        var currentSprite = sprite.CurrentSprite;
        var currentSourceSize = currentSprite.untrimmedBoundsData[1];
        // The z component is always 1.
        return new UnityEngine.Vector3(currentSourceSize.x / currentSprite.texelSize.x, currentSourceSize.y / currentSprite.texelSize.y, 1);
    }

    public static UnityEngine.Vector3 GetCurrentPixelSize(this tk2dBaseSprite sprite)
    {
        var currentSprite = sprite.CurrentSprite;
        var currentSourceSize = currentSprite.untrimmedBoundsData[1];
        float xSize = 0;
        float ySize = 0;
       
        var slicedSprite = sprite as tk2dSlicedSprite;
        var tiledSprite = sprite as tk2dTiledSprite;
        if (slicedSprite != null)
        {
            xSize = slicedSprite.scale.x * slicedSprite.dimensions.x;
            ySize = slicedSprite.scale.y * slicedSprite.dimensions.y;
        }
        else if (tiledSprite != null)
        {
            xSize = tiledSprite.scale.x * tiledSprite.dimensions.x;
            ySize = tiledSprite.scale.y * tiledSprite.dimensions.y;
        }
        else
        {
            // For plain sprites, scale times the source pixel size is used, which equals
            // GetSourcePixelSize when the scale is 1.
            xSize = sprite.scale.x * currentSourceSize.x / currentSprite.texelSize.x;
            ySize = sprite.scale.y * currentSourceSize.y / currentSprite.texelSize.y;
        }

        return new UnityEngine.Vector3(xSize, ySize, 1);
    }

    /// <summary>
    /// The sliced sprite's left border (a fraction of the sprite) in source pixels, the unit of
    /// its dimensions.
    /// </summary>
    public static float BorderLeftInPixels(this tk2dSlicedSprite sprite)
    {
        // For example, a border of 0.25 on a source 64 pixels wide gives 16.
        return sprite.borderLeft * sprite.GetSourcePixelSize().x;
    }

    public static float BorderRightInPixels(this tk2dSlicedSprite sprite)
    {
        // The right border uses the same conversion, based on the unscaled source width.
        return sprite.borderRight * sprite.GetSourcePixelSize().x;
    }
}
