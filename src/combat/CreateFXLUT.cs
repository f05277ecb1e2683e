using UnityEngine;

namespace combat
{
	/// <summary>
	/// Plays an effect prefab at a position, tinted with the LUT row of the ability or weapon that
	/// caused it (0 leaves it untinted).
	/// </summary>
	public class CreateFXLUT : CreateObject
	{
		public CreateFXLUT(string fx, Vector3 position, Quaternion rotation, int lutIndex)
			: base(fx, null, position, rotation, lutIndex)
		{
		}
	}
}
