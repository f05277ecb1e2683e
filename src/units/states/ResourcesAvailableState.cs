namespace units.states
{
	/// <summary>
	/// A ready state whose produce is counted under a named kind of resources (ResourcesLocale,
	/// a string key such as a trade port's "merit:tradingPortResources").
	/// </summary>
	public abstract class ResourcesAvailableState : production.ReadyState
	{
		protected abstract string ResourcesLocale { get; }

		protected override string CollectLabel {
			get { return ResourcesLocale; }
		}
	}
}
