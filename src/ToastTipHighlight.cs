using UnityEngine;

/// <summary>
/// Where a highlight goes: parent, sprite size, and offset in the parent's local space.
/// </summary>
public class ToastTipHighlight
{
	public Transform parent;
	public Vector2 dimensions;
	public Vector3 offset;
	
	public ToastTipHighlight(Transform aParent, Vector2 aDimensions, Vector3 anOffset)
	{
		parent = aParent;
		dimensions = aDimensions;
		offset = anOffset;
	}
}
