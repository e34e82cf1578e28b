using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// The string table: Data/Strings.xml beside the program, entries &lt;String Key="..."&gt;text&lt;/String&gt;.
/// A key the table has no text for reads as the key itself, or as empty when asked as optional.
/// </summary>
public static class FLoc
{
	static Dictionary<string, string> sStrings;

	static Dictionary<string, string> Strings
	{
		get
		{
			if (sStrings == null)
			{
				sStrings = new Dictionary<string, string>();
				XmlElement root = FUtil.LoadXmlAsset("Strings.xml");
				if (root != null)
					foreach (XmlElement entry in root.GetElementsByTagName("String"))
						sStrings[entry.GetAttribute("Key")] = entry.InnerText;
			}
			return sStrings;
		}
	}

	public static string UILanguage { get { return "English"; } }
	public static string UILanguageShort { get { return "en"; } }
	public static CultureInfo SystemCulture { get { return CultureInfo.CurrentCulture; } }

	public static string GetString(string key, bool optional = false)
	{
		string text;
		return key != null && Strings.TryGetValue(key, out text) ? text : (optional ? string.Empty : key);
	}

	public static string Format(string key, params object[] args) { return FormatRaw(GetString(key), args); }

	public static string FormatRaw(string format, params object[] args) { return string.Format(format, args); }

	/// <summary>Format with the arguments' markup characters escaped, for text players typed.</summary>
	public static string FormatEscapeText(string key, params object[] args)
	{
		object[] escaped = new object[args.Length];
		for (int i = 0; i < args.Length; i++)
			escaped[i] = args[i] is string ? FCoreUtil.EscapeXML((string)args[i]) : args[i];
		return Format(key, escaped);
	}
}

/// <summary>The named UI colours: the engine's basic colours by name; a name with no colour of its own reads as white.</summary>
public static class FColorNames
{
	public static Color Get(string name)
	{
		switch (name)
		{
			case "Black": return Color.black;
			case "Red": return Color.red;
			case "Green": return Color.green;
			case "Blue": return Color.blue;
			case "Grey": return Color.grey;
			case "DarkGray": return new Color(0.25f, 0.25f, 0.25f);
			default: return Color.white;
		}
	}
}
