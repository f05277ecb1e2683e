namespace units
{
	/// <summary>
	/// The bar that shows the hit points left on a unit's shield, made from its own prefab.
	/// </summary>
	public class ShieldHealthBar : HealthBar
	{
		protected override string Asset
		{
			get
			{
				return "UI/Combat/HealthBar_Shield";
			}
		}
	}
}
