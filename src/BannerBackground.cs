/*
 * Holds an inspector-assigned tiled sprite; its Start method does nothing.
 */
using UnityEngine;

public class BannerBackground : BehaviourBase
{
    public tk2dTiledSprite TiledSprite;

    public void Start()
    {
    }
}
