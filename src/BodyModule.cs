using UnityEngine;
using units;

/// <summary>
/// The body of a unit: its health and the bar that shows it.
/// </summary>
public class BodyModule : MonoBehaviour
{
	/// <summary>
	/// The bar shown over the unit; minor units use a smaller one.
	/// </summary>
	protected virtual HealthBar createHealthBar()
	{
		return new HealthBar();
	}
}
