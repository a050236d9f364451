/*
 * Sizes an orthographic camera to a point-based screen whose width is clamped to 320–500 points,
 * and picks "1x" or "2x" sprites from DPI and that width. Awake does both and publishes the static
 * instance; on web a coroutine repeats this every half second and raises DidResize on change,
 * otherwise Update rescales the camera against the height saved at the last calculation.
 */
using System;
using System.Collections;
using UnityEngine;

public class ScreenManager : MonoBehaviour
{
	public static ScreenManager instance;

	public event Action DidResize;

	public float DPIThreshold = 200f;

	public Vector2 screenSize = baseScreenSize;

	public static Vector2 baseScreenSize = new Vector2(320, 480);
	private Vector3 _rawScreenSize;
	private Camera _camera;
	private float _baseOrthographicSize = 1.0f;
	private bool _isLargeFormat = false;

	public void Awake()
	{
		instance = this;

		_camera = GetComponent<Camera>();

		CalculateScreenSize();
		SetSpriteResolution();

	}

	public void Start()
	{
		if (Global.Platform == Platform.Web)
		{
			StartCoroutine(ResizeRoutineForWeb());
		}
	}

	public void OnDestroy()
	{
		instance = null;
	}

	private IEnumerator ResizeRoutineForWeb()
	{
		while (true)
		{
			Vector2 prevSize = screenSize;
			CalculateScreenSize();
			SetSpriteResolution();
			if (prevSize != screenSize && DidResize != null)
			{
				DidResize();
			}
			yield return new WaitForSeconds(.5f);
		}
	}

	public void Update()
	{
		if (Global.Platform != Platform.Web)
		{
			CompensateForAndroidKeyboard();
		}
	}

	private void SetSpriteResolution()
	{
		float density = Screen.dpi;

		// Out-of-range DPI readings and screens wider than 500 points use 2x; _isLargeFormat is
		// only ever set true here.
		if (density < 50f || density > 750 || _isLargeFormat)
		{
			tk2dSystem.CurrentPlatform = "2x";
		}
		else if (density > DPIThreshold)
		{
			tk2dSystem.CurrentPlatform = "2x";
		}
		else
		{
			tk2dSystem.CurrentPlatform = "1x";
		}
	}

	private void CalculateScreenSize()
	{
		//set orthographic size based on point to pixel ratio 
		float y = Mathf.Max(Screen.height, 2);
		y *= PointsConverter.PixelsToPointsRatio;

		float x = y * (Screen.width / (float)Screen.height);
		// If the ratio were 0.5, a 640×1136 screen gives y = 568 and x = 320, in range; a wider
		// result clamps x and recomputes y from the aspect ratio.
		if (x < 320f)
		{
			x = 320f;
			y = x * (Screen.height / (float)Screen.width);
		}
		else if (x > 500)
		{
			_isLargeFormat = true;
			x = 500;
			y = x * (Screen.height / (float)Screen.width);
		}

		screenSize = new Vector2(x, y);

		_camera.orthographicSize = y / 2f;
		_rawScreenSize = new Vector2(Screen.width, Screen.height);

		_baseOrthographicSize = _camera.orthographicSize;
	}

	private void CompensateForAndroidKeyboard()
	{
		// Scales the saved size by how much Screen.height changed, then shifts the camera by the
		// difference so the view's top edge stays put.
		var newSize = (Screen.height * _baseOrthographicSize) / _rawScreenSize.y;
		float orthographicSize = _camera.orthographicSize;

		// Don't update zoom amount unless we are adjusting for Android Keyboard 
		if (newSize != orthographicSize)
		{
			if (newSize < orthographicSize)
			{
				_camera.transform.localPosition += new Vector3(0, orthographicSize - newSize, 0);
			}
			else if (newSize > orthographicSize)
			{
				_camera.transform.localPosition -= new Vector3(0, newSize - orthographicSize, 0);
			}
			_camera.orthographicSize = newSize;
		}
	}
}
