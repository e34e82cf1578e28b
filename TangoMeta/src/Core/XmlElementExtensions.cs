using System;
using System.Globalization;
using System.Reflection;
using System.Xml;

/// <summary>
/// The attribute and child helpers the loaders call on XmlElement. Values are written and parsed in the
/// invariant culture; a missing or unparsable attribute gives the default back.
/// </summary>
public static class XmlElementExtensions
{
	/// <summary>The attribute's text, or null when it is missing.</summary>
	public static string GetAttrib(this XmlElement element, string name)
	{
		XmlAttribute attribute = element.GetAttributeNode(name);
		return attribute == null ? null : attribute.Value;
	}

	public static T GetAttrib<T>(this XmlElement element, string name, T defaultValue)
	{
		string text = element.GetAttrib(name);
		if (text == null)
			return defaultValue;
		object value;
		return TryParse(typeof(T), text, out value) ? (T)value : defaultValue;
	}

	static bool TryParse(Type type, string text, out object value)
	{
		value = null;
		try
		{
			if (type == typeof(string))
				value = text;
			else if (type == typeof(bool))
				value = text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
			else if (type.IsEnum)
				value = Enum.Parse(type, text, true);
			else if (typeof(IConvertible).IsAssignableFrom(type))
				value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			else
			{
				// Other value types (fixed-point numbers, vectors) parse through their own static Parse(string).
				MethodInfo parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
				if (parse == null)
					return false;
				value = parse.Invoke(null, new object[] { text });
			}
			return true;
		}
		catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is TargetInvocationException)
		{
			return false;
		}
	}

	public static void AddAttribute(this XmlElement element, string name, object value)
	{
		element.SetAttribute(name, Convert.ToString(value, CultureInfo.InvariantCulture));
	}

	/// <summary>The first child element with that name, or null.</summary>
	public static XmlElement GetChild(this XmlElement element, string name)
	{
		foreach (XmlNode node in element.ChildNodes)
			if (node.NodeType == XmlNodeType.Element && node.Name == name)
				return (XmlElement)node;
		return null;
	}

	/// <summary>Appends a child element, with inner text and one attribute when they are given.</summary>
	public static XmlElement AddChild(this XmlElement element, string name, string text = null, string attributeName = null, object attributeValue = null)
	{
		XmlElement child = element.OwnerDocument.CreateElement(name);
		if (text != null)
			child.InnerText = text;
		if (attributeName != null)
			child.AddAttribute(attributeName, attributeValue);
		element.AppendChild(child);
		return child;
	}
}
