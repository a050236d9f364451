/*
 * Keeps shared sprite collections and fonts on a static instance that is set in Awake. It then has
 * the DPIFontPicker of each UIFont listed in ComponentList choose a font.
 * SetSpriteToAvatarPlaceholder reads Instance, so Awake must run first.
 */
using UnityEngine;
using System.Collections.Generic;

public class Atlases : MonoBehaviour {

	public DynamicAtlas FacebookFaces;
    public tk2dSpriteCollection Atlas1;

    public UIFont Futura36;
    public UIFont GillSans37Bold;
    public UIFont HelveticaNeue12;
    public UIFont HelveticaNeue14;
    public UIFont HelveticaNeue14Bold;
    public UIFont HelveticaNeue16;
    public UIFont HelveticaNeue17BoldItalic;
    public UIFont HelveticaNeue20Bold;

    public List<Component> ComponentList;

    public static Atlases Instance;

    public void Awake()
    {
        Instance = this;
        SetAtlasFromDPI();
    }

    public void SetSpriteToAvatarPlaceholder(tk2dBaseSprite sprite)
    {
        sprite.Collection = Atlases.Instance.Atlas1.spriteCollection;
        sprite.spriteName = "cell-avatar";
    }

    private void SetAtlasFromDPI()
    {
        foreach (var component in ComponentList)
        {
            if (component is UIFont)
            {
                // Each UIFont entry needs a DPIFontPicker on the same GameObject, because the
                // lookup result is used without a null check.
                component.GetComponent<DPIFontPicker>().PickFont();
            }
        }
    }
}
