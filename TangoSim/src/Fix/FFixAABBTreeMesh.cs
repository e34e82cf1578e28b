/*
 * Create copies the vertex and index arrays, numbers the triangles, and Build recursively sorts
 * that numbering and splits it at the median. Each node is stored in mNodes, with the root at
 * index 0 and every leaf owning one contiguous run of mTriangles. The ray tests move the ray into
 * local space and walk the tree with a stack. They skip boxes that lie beyond the nearest hit so
 * far and test triangles only in the leaves they reach. Reading the binary form calls Create again
 * with the stored settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A triangle mesh in fixed point with a bounding-box tree over its triangles, for deterministic ray
/// tests in the sim. The tree is built the same way from the same input on every machine, so the
/// binary form holds only the triangles and the build settings and rebuilds the tree when read.
/// </summary>
public class FFixAABBTreeMesh
{
	/// <summary>
	/// Left and Right stay -1 on a leaf; Start and Count mark the node's run in mTriangles, and an
	/// inner node's run covers both children.
	/// </summary>
	class Node
	{
		public FixVector3 Min, Max;
		public int Left = -1, Right = -1, Start, Count;
	}

	FixVector3[] mVertices;
	int[] mIndices;
	int mMaxLeafTriangles, mMaxTreeDepth;
	bool mSimpleXZSplit;
	/// <summary>
	/// A permutation of the triangle numbers; Build reorders it in place so each node's triangles
	/// sit together.
	/// </summary>
	int[] mTriangles;
	readonly List<Node> mNodes = new List<Node>();

	public static FFixAABBTreeMesh Create(FixVector3[] vertices, int[] indices, int maxLeafTriangles, int maxTreeDepth, bool simpleXZSplit, Action<float> progressCallback)
	{
		FFixAABBTreeMesh mesh = new FFixAABBTreeMesh();
		// Clones so later changes to the caller's arrays cannot alter the mesh.
		mesh.mVertices = (FixVector3[])vertices.Clone();
		mesh.mIndices = (int[])indices.Clone();
		// A leaf limit below 1 is raised to 1.
		mesh.mMaxLeafTriangles = Math.Max(1, maxLeafTriangles);
		mesh.mMaxTreeDepth = maxTreeDepth;
		mesh.mSimpleXZSplit = simpleXZSplit;
		// Indices that do not fill a whole triangle are ignored: 10 indices give 3 triangles.
		mesh.mTriangles = new int[indices.Length / 3];
		for (int i = 0; i < mesh.mTriangles.Length; i++)
			mesh.mTriangles[i] = i;
		// A mesh with no triangles has no nodes, so every ray test on it misses.
		if (mesh.mTriangles.Length > 0)
			mesh.Build(0, mesh.mTriangles.Length, 0, progressCallback);
		return mesh;
	}

	/// <summary>A grid of vertexCountX by vertexCountZ vertices (row by row along x), two triangles per cell, split on XZ only.</summary>
	public static FFixAABBTreeMesh CreateFromHeightfield(FixVector3[] vertices, int vertexCountX, int vertexCountZ, Fix64 tileSizeX, Fix64 tileSizeZ, int maxLeafTriangles, int maxTreeDepth, Action<float> progressCallback)
	{
		List<int> indices = new List<int>();
		for (int z = 0; z + 1 < vertexCountZ; z++)
		{
			for (int x = 0; x + 1 < vertexCountX; x++)
			{
				int i = z * vertexCountX + x;
				// Vertex i has its +x neighbour at i + 1 and its +z neighbour at i + vertexCountX.
				// With vertexCountX = 3, the cell at x = 0, z = 0 gives triangles (0, 3, 1) and
				// (1, 3, 4).
				indices.AddRange(new[] { i, i + vertexCountX, i + 1, i + 1, i + vertexCountX, i + vertexCountX + 1 });
			}
		}
		return Create(vertices, indices.ToArray(), maxLeafTriangles, maxTreeDepth, true, progressCallback);
	}

	int Build(int start, int count, int depth, Action<float> progressCallback)
	{
		Node node = new Node { Start = start, Count = count };
		// The index is taken before any child is added, so a parent always comes before its
		// children and the root is node 0.
		int index = mNodes.Count;
		mNodes.Add(node);
		FixVector3 cMin = Corner(mTriangles[start], 0), cMax = cMin;
		node.Min = node.Max = cMin;
		for (int i = start; i < start + count; i++)
		{
			for (int c = 0; c < 3; c++)
			{
				node.Min = FixVector3.Min(node.Min, Corner(mTriangles[i], c));
				node.Max = FixVector3.Max(node.Max, Corner(mTriangles[i], c));
			}
			cMin = FixVector3.Min(cMin, Centroid(mTriangles[i]));
			cMax = FixVector3.Max(cMax, Centroid(mTriangles[i]));
		}
		// A node becomes a leaf when it is small enough or at the depth limit. Leaves are reached
		// left to right, so the progress fraction of triangles placed rises to 1.
		if (count <= mMaxLeafTriangles || depth >= mMaxTreeDepth)
		{
			if (progressCallback != null)
				progressCallback((float)(start + count) / mTriangles.Length);
			return index;
		}
		FixVector3 extent = cMax - cMin;
		// Splits on the wider centroid spread of x and z, with x on a tie; y wins only when
		// XZ-only splitting is off and its spread is strictly wider.
		int axis = extent.x >= extent.z ? 0 : 2;
		if (!mSimpleXZSplit && extent.y > extent[axis])
			axis = 1;
		// Ties are broken by triangle number, so the order is total and the same on every machine.
		Array.Sort(mTriangles, start, count, Comparer<int>.Create((a, b) =>
		{
			int order = Centroid(a)[axis].CompareTo(Centroid(b)[axis]);
			return order != 0 ? order : a.CompareTo(b);
		}));
		// Splits by count rather than by position: 7 triangles give 3 to the left and 4 to the
		// right.
		int half = count / 2;
		node.Left = Build(start, half, depth + 1, progressCallback);
		node.Right = Build(start + half, count - half, depth + 1, progressCallback);
		return index;
	}

	FixVector3 Corner(int triangle, int corner) { return mVertices[mIndices[triangle * 3 + corner]]; }

	/// <summary>Three times the centroid: enough to order triangles, with no division.</summary>
	FixVector3 Centroid(int triangle) { return Corner(triangle, 0) + Corner(triangle, 1) + Corner(triangle, 2); }

	public bool RayIntersect(FixVector3 pos, FixQuaternion rotation, FixVector3 scale, FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint)
	{
		return RayIntersect(FixMatrix4x4.TRS(pos, rotation, scale), rayOrigin, rayDirectionNormalized, ref intersectionPoint);
	}

	public bool RayIntersect(FFixTransform transform, FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint)
	{
		return RayIntersect(transform.Matrix, rayOrigin, rayDirectionNormalized, ref intersectionPoint);
	}

	/// <summary>Tests the ray in the mesh's local space and gives the hit back in world space.</summary>
	public bool RayIntersect(FixMatrix4x4 localToWorld, FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint)
	{
		// The inverse is computed on every call.
		FixMatrix4x4 worldToLocal = localToWorld.inverse;
		FixVector3 localPoint = FixVector3.zero;
		// The direction goes through the inverse without translation; under scale its length
		// changes, so the local t differs from world distance, but the hit point is mapped back to
		// world space.
		if (!RayIntersect(worldToLocal.MultiplyPoint(rayOrigin), worldToLocal.MultiplyVector(rayDirectionNormalized), ref localPoint))
			return false;
		intersectionPoint = localToWorld.MultiplyPoint(localPoint);
		return true;
	}

	public bool RayIntersect(FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint)
	{
		Fix64 t = Fix64.Zero;
		if (!RayIntersect(rayOrigin, rayDirectionNormalized, ref t))
			return false;
		// The hit point is the origin plus t times the direction.
		intersectionPoint = rayOrigin + rayDirectionNormalized * t;
		return true;
	}

	/// <summary>The nearest hit at or ahead of the origin; t is the distance in units of the direction's length.</summary>
	public bool RayIntersect(FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref Fix64 t)
	{
		// MaxValue stands for no hit yet and also caps the box test, so a box whose entry lies
		// beyond the nearest hit is skipped.
		Fix64 best = Fix64.MaxValue;
		Stack<int> pending = new Stack<int>();
		if (mNodes.Count > 0)
			pending.Push(0);
		while (pending.Count > 0)
		{
			Node node = mNodes[pending.Pop()];
			if (!RayHitsBox(node, rayOrigin, rayDirectionNormalized, best))
				continue;
			if (node.Left >= 0)
			{
				pending.Push(node.Left);
				// Visit order does not change the result because only the smallest t is kept.
				pending.Push(node.Right);
				continue;
			}
			for (int i = node.Start; i < node.Start + node.Count; i++)
			{
				Fix64 hit;
				if (RayHitsTriangle(mTriangles[i], rayOrigin, rayDirectionNormalized, out hit) && hit < best)
					best = hit;
			}
		}
		if (best == Fix64.MaxValue)
			return false;
		t = best;
		return true;
	}

	static bool RayHitsBox(Node node, FixVector3 origin, FixVector3 direction, Fix64 maxT)
	{
		// near starts at 0, so boxes wholly behind the origin are rejected, and far starts at the
		// current best.
		Fix64 near = Fix64.Zero, far = maxT;
		for (int axis = 0; axis < 3; axis++)
		{
			Fix64 o = origin[axis], d = direction[axis], lo = node.Min[axis], hi = node.Max[axis];
			// A ray parallel to this axis can hit only when its origin lies between the box's two
			// planes on that axis.
			if (d == Fix64.Zero)
			{
				if (o < lo || o > hi)
					return false;
				continue;
			}
			// The distances at which the ray crosses the box's two planes on this axis; Min and
			// Max order them whatever the direction's sign.
			Fix64 t1 = (lo - o) / d, t2 = (hi - o) / d;
			near = Fix64.Max(near, Fix64.Min(t1, t2));
			far = Fix64.Min(far, Fix64.Max(t1, t2));
			if (near > far)
				return false;
		}
		return true;
	}

	/// <summary>Two-sided ray and triangle test (Moller-Trumbore).</summary>
	bool RayHitsTriangle(int triangle, FixVector3 origin, FixVector3 direction, out Fix64 t)
	{
		t = Fix64.Zero;
		FixVector3 a = Corner(triangle, 0), e1 = Corner(triangle, 1) - a, e2 = Corner(triangle, 2) - a;
		FixVector3 p = FixVector3.Cross(direction, e2);
		Fix64 det = FixVector3.Dot(e1, p);
		// A zero determinant means the ray is parallel to the triangle's plane or the triangle is
		// degenerate. Negative values are allowed, so both faces hit.
		if (det == Fix64.Zero)
			return false;
		FixVector3 s = origin - a;
		Fix64 u = FixVector3.Dot(s, p) / det;
		// u and v are barycentric coordinates, and the hit lies inside the triangle only when both
		// are at least 0 and their sum is at most 1.
		if (u < Fix64.Zero || u > Fix64.One)
			return false;
		FixVector3 q = FixVector3.Cross(s, e1);
		Fix64 v = FixVector3.Dot(direction, q) / det;
		if (v < Fix64.Zero || u + v > Fix64.One)
			return false;
		t = FixVector3.Dot(e2, q) / det;
		// Hits behind the origin are rejected.
		return t >= Fix64.Zero;
	}

	/// <summary>
	/// Writes the vertex count and vertices, the index count and indices, then the build settings,
	/// in the order CreateFromBinReader reads them; the tree itself is not stored.
	/// </summary>
	public void BinWrite(FBinWriter writer)
	{
		writer.Write(mVertices.Length);
		foreach (FixVector3 v in mVertices)
			writer.Write(v);
		writer.Write(mIndices.Length);
		foreach (int i in mIndices)
			writer.Write(i);
		writer.Write(mMaxLeafTriangles);
		writer.Write(mMaxTreeDepth);
		writer.Write(mSimpleXZSplit);
	}

	public static FFixAABBTreeMesh CreateFromBinReader(FBinReader reader)
	{
		FixVector3[] vertices = new FixVector3[reader.ReadInt()];
		for (int i = 0; i < vertices.Length; i++)
			vertices[i] = reader.ReadFixVector3();
		int[] indices = new int[reader.ReadInt()];
		for (int i = 0; i < indices.Length; i++)
			indices[i] = reader.ReadInt();
		int maxLeafTriangles = reader.ReadInt();
		int maxTreeDepth = reader.ReadInt();
		// Rebuilds the tree from the stored settings, so the result matches the tree that was
		// written.
		return Create(vertices, indices, maxLeafTriangles, maxTreeDepth, reader.ReadBool(), null);
	}

	/// <summary>Draws each tree box, in the current Gizmos matrix and colour.</summary>
	public void DrawGizmos()
	{
		// Draws inner and leaf boxes alike.
		foreach (Node node in mNodes)
		{
			Vector3 min = ToVector3(node.Min), max = ToVector3(node.Max);
			Gizmos.DrawWireCube((min + max) * 0.5f, max - min);
		}
	}

	/// <summary>
	/// Converts to float for drawing only.
	/// </summary>
	static Vector3 ToVector3(FixVector3 v) { return new Vector3((float)v.x, (float)v.y, (float)v.z); }
}

/// <summary>Builds the fixed-point tree mesh from an engine mesh.</summary>
public static class FFixedAABBTreeExtensions
{
	public static FFixAABBTreeMesh CreateFromMesh(Mesh mesh, int maxLeafTriangles, int maxTreeDepth, Action<float> progressCallback)
	{
		// Each float coordinate is converted to fixed point, and y splits are allowed since
		// XZ-only splitting is off.
		Vector3[] source = mesh.vertices;
		FixVector3[] vertices = new FixVector3[source.Length];
		for (int i = 0; i < source.Length; i++)
			vertices[i] = new FixVector3((Fix64)source[i].x, (Fix64)source[i].y, (Fix64)source[i].z);
		return FFixAABBTreeMesh.Create(vertices, mesh.triangles, maxLeafTriangles, maxTreeDepth, false, progressCallback);
	}
}
