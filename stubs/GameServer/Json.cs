// Stand-in for the game's server: JSON as the client's MiniJSON reads and writes it (objects as
// Dictionary<string, object>, lists as List<object>, whole numbers as long, others as double).
using System.Collections.Generic;
using System.Text.Json;

namespace GameServer
{
	public static class Json
	{
		// The value of the text; null when it is no JSON.
		public static object Parse(string text)
		{
			try
			{
				using (JsonDocument document = JsonDocument.Parse(text))
				{
					return Value(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Write(object value)
		{
			return JsonSerializer.Serialize(value);
		}

		static object Value(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> obj = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
					{
						obj[p.Name] = Value(p.Value);
					}
					return obj;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray())
					{
						list.Add(Value(item));
					}
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long whole;
					return e.TryGetInt64(out whole) ? (object)whole : e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
