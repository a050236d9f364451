/*
 * Wraps the renderer's material so radial clipping shader parameters can be read and written as
 * typed properties, fetching the material once on first access and reusing it afterwards. Booleans
 * are stored as 1 or 0 floats, and FillAmount converts a 0-to-1 fraction to and from ClippingAngle
 * in radians.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class RadiallyClippedSprite : MonoBehaviour
{
	Material _material;

	private Material Material
	{
		get
		{
			if (_material == null)
				_material = GetComponent<Renderer>().material;
			return _material;
		}
	}
	public bool ISClockwise
	{
		get { return Material.GetFloat("_Clockwise") == 1f; }
		set { Material.SetFloat("_Clockwise", value ? 1 : 0); }
	}
	public float OffsetAngle
	{
		get { return Material.GetFloat("_OffsetAngle"); }
		set { Material.SetFloat("_OffsetAngle", value); }
	}
	public float AnchorX
	{
		get { return Material.GetFloat("_AnchorX"); }
		set { Material.SetFloat("_AnchorX", value); }
    }
    public float AnchorY
    {
        get { return Material.GetFloat("_AnchorY"); }
        set { Material.SetFloat("_AnchorY", value); }
	}
	public float ClippingAngle
	{
		get { return Material.GetFloat("_ClippingAngle"); }
		set { Material.SetFloat("_ClippingAngle", value); }
	}
	public float FillAmount
	{
		get { return ClippingAngle / (2 * Mathf.PI); }
		// For example, a fill of 0.25 becomes 0.25 × 2π ≈ 1.571 radians.
		set { ClippingAngle = value * Mathf.PI * 2; }
	}
}
