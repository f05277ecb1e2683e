// Stand-in for the Facebook SDK's FB: it answers as a device where nobody is signed in to
// Facebook. Init completes at once and IsLoggedIn stays false.
public static class FB
{
	public delegate void InitDelegate();

	public static bool IsInitialized { get; private set; }

	public static bool IsLoggedIn
	{
		get { return false; }
	}

	public static void Init(InitDelegate onInitComplete)
	{
		IsInitialized = true;
		onInitComplete();
	}
}
