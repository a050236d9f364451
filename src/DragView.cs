/*
 * Forwards press, drag and scroll messages from this collider to the assigned DraggableView,
 * ignoring them while disabled or unassigned.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class DragView : BehaviourBase 
{
	public DraggableView DraggableView;
	
	private void OnPress(bool pressed)
	{
		if (enabled && DraggableView != null)
		{
			if (pressed) DraggableView.OnDown(); else DraggableView.OnRelease();
		}
	}
	
	private void OnDrag(Vector2 delta)
	{
		if (enabled && DraggableView != null)
		{
			// The drag delta is not passed on.
			DraggableView.OnDrag();
		}
	}
	
	private void OnScroll(float delta)
	{
		if (enabled && DraggableView != null)
		{
			DraggableView.OnScroll(delta);
		}
	}
}
