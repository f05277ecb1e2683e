/*
 * Deep-copies a string-keyed dictionary. Nested dictionaries of the same type are copied
 * recursively, while every other value, including lists, is shared with the source.
 */
using System.Collections.Generic;

namespace utils
{
	public class Blob
	{
		public Blob()
		{
		}

		public static Dictionary<string, object> copyHash( Dictionary<string, object> other )
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			
			foreach( var item in other ) {
				if ( item.Value is Dictionary<string, object> ) {
					result.Add(item.Key, copyHash(item.Value as Dictionary<string, object>));
				} else {
					result.Add(item.Key, item.Value);
				}
			}
			return result;
		}
	}
}
