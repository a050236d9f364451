using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Highlights list stays null until the first one is added.
/// </summary>
public class ToastTipItem : ToastItem
{
	public List<ToastTipHighlight> highlights;

	public ToastTipItem(string aMessage) : base(aMessage)
	{
	}
	
	public ToastTipItem(string aMessage, Vector3 aPosition) : base(aMessage, aPosition)
	{
	}
	
	public ToastTipItem(string aMessage, ToastItem.Placement aPlacement) : base(aMessage, aPlacement)
	{
	}

	public void AddHighlight(Transform parent, Vector2 dimensions)
	{
		AddHighlight(new ToastTipHighlight(parent, dimensions, Vector3.zero));
	}
	
	public void AddHighlight(Transform parent, Vector2 dimensions, Vector3 offset)
	{
		AddHighlight(new ToastTipHighlight(parent, dimensions, offset));
	}
	
	public void AddHighlight(ToastTipHighlight highlight)
	{
		if (highlights == null)
		{
			highlights = new List<ToastTipHighlight>();
		}
		
		highlights.Add(highlight);
	}
}
