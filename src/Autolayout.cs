/*
 * Keeps a sprite, label, view frame or draggable view placed and sized inside the nearest ancestor
 * ViewFrame as that frame's local rect changes. Init runs once: it records the element's starting
 * position, size and collider size, then locates the parent frame. Layout compares the last stored
 * parent rect with the current one and passes both to AdjustLayout. AdjustLayout works per axis in
 * parent-centred coordinates: it turns the pivot into a centre, applies the Fixed* width and
 * margin rules, and writes the result back through _position and _size, which route to whichever
 * component the object carries.
 */
using System;
using UnityEngine;

public class Autolayout : BehaviourBase
{
	public bool FixedWidth;
	public bool FixedLeftMargin;
	public bool FixedRightMargin;
	public bool FixedHeight;
	public bool FixedTopMargin;
	public bool FixedBottomMargin;
	public bool DontReposition;
	/// <summary>
	/// Current size relative to _originalSize. Each _size write recomputes it and uses it to scale
	/// the box collider; Init resets it to one.
	/// </summary>
	public Vector2 ResizeRatio = Vector2.one;
	private Vector3 _originalPosition;
	private Vector3 _originalSize;
	private Vector2 _originalColliderSize;
	private int _originalFontSize;
	/// <summary>
	/// Public, so it can be assigned ahead of time; FindParent searches ancestors only while it is
	/// null.
	/// </summary>
	public ViewFrame _parentViewFrame;
	/// <summary>
	/// Parent rect as of the last SetParentRect call; Layout measures change against it.
	/// </summary>
	private Rect _parentRect;
	private tk2dBaseSprite __sprite;
	private Label __label;
	private ViewFrame __viewFrame;
	private DraggableView __draggableView;
	private bool _isInitialized;
	/// <summary>
	/// LayoutUpdated is raised only when a pass actually moved or resized the element, while
	/// LayoutComplete is raised after every pass, changed or not.
	/// </summary>
	public event Action LayoutUpdated;
	public event Action LayoutComplete;
	/// <summary>
	/// The getter reads the first component found, in the order view frame, label, sprite,
	/// draggable view; with none of them it reports one unit on each axis.
	/// </summary>
	private Vector3 _size
	{
		get
		{
			if (this._viewFrame != null)
			{
				return new Vector3(this._viewFrame.Size.x, this._viewFrame.Size.y, 1f);
			}
			if (this._label != null)
			{
				return this._label.maxSize;
			}
			if (this._sprite != null)
			{
				return this._sprite.GetCurrentPixelSize();
			}
			if (this._draggableView != null)
			{
				return new Vector3(this._draggableView.constraintSize.x, this._draggableView.constraintSize.y, 1f);
			}
			return Vector3.one;
		}
		set
		{
			// A zero original dimension cannot be divided by, so that axis keeps its previous
			// ratio. Example: original width 100 and new width 150 give a ratio of 1.5.
			float x = (this._originalSize.x != 0f) ? (value.x / this._originalSize.x) : this.ResizeRatio.x;
			float y = (this._originalSize.y != 0f) ? (value.y / this._originalSize.y) : this.ResizeRatio.y;
			this.ResizeRatio = new Vector2(x, y);
			if (this._viewFrame != null)
			{
				this._viewFrame.Size = new Vector3(value.x, value.y, 1f);
			}
			else if (this._label != null)
			{
				this._label.maxSize = new Vector2(value.x, value.y);
				// Font size is the original font size, captured on the first set, times the
				// vertical ratio, so repeated sets do not compound. For example, size 20 with
				// y = 1.5 becomes 30.
				if (this._originalFontSize == 0)
				{
					this._originalFontSize = this._label.fontSize;
				}
				this._label.fontSize = Mathf.RoundToInt((float)this._originalFontSize * y);
			}
			else if (this._sprite != null)
			{
				this._sprite.SetSizeWithPixelSize(new Vector3(value.x, value.y, this._sprite.scale.z));
			}
			else if (this._draggableView != null)
			{
				this._draggableView.constraintSize = value.ToVector2();
			}
			// The collider is scaled from its recorded size, not its current one, so repeated
			// resizes do not compound; e.g. an original 40x20 at ratio (1.5, 1) becomes 60x20.
			if (this.CachedBoxCollider != null)
			{
				this.CachedBoxCollider.size = Vector2.Scale(this._originalColliderSize, new Vector2(this.ResizeRatio.x, this.ResizeRatio.y));
			}
		}
	}
	private Vector2 _position
	{
		get
		{
			// Unlike _size, this checks the draggable view before the view frame, and the
			// draggable view's constraint centre stands for the position.
			if (this._draggableView != null)
			{
				return this._draggableView.constraintCenter;
			}
			if (this._viewFrame != null)
			{
				return this._viewFrame.Rect.center;
			}
			return this.CachedTransform.localPosition;
		}
		set
		{
			// The content view, the stored constraint centre and the collider offset all move to
			// the same point; the content view keeps its own z.
			if (this._draggableView != null)
			{
				this._draggableView.contentView.CachedTransform.localPosition = new Vector3(value.x, value.y, this._draggableView.contentView.CachedTransform.localPosition.z);
				this._draggableView.constraintCenter = value;
				this._draggableView.CachedBoxCollider.offset = new Vector2(value.x, value.y);
			}
			else if (this._viewFrame != null)
			{
				// The value is a rect centre, as the getter reads it, so the frame's Offset is
				// subtracted before it becomes the transform position.
				this.CachedTransform.localPosition = new Vector3(value.x, value.y, this.CachedTransform.localPosition.z) - this._viewFrame.Offset.ToVector3();
			}
			else
			{
				this.CachedTransform.localPosition = new Vector3(value.x, value.y, this.CachedTransform.localPosition.z);
			}
		}
	}
	/// <summary>
	/// Each lookup calls GetComponent only while no excluding component is cached, so at most one
	/// of sprite, label and view frame is ever held. A draggable view can coexist with a view frame
	/// but not with a sprite or label.
	/// </summary>
	private tk2dBaseSprite _sprite
	{
		get
		{
			if (this.__sprite == null && this.__label == null && this.__viewFrame == null)
			{
				this.__sprite = base.GetComponent<tk2dBaseSprite>();
			}
			return this.__sprite;
		}
	}
	private Label _label
	{
		get
		{
			if (this._sprite == null && this.__label == null && this.__viewFrame == null)
			{
				this.__label = base.GetComponent<Label>();
			}
			return this.__label;
		}
	}
	private ViewFrame _viewFrame
	{
		get
		{
			if (this._sprite == null && this._label == null && this.__viewFrame == null)
			{
				this.__viewFrame = base.GetComponent<ViewFrame>();
			}
			return this.__viewFrame;
		}
	}
	private DraggableView _draggableView
	{
		get
		{
			if (this._sprite == null && this._label == null && this.__draggableView == null)
			{
				this.__draggableView = base.GetComponent<DraggableView>();
			}
			return this.__draggableView;
		}
	}
	public void Start()
	{
		this.Layout();
	}
	private void Init()
	{
		if (this._isInitialized)
		{
			return;
		}
		this._isInitialized = true;
		// Width plus both margins over-constrains the axis, so the right margin is dropped and the
		// left one is kept; the vertical check below drops the bottom margin instead.
		if (this.FixedWidth && this.FixedLeftMargin && this.FixedRightMargin)
		{
			this.FixedRightMargin = false;
		}
		if (this.FixedHeight && this.FixedTopMargin && this.FixedBottomMargin)
		{
			this.FixedBottomMargin = false;
		}
		// These values are captured before FindParent and AdjustForParentsOriginalRect move
		// anything, so RevertPosition and RevertScale restore the state seen when Init first ran.
		this._originalPosition = this._position;
		this._originalSize = this._size;
		if (this.CachedBoxCollider != null)
		{
			this._originalColliderSize = this.CachedBoxCollider.size;
		}
		this.ResizeRatio = Vector2.one;
		this.FindParent();
		this.AdjustForParentsOriginalRect();
	}
	/// <summary>
	/// Writing the original size makes ResizeRatio one wherever the original dimension is non-zero,
	/// which also returns the collider to its recorded size and, for a label, the font to its
	/// captured size.
	/// </summary>
	public void Revert()
	{
		this.RevertPosition();
		this.RevertScale();
	}
	public void RevertPosition()
	{
		this._position = this._originalPosition;
	}
	public void RevertScale()
	{
		this._size = this._originalSize;
	}
	/// <summary>
	/// Init must run first because on the first call it fills _parentRect. The value read after it
	/// is the old rect, and SetParentRect fetches the new one. On the first call both are the same
	/// rect, so AdjustLayout only raises LayoutComplete.
	/// </summary>
	public void Layout()
	{
		this.Init();
		Rect parentRect = this._parentRect;
		this.SetParentRect();
		this.AdjustLayout(parentRect, this._parentRect);
	}
	private void AdjustLayout(Rect oldParentRect, Rect newParentRect)
	{
		if (oldParentRect.width != newParentRect.width || oldParentRect.height != newParentRect.height || oldParentRect.center.x != newParentRect.center.x || oldParentRect.center.y != newParentRect.center.y)
		{
			// These are the parent's growth factors; a zero old dimension leaves a factor at one.
			// Example: old width 200 and new width 300 give 1.5.
			float num = 1f;
			float num2 = 1f;
			if (oldParentRect.width != 0f)
			{
				num = newParentRect.width / oldParentRect.width;
			}
			if (oldParentRect.height != 0f)
			{
				num2 = newParentRect.height / oldParentRect.height;
			}
			Vector2 position = this._position;
			Vector2 vector = this._size;
			float x = position.x;
			float num3 = position.y;
			// Half sizes of the element, the old parent and the new parent. num10 and num11 record
			// how far the parent's centre moved, and that shift is added back at the end.
			float num4 = vector.x / 2f;
			float num5 = vector.y / 2f;
			float num6 = oldParentRect.width / 2f;
			float num7 = oldParentRect.height / 2f;
			float num8 = newParentRect.width / 2f;
			float num9 = newParentRect.height / 2f;
			float num10 = newParentRect.center.x - oldParentRect.center.x;
			float num11 = newParentRect.center.y - oldParentRect.center.y;
			float x2 = x;
			float num12 = num3;
			float x3 = vector.x;
			float y = vector.y;
			if (this._label != null)
			{
				x3 = this._label.maxSize.x;
			}
			// Side anchors put the position on an edge; shifting by half the size turns it into
			// the centre, which every rule below works with.
			if (this.IsLeftPivot())
			{
				x += num4;
			}
			else if (this.IsRightPivot())
			{
				x -= num4;
			}
			if (this.IsBottomPivot())
			{
				num3 += num5;
			}
			else if (this.IsTopPivot())
			{
				num3 -= num5;
			}
			// With a fixed width the size is unchanged. With no fixed margin the centre scales
			// with the parent; otherwise the named margin, measured from the parent edge at minus
			// half its width, is kept. Example: parent 200 to 300, element 50 wide centred at -50,
			// fixed left margin: margin = -50 + 100 - 25 = 25, new centre = -150 + 25 + 25 = -100.
			if (this.FixedWidth)
			{
				if (!this.FixedLeftMargin && !this.FixedRightMargin)
				{
					x2 = x * num;
				}
				else if (this.FixedLeftMargin)
				{
					float num13 = x + num6 - num4;
					x2 = -num8 + num13 + num4;
				}
				else if (this.FixedRightMargin)
				{
					float num14 = num6 - x - num4;
					x2 = num8 - num14 - num4;
				}
			}
			else if (this.FixedLeftMargin && this.FixedRightMargin)
			{
				// With both margins fixed, the width becomes whatever the new parent leaves
				// between them and the centre sits midway. Example: parent 200 to 300, element 100
				// wide at 0: margins 50 and 50, new width 200, centre (50 - 50) / 2 = 0.
				float num15 = x + num6 - num4;
				float num16 = num6 - x - num4;
				x3 = newParentRect.width - (num15 + num16);
				x2 = -0.5f * (num16 - num15);
			}
			else
			{
				// A free width scales by the parent ratio. A fixed margin is kept while the half
				// width grows with it; with no fixed margin, the centre scales instead.
				if (this.FixedLeftMargin)
				{
					float num17 = x + num6 - num4;
					x2 = -num8 + num17 + num4 * num;
				}
				else if (this.FixedRightMargin)
				{
					float num18 = num6 - x - num4;
					x2 = num8 - num18 - num4 * num;
				}
				else
				{
					x2 = x * num;
				}
				x3 *= num;
			}
			// The vertical rules mirror the horizontal ones, with bottom in place of left and top
			// in place of right.
			if (this.FixedHeight)
			{
				if (!this.FixedBottomMargin && !this.FixedTopMargin)
				{
					num12 = num3 * num2;
				}
				else if (this.FixedBottomMargin)
				{
					float num19 = num3 + num7 - num5;
					num12 = -num9 + num19 + num5;
				}
				else if (this.FixedTopMargin)
				{
					float num20 = num7 - num3 - num5;
					num12 = num9 - num20 - num5;
				}
			}
			else if (this.FixedBottomMargin && this.FixedTopMargin)
			{
				float num21 = num3 + num7 - num5;
				float num22 = num7 - num3 - num5;
				y = newParentRect.height - (num21 + num22);
				num12 = -0.5f * (num22 - num21);
			}
			else
			{
				if (this.FixedBottomMargin)
				{
					float num23 = num3 + num7 - num5;
					num12 = -num9 + num23 + num5 * num2;
				}
				else if (this.FixedTopMargin)
				{
					float num24 = num7 - num3 - num5;
					num12 = num9 - num24 - num5 * num2;
				}
				else
				{
					num12 = num3 * num2;
				}
				y *= num2;
			}
			// The new size turns the centre back into a pivot position, and the parent's centre
			// shift is then added. With DontReposition set the position is left alone, but the
			// size below is still written, updating ResizeRatio, the font and the collider.
			if (!this.DontReposition)
			{
				if (this.IsLeftPivot())
				{
					x2 -= x3 / 2f;
				}
				else if (this.IsRightPivot())
				{
					x2 += x3 / 2f;
				}
				if (this.IsBottomPivot())
				{
					num12 -= y / 2f;
				}
				else if (this.IsTopPivot())
				{
					num12 += y / 2f;
				}
				x2 += num10;
				num12 += num11;
				this._position = new Vector2(x2, num12);
			}
			this._size = new Vector3(x3, y, 1f);
			if (this.LayoutUpdated != null)
			{
				this.LayoutUpdated();
			}
		}
		if (this.LayoutComplete != null)
		{
			this.LayoutComplete();
		}
	}
	/// <summary>
	/// The walk starts at this object's parent and stops at the first ancestor carrying a
	/// ViewFrame, so the object's own ViewFrame is never chosen. An already assigned
	/// _parentViewFrame skips the walk.
	/// </summary>
	private void FindParent()
	{
		GameObject gameObject = base.gameObject;
		while (!this.HasParent())
		{
			if (gameObject == null)
			{
				return;
			}
			gameObject = gameObject.transform.parent.gameObject;
			this.SetParent(gameObject);
		}
		this.SetParentRect();
	}
	private void SetParent(GameObject go)
	{
		this._parentViewFrame = go.GetComponent<ViewFrame>();
	}
	private bool HasParent()
	{
		return this._parentViewFrame != null;
	}
	/// <summary>
	/// The parent's original rect serves as the old rect, so a parent resized before this component
	/// initialised is caught up in one pass.
	/// </summary>
	private void AdjustForParentsOriginalRect()
	{
		if (this._parentViewFrame.OriginalRect != this._parentViewFrame.LocalRect)
		{
			this.AdjustLayout(this._parentViewFrame.OriginalRect, this._parentViewFrame.LocalRect);
		}
	}
	private void SetParentRect()
	{
		if (this._parentViewFrame == null)
		{
			Debug.Log("Parent View Frame NOT Found");
		}
		this._parentRect = this._parentViewFrame.LocalRect;
	}
	/// <summary>
	/// Only tiled and sliced sprites have their anchors checked; any other sprite, or an object
	/// with neither sprite nor label, counts as centred. For labels, baseline anchors count as left
	/// or right here and as bottom in IsBottomPivot.
	/// </summary>
	private bool IsLeftPivot()
	{
		if (this._sprite is tk2dTiledSprite)
		{
			tk2dTiledSprite tk2dTiledSprite = this._sprite as tk2dTiledSprite;
			if (tk2dTiledSprite.anchor == tk2dBaseSprite.Anchor.MiddleLeft || tk2dTiledSprite.anchor == tk2dBaseSprite.Anchor.UpperLeft || tk2dTiledSprite.anchor == tk2dBaseSprite.Anchor.LowerLeft)
			{
				return true;
			}
		}
		else if (this._sprite is tk2dSlicedSprite)
		{
			tk2dSlicedSprite tk2dSlicedSprite = this._sprite as tk2dSlicedSprite;
			if (tk2dSlicedSprite.anchor == tk2dBaseSprite.Anchor.MiddleLeft || tk2dSlicedSprite.anchor == tk2dBaseSprite.Anchor.UpperLeft || tk2dSlicedSprite.anchor == tk2dBaseSprite.Anchor.LowerLeft)
			{
				return true;
			}
		}
		else if (this._label != null)
		{
			if (this._label.anchor == DynamicTextAnchor.UpperLeft || this._label.anchor == DynamicTextAnchor.MiddleLeft || this._label.anchor == DynamicTextAnchor.LowerLeft || this._label.anchor == DynamicTextAnchor.BaselineLeft)
			{
				return true;
			}
		}
		return false;
	}
	private bool IsRightPivot()
	{
		if (this._sprite is tk2dTiledSprite)
		{
			tk2dTiledSprite tk2dTiledSprite = this._sprite as tk2dTiledSprite;
			if (tk2dTiledSprite.anchor == tk2dBaseSprite.Anchor.MiddleRight || tk2dTiledSprite.anchor == tk2dBaseSprite.Anchor.UpperRight || tk2dTiledSprite.anchor == tk2dBaseSprite.Anchor.LowerRight)
			{
				return true;
			}
		}
		else if (this._sprite is tk2dSlicedSprite)
		{
			tk2dSlicedSprite tk2dSlicedSprite = this._sprite as tk2dSlicedSprite;
			if (tk2dSlicedSprite.anchor == tk2dBaseSprite.Anchor.MiddleRight || tk2dSlicedSprite.anchor == tk2dBaseSprite.Anchor.UpperRight || tk2dSlicedSprite.anchor == tk2dBaseSprite.Anchor.LowerRight)
			{
				return true;
			}
		}
		else if (this._label != null)
		{
			if (this._label.anchor == DynamicTextAnchor.UpperRight || this._label.anchor == DynamicTextAnchor.MiddleRight || this._label.anchor == DynamicTextAnchor.LowerRight || this._label.anchor == DynamicTextAnchor.BaselineRight)
			{
				return true;
			}
		}
		return false;
	}
	private bool IsTopPivot()
	{
		if (this._sprite is tk2dTiledSprite)
		{
			tk2dTiledSprite tk2dTiledSprite = this._sprite as tk2dTiledSprite;
			if (tk2dTiledSprite.anchor == tk2dBaseSprite.Anchor.UpperCenter || tk2dTiledSprite.anchor == tk2dBaseSprite.Anchor.UpperRight || tk2dTiledSprite.anchor == tk2dBaseSprite.Anchor.UpperLeft)
			{
				return true;
			}
		}
		else if (this._sprite is tk2dSlicedSprite)
		{
			tk2dSlicedSprite tk2dSlicedSprite = this._sprite as tk2dSlicedSprite;
			if (tk2dSlicedSprite.anchor == tk2dBaseSprite.Anchor.UpperCenter || tk2dSlicedSprite.anchor == tk2dBaseSprite.Anchor.UpperRight || tk2dSlicedSprite.anchor == tk2dBaseSprite.Anchor.UpperLeft)
			{
				return true;
			}
		}
		else if (this._label != null)
		{
			if (this._label.anchor == DynamicTextAnchor.UpperLeft || this._label.anchor == DynamicTextAnchor.UpperCenter || this._label.anchor == DynamicTextAnchor.UpperRight)
			{
				return true;
			}
		}
		return false;
	}
	private bool IsBottomPivot()
	{
		if (this._sprite is tk2dTiledSprite)
		{
			tk2dTiledSprite tk2dTiledSprite = this._sprite as tk2dTiledSprite;
			if (tk2dTiledSprite.anchor == tk2dBaseSprite.Anchor.LowerCenter || tk2dTiledSprite.anchor == tk2dBaseSprite.Anchor.LowerRight || tk2dTiledSprite.anchor == tk2dBaseSprite.Anchor.LowerLeft)
			{
				return true;
			}
		}
		else if (this._sprite is tk2dSlicedSprite)
		{
			tk2dSlicedSprite tk2dSlicedSprite = this._sprite as tk2dSlicedSprite;
			if (tk2dSlicedSprite.anchor == tk2dBaseSprite.Anchor.LowerCenter || tk2dSlicedSprite.anchor == tk2dBaseSprite.Anchor.LowerRight || tk2dSlicedSprite.anchor == tk2dBaseSprite.Anchor.LowerLeft)
			{
				return true;
			}
		}
		else if (this._label != null)
		{
			if (this._label.anchor == DynamicTextAnchor.LowerLeft || this._label.anchor == DynamicTextAnchor.LowerCenter || this._label.anchor == DynamicTextAnchor.LowerRight || this._label.anchor == DynamicTextAnchor.BaselineLeft || this._label.anchor == DynamicTextAnchor.BaselineCenter || this._label.anchor == DynamicTextAnchor.BaselineRight)
			{
				return true;
			}
		}
		return false;
	}
}
