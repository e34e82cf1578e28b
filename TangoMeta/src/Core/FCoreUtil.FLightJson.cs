using System.Collections.Generic;

public static partial class FCoreUtil
{
	/// <summary>The light JSON value model: a string, a list and an object of values.</summary>
	public static class FLightJson
	{
		public class JsonString
		{
			public string Value;

			public JsonString(string value) { Value = value; }
		}

		public class JsonList : List<object>
		{
		}

		public class JsonDict : Dictionary<string, object>
		{
		}
	}
}
