using UnityEngine;

/// <summary>
/// Math constants beside UnityEngine.Mathf's, for the mesh code.
/// </summary>
public static class MathExtensions
{
	/// <summary>
	/// Degrees to radians: an angle in degrees times Deg2Rad is the angle in radians.
	/// </summary>
	public const float Deg2Rad = Mathf.PI / 180f;
}
