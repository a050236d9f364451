using UnityEngine;

public static class RectExtensions
{
	public static Rect FromCenterAndSize(Vector2 center, Vector2 size)
	{
		return new Rect(center - size / 2f, size);
	}

	/// <summary>
	/// Scales x and width by w, and y and height by h, e.g. a normalized rect to pixels.
	/// </summary>
	public static Rect Product(this Rect rect, float w, float h)
	{
		return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
	}
}
