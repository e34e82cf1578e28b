using System;
using System.Collections.Generic;
using System.Globalization;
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
