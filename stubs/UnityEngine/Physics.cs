// Stand-in for the Unity engine's physics (Rigidbody, the colliders, Physics queries, Bounds).
// Not the engine: no simulation step runs; a Rigidbody only sums the forces applied to it into its
// velocity, and colliders are boxes, spheres and capsules around their transform for the queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }
		public Vector3 size { get { return extents * 2f; } }

		public Vector3 ClosestPoint(Vector3 point) { return Vector3.Max(min, Vector3.Min(max, point)); }
		public float SqrDistance(Vector3 point) { return (ClosestPoint(point) - point).sqrMagnitude; }
	}

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public float mass { get; set; } = 1f;
		public Vector3 velocity { get; set; }

		/// <summary>Force and Acceleration act over one fixed step; Impulse and VelocityChange at once; mass divides all but the *Change/Acceleration modes.</summary>
		public void AddForce(Vector3 force, ForceMode mode)
		{
			float step = mode == ForceMode.Force || mode == ForceMode.Acceleration ? Time.fixedDeltaTime : 1f;
			float perMass = mode == ForceMode.Force || mode == ForceMode.Impulse ? 1f / mass : 1f;
			velocity += force * (step * perMass);
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) { AddForce(force, mode); }

		/// <summary>The closest point on the bounds of the body's colliders.</summary>
		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Vector3 best = transform.position;
			float bestDistance = float.MaxValue;
			foreach (Collider c in gameObject.GetComponentsInChildren<Collider>())
			{
				float d = c.bounds.SqrDistance(position);
				if (d < bestDistance)
				{
					bestDistance = d;
					best = c.bounds.ClosestPoint(position);
				}
			}
			return best;
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * radius)); } }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), new Vector3(2f * radius, height, 2f * radius)); } }
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
	}

	public static class Physics
	{
		/// <summary>Every enabled collider in the scene whose bounds reach into the sphere.</summary>
		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			List<Collider> found = new List<Collider>();
			foreach (GameObject root in EngineHost.RootObjects())
				foreach (Collider c in root.GetComponentsInChildren<Collider>())
					if (c.enabled && c.bounds.SqrDistance(position) <= radius * radius)
						found.Add(c);
			return found.ToArray();
		}
	}
}
