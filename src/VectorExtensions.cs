using UnityEngine;

public static class VectorExtensions
{
	/// <summary>
	/// Drops z.
	/// </summary>
	public static Vector2 ToVector2(this Vector3 v)
	{
		return new Vector2(v.x, v.y);
	}

	/// <summary>
	/// z is 0.
	/// </summary>
	public static Vector3 ToVector3(this Vector2 v)
	{
		return new Vector3(v.x, v.y, 0f);
	}
}
