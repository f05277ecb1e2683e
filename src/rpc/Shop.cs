using net;

namespace rpc
{
	/// <summary>
	/// The store on the "shop" service.
	/// </summary>
	public class Shop
	{
		/// <summary>
		/// The store's in-app products: a list of items, each with its product id under "pid".
		/// </summary>
		public static ResponsePromise items()
		{
			return CYTATEC.instance.call("shop", "items", null);
		}
	}
}
