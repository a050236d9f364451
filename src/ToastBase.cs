using UnityEngine;

/// <summary>
/// Shared look for pop-up messages: label, background sized to the text, alpha and scale.
/// </summary>
public class ToastBase : BehaviourBase 
{
	public Label label;
	public tk2dSlicedSprite backgroundSprite;
	public float animationTime = 0.1f;
	public Vector2 padding = new Vector2(30, 24);
	private float _scale = 1;
	
	public float Alpha
	{
		get { return label.Alpha; }
		set 
		{
			label.Alpha = value;
			backgroundSprite.alpha = value;
		}
	}
	
	public float Scale
	{
		get { return _scale; }
		set
		{
			_scale = value;
			CachedTransform.localScale = new Vector3(_scale, _scale, 1);
		}
	}
	
	public virtual void Awake()
	{
		CachedGameObject.SetActive(false);
		// Every press anywhere reaches OnAnyTap, so by default any tap dismisses.
		tk2dUIManager.Instance.OnAnyPress += OnAnyTap;
	}
	
	public void Show(string message)
	{
		Show(new ToastItem(message));
	}

	public void Show(string message, Vector3 position)
	{
		Show(new ToastItem(message, position));
	}

	public void Show(string message, ToastItem.Placement placement)
	{
		Show(new ToastItem(message, placement));
	}
	
	public virtual void Show(ToastItem item)
	{
	}
	
	protected virtual void PrepareForDisplay(ToastItem item)
	{
		SetBackgroundForLabelWithPadding();
	}
	
	/// <summary>
	/// Background fits the predicted text size plus padding; a 100x20 label with default padding
	/// gives 130x44.
	/// </summary>
	protected void SetBackgroundForLabelWithPadding()
	{
		var size = label.PredictSize(label.text);
		var width = size.x + padding.x;
		var height = size.y + padding.y;
		
		backgroundSprite.dimensions = new Vector3(width, height);
	}
	
	protected virtual void PositionToast(ToastItem item)
	{
		// Only y comes from the item, so x and z keep whatever the toast already had.
		CachedTransform.localPosition = new Vector3(CachedTransform.localPosition.x, item.Position.y, CachedTransform.localPosition.z);
	}
	
	protected virtual void OnAnyTap()
	{
		Dismiss();
	}
	
	public virtual void Dismiss()
	{
	}
}
