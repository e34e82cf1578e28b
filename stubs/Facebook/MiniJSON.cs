// Stand-in for the Facebook SDK's MiniJSON: hands the parsing on to Newtonsoft.Json and answers in
// MiniJSON's types (Dictionary<string, object>, List<object>, string, long, double, bool, null).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		/// <summary>
		/// The value the JSON text holds, or null when it is not JSON.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try
			{
				return ToObject(JToken.Parse(json));
			}
			catch (JsonReaderException)
			{
				return null;
			}
		}

		static object ToObject(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object: return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToObject(p.Value));
				case JTokenType.Array: return token.Select(ToObject).ToList();
				case JTokenType.Integer: return token.Value<long>();
				case JTokenType.Float: return token.Value<double>();
				case JTokenType.Boolean: return token.Value<bool>();
				case JTokenType.Null: return null;
				default: return token.ToString();
			}
		}
	}
}
