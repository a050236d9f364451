/*
 * Converts pixel measures to points and back at 160 points per inch of screen. Each conversion
 * scales every vector component, or every rect field, by one of two ratios.
 */
using UnityEngine;

public static class PointsConverter
{
	// Represents the size of one point element in DPI
	private static float PointDPI = 160.0f;
	
	/// <summary>
	/// Each ratio is computed from Screen.dpi on first read and cached, with -1 marking "not yet
	/// computed". At 320 dpi, pixels-to-points is 0.5 and points-to-pixels is 2.
	/// </summary>
	private static float _pixelsToPointsRatio = -1.0f;
	public static float PixelsToPointsRatio
	{
		get
		{
			if (_pixelsToPointsRatio < 0.0f)
			{
				float deviceDPI = Screen.dpi;
				// A dpi outside the open range 50 to 750, including 0 when the platform reports
				// none, falls back to a ratio of 1.
				if ((Screen.dpi > 50.0f) && (Screen.dpi < 750.0f))
				{
					_pixelsToPointsRatio = PointDPI / deviceDPI;
				}
				else
				{
					_pixelsToPointsRatio = 1.0f;
				}
			}
			return _pixelsToPointsRatio;
		}
	}
	
	private static float _pointsToPixelsRatio = -1.0f;
	public static float PointsToPixelsRatio
	{
		get
		{
			if (_pointsToPixelsRatio < 0.0f)
			{
				float deviceDPI = Screen.dpi;
				// This direction falls back to 1 only for a dpi of 0 or below, so it accepts
				// values that the pixels-to-points ratio rejects.
				if (Screen.dpi > 0.0f)
				{
					_pointsToPixelsRatio = deviceDPI / PointDPI;
				}
				else
				{
					_pointsToPixelsRatio = 1.0f;
				}
			}
			return _pointsToPixelsRatio;			
		}
	}
	
	public static float PixelsToPoints(float pixels)
	{
		return (pixels * PixelsToPointsRatio);
	}
	
	public static float PointsToPixels(float points)
	{
		return (points * PointsToPixelsRatio);
	}	
	
	public static Vector2 PixelsToPoints(Vector2 pixelsVector)
	{
		return (pixelsVector * PixelsToPointsRatio);
	}
	
	public static Vector2 PointsToPixels(Vector2 pointsVector)
	{
		return (pointsVector * PointsToPixelsRatio);
	}
	
	public static Vector3 PixelsToPoints(Vector3 pixelsVector)
	{
		return (pixelsVector * PixelsToPointsRatio);
	}
	
	public static Vector3 PointsToPixels(Vector3 pointsVector)
	{
		return (pointsVector * PointsToPixelsRatio);
	}

	public static Vector4 PixelsToPoints(Vector4 pixelsVector)
	{
		return (pixelsVector * PixelsToPointsRatio);
	}
	
	public static Vector4 PointsToPixels(Vector4 pointsVector)
	{
		return (pointsVector * PointsToPixelsRatio);
	}

	public static Rect PixelsToPoints(Rect pixelsRect)
	{
		return new Rect(pixelsRect.x * PixelsToPointsRatio, pixelsRect.y * PixelsToPointsRatio, pixelsRect.width * PixelsToPointsRatio, pixelsRect.height * PixelsToPointsRatio);
	}

	public static Rect PointsToPixels(Rect pointsRect)
	{
		return new Rect(pointsRect.x * PointsToPixelsRatio, pointsRect.y * PointsToPixelsRatio, pointsRect.width * PointsToPixelsRatio, pointsRect.height * PointsToPixelsRatio);
	}
}
