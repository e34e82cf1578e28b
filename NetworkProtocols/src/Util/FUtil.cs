using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using TangoSim;
using UnityEngine;

/// <summary>Client helpers.</summary>
public static class FUtil
{
	public static string PersistentDataPath { get { return Application.persistentDataPath; } }

	/// <summary>The distance from point to the segment a-b, and the segment's closest point.</summary>
	public static float DistanceToLineSegment(Vector3 point, Vector3 a, Vector3 b, out Vector3 closest)
	{
		Vector3 ab = b - a;
		float lengthSquared = ab.sqrMagnitude;
		float t = lengthSquared > 0f ? Mathf.Clamp01(Vector3.Dot(point - a, ab) / lengthSquared) : 0f;
		closest = a + ab * t;
		return Vector3.Distance(point, closest);
	}

	public static T GetOrCreateComponent<T>(GameObject gameObject) where T : Component, new()
	{
		T component = gameObject.GetComponent<T>();
		return component != null ? component : gameObject.AddComponent<T>();
	}

	/// <summary>The root element of an XML file shipped in Data (".xml" may be left off), or null when there is none.</summary>
	public static XmlElement LoadXmlAsset(string fileName)
	{
		string path = Path.Combine(AppContext.BaseDirectory, "Data", fileName);
		if (!File.Exists(path))
			path += ".xml";
		if (!File.Exists(path))
			return null;
		XmlDocument document = new XmlDocument();
		document.Load(path);
		return document.DocumentElement;
	}

	/// <summary>Whether two points are the same within the engine's tolerance.</summary>
	public static bool EpsilonEqual(Vector3 a, Vector3 b) { return a == b; }

	/// <summary>The colour of a hex text "RRGGBB" or "RRGGBBAA" (with or without '#'); the given colour when the text is not one.</summary>
	public static Color FromHex(Color color, string hex)
	{
		uint value;
		hex = hex == null ? string.Empty : hex.TrimStart('#');
		if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
			return color;
		if (hex.Length == 6)
			value = (value << 8) | 0xFF;
		return new Color((value >> 24) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
	}

	public static Color ColorFromHex(string hex) { return FromHex(Color.white, hex); }
}

/// <summary>Enum parsing that leaves the value alone when the text names no member.</summary>
public static class FEnum
{
	public static bool TryParse<T>(string text, ref T value) where T : struct
	{
		T parsed;
		if (string.IsNullOrEmpty(text) || !Enum.TryParse(text, true, out parsed))
			return false;
		value = parsed;
		return true;
	}
}

/// <summary>The names the UI shows for catalogue entries (their string-table text).</summary>
public static class FLocUtil
{
	public static string VisibleName(FSimProtoCard card) { return card == null ? string.Empty : FLoc.GetString(card.Name); }
	public static string VisibleName(FSimFaction faction) { return faction == null ? string.Empty : FLoc.GetString(faction.Name); }
}

/// <summary>Parsing that tolerates bad text (culture-independent).</summary>
public static class FParse
{
	public static bool TryParseFloat(string text, out float value)
	{
		return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	public static float ParseFloat(string text, float defaultValue)
	{
		float value;
		return TryParseFloat(text, out value) ? value : defaultValue;
	}
}

/// <summary>Game-side helpers for the client.</summary>
public static class FGameUtil
{
	/// <summary>Runs an action after a delay in seconds (on the UI framework's frame loop).</summary>
	public static void DelayExecute(float seconds, Action action) { StartCoroutine(Delay(seconds, action)); }

	static IEnumerator Delay(float seconds, Action action)
	{
		yield return new WaitForSeconds(seconds);
		action();
	}

	/// <summary>Runs a coroutine on the UI framework's frame loop.</summary>
	public static Coroutine StartCoroutine(IEnumerator routine) { return Futile.Instance.StartCoroutine(routine); }

	static readonly string[] cUnits = { "d", "h", "m", "s" };
	static readonly double[] cUnitSeconds = { 86400, 3600, 60, 1 };

	/// <summary>
	/// A time span as units, largest first, e.g. "1d 02h": at most setMaxUnitsTo units, each padded to its
	/// digit count (d, h, m, s); zero units are left out unless truncateToZeroes. Under a minute, highPrecision
	/// gives the seconds that many decimals.
	/// </summary>
	public static string LocalizedTimeIntervalToShortString(float seconds, int setMaxUnitsTo = 2, bool truncateToZeroes = false, int d = 1, int h = 1, int m = 1, int s = 1, int ms = 1, int highPrecision = 0)
	{
		int[] digits = { d, h, m, s };
		List<string> parts = new List<string>();
		double left = Math.Max(0, seconds);
		for (int i = 0; i < cUnits.Length && parts.Count < setMaxUnitsTo; i++)
		{
			double count = Math.Floor(left / cUnitSeconds[i]);
			left -= count * cUnitSeconds[i];
			if (count > 0 || truncateToZeroes && parts.Count > 0 || i == cUnits.Length - 1 && parts.Count == 0)
			{
				string value = ((long)count).ToString().PadLeft(digits[i], '0');
				if (i == cUnits.Length - 1 && highPrecision > 0 && seconds < 60)
					value = (count + left).ToString("F" + highPrecision, CultureInfo.InvariantCulture);
				parts.Add(value + cUnits[i]);
			}
		}
		return string.Join(" ", parts);
	}
}

/// <summary>Rect helpers the engine does not have.</summary>
public static class FRectExtensions
{
	/// <summary>How far a point lies outside the rectangle (0 inside it).</summary>
	public static float DistanceToPoint(this Rect rect, Vector2 point)
	{
		float dx = Mathf.Max(Mathf.Max(rect.xMin - point.x, 0f), point.x - rect.xMax);
		float dy = Mathf.Max(Mathf.Max(rect.yMin - point.y, 0f), point.y - rect.yMax);
		return Mathf.Sqrt(dx * dx + dy * dy);
	}
}
