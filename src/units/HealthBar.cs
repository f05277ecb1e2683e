namespace units
{
	/// <summary>
	/// The health bar shown over a unit, made from the prefab at Asset.
	/// </summary>
	public class HealthBar
	{
		protected virtual string Asset
		{
			get
			{
				return "UI/Combat/HealthBar";
			}
		}
	}
}
