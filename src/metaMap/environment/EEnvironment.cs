namespace metaMap.environment
{
	/// <summary>
	/// The server environments by the number the server reports for them
	/// (net.CYTATEC.getEnvironment), so they compare with that number.
	/// </summary>
	public static class EEnvironment
	{
		public const int Development = net.CYTATEC.ENV_DEVELOPMENT;
	}
}
