/*
 * Drives a horizontal fill bar. Once the autolayout has finished, the bar's full pixel size is
 * recorded, and later fill values scale the bar's width against that size. Until that size is
 * recorded, Reset and SetPercentageComplete do nothing.
 */
using UnityEngine;

public class BlitzTimerBar : BehaviourBase
{
	public tk2dSlicedSprite bar;
	public tk2dSlicedSprite background;
	public tk2dSlicedSprite outline;
	public Autolayout barAutolayout;

	private float _fillAmount;
	private float _alpha;
	private float _hintAlpha;
	private float _warningAlpha;
	private Vector3 _newSize;

	private Vector3 _startSize = Vector3.zero;

	public float FillAmount
	{
		get { return _fillAmount; }
		set 
		{ 
			_fillAmount = value;
			SetPercentageComplete(_fillAmount);
		}
	}

	public float Alpha
	{
		get { return _alpha; }
		set 
		{ 
			_alpha = value;
			background.alpha = _alpha;
			outline.alpha = _alpha;
		}
	}

	public float HintAlpha
	{
		get { return _hintAlpha; }
		set 
		{ 
			_hintAlpha = value;
            bar.alpha = _hintAlpha;
		}
	}

	public float WarningAlpha
	{
		get { return _warningAlpha; }
		set 
		{ 
			_warningAlpha = value;
            bar.alpha = _warningAlpha;
		}
	}

	void Start()
	{
		if(barAutolayout == null) {
			return;
		}
		// The handler unsubscribes itself, so only the first layout pass sets the full size.
		barAutolayout.LayoutComplete += GetMaxSize;
		barAutolayout.Layout();
	}

	void GetMaxSize()
    {
		_startSize = bar.GetCurrentPixelSize();
        barAutolayout.LayoutComplete -= GetMaxSize;
    }

	public void Reset()
	{
		if(_startSize == Vector3.zero) {
			return;
		}
		bar.alpha = 1.0f;
		background.alpha = 1.0f;
		outline.alpha = 1.0f;
		bar.SetSizeWithPixelSize(_startSize);
	}

	public void SetPercentageComplete(float percent) 
	{
		if(_startSize == Vector3.zero) {
			return;
		}
		
		// Only the width scales. For example, a 200-pixel start width at 0.25 gives a 50-pixel
		// bar, with height and depth unchanged. The value is not clamped.
		float setX = _startSize.x * percent;
		_newSize = new Vector3(setX, _startSize.y, _startSize.z);
		bar.SetSizeWithPixelSize(_newSize);
	}
}
