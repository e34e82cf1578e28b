using UnityEngine;

/// <summary>Small engine-side helpers.</summary>
public static partial class FUtil
{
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
