using UnityEngine;

/// <summary>
/// A Unity scriptable object that represents a polygon mesh for collision detection in the sim.
/// </summary>
public class FSimMesh : ScriptableObject, ISerializationCallbackReceiver
{
    [HideInInspector]
    public byte[] SerializedMeshData = null;

    /// <summary>
    /// Null until created, read or after Clear; ray tests and BinWrite then throw, while
    /// DrawMeshGizmo checks for it.
    /// </summary>
    protected FFixAABBTreeMesh mAABBMesh = null;

    /// <summary>
    /// Gets the AABB mesh data structure.
    /// </summary>
    public FFixAABBTreeMesh AABBMesh
    {
        get
        {
            return mAABBMesh;
        }
    }

    /// <summary>
    /// Determines if the given ray intersects the mesh when in the given transform.
    /// </summary>
    /// <param name="pos">Mesh position.</param>
    /// <param name="rotation">Mesh rotation.</param>
    /// <param name="rayOrigin">The starting point of the ray in world space.</param>
    /// <param name="rayDirectionNormalized">The normalized direction of the ray..</param>
    /// <param name="intersectionPoint">The intersection point, if any.</param>
    public bool RayIntersect(FixVector3 pos, FixQuaternion rotation, FixVector3 scale, FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint)
    {
        // All overloads forward to the tree mesh and differ only in how the mesh transform is
        // given.
        return mAABBMesh.RayIntersect(pos, rotation, scale, rayOrigin, rayDirectionNormalized, ref intersectionPoint);
    }

    /// <summary>
    /// Determines if the given ray intersects the mesh when in the given transform.
    /// </summary>
    /// <param name="transform">Mesh transform.</param>
    /// <param name="rayOrigin">The starting point of the ray in world space.</param>
    /// <param name="rayDirectionNormalized">The normalized direction of the ray..</param>
    /// <param name="intersectionPoint">The intersection point, if any.</param>
    public bool RayIntersect(FFixTransform transform, FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint)
    {
        return mAABBMesh.RayIntersect(transform, rayOrigin, rayDirectionNormalized, ref intersectionPoint);
    }

    /// <summary>
    /// Determines if the given ray intersects the mesh when in the given transform.
    /// </summary>
    /// <param name="localToWorld">Transformation matrix from local space to world space.</param>
    /// <param name="rayOrigin">The starting point of the ray in world space.</param>
    /// <param name="rayDirectionNormalized">The normalized direction of the ray..</param>
    /// <param name="intersectionPoint">The intersection point, if any.</param>
    public bool RayIntersect(FixMatrix4x4 localToWorld, FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint)
    {
        return mAABBMesh.RayIntersect(localToWorld, rayOrigin, rayDirectionNormalized, ref intersectionPoint);
    }

    /// <summary>
    /// Determines if the given ray intersects the mesh.
    /// </summary>
    /// <param name="rayOrigin">The starting point of the ray.</param>
    /// <param name="rayDirectionNormalized">The normalized direction of the ray.</param>
    /// <param name="intersectionPoint">The intersection point, if any.</param>
    public bool RayIntersect(FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint)
    {
        return mAABBMesh.RayIntersect(rayOrigin, rayDirectionNormalized, ref intersectionPoint);
    }

    /// <summary>
    /// Determines if the given ray intersects the mesh.
    /// </summary>
    /// <param name="rayOrigin">The starting point of the ray.</param>
    /// <param name="rayDirectionNormalized">The normalized direction of the ray.</param>
    /// <param name="t">The intersection point distance.</param>
    public bool RayIntersect(FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref Fix64 t)
    {
        // This overload returns the distance along the ray instead of a point.
        return mAABBMesh.RayIntersect(rayOrigin, rayDirectionNormalized, ref t);
    }

    /// <summary>
    /// Creates a new sim mesh from the given mesh.
    /// </summary>
    /// <param name="progressCallback">If non-null, a progress tracking callback.</param>
    /// <param name="mesh">The Unity mesh to convert to a structure acceleration mesh.</param>
    public static FSimMesh CreateFromMesh(Mesh mesh, System.Action<float> progressCallback = null)
    {
        if (mesh == null)
        {
            // A null input returns null rather than an empty mesh, so callers must check the
            // result.
            return null;
        }

        var result = CreateInstance<FSimMesh>();
        // Uses the same defaults as Create: at most 4 triangles per leaf and a tree depth of 100.
        result.mAABBMesh = FFixedAABBTreeExtensions.CreateFromMesh(mesh, 4, 100, progressCallback);
        return result;
    }

    /// <summary>
    /// Creates the sim mesh from the given vertices and indices.
    /// </summary>
    /// <param name="vertices">The vertices for the new mesh.</param>
    /// <param name="indices">The indices that defines the polygons of the new mesh.</param>
    /// <param name="maxLeafTriangles">The maximum number of triangles per leaf node.</param>
    /// <param name="maxTreeDepth">The maximum tree depth.</param>
    /// <param name="simpleXZSplit">If true, only split on the XZ plane.</param>
    /// <param name="progressCallback">If non-null, a progress tracking callback.</param>
    public static FSimMesh Create(FixVector3[] vertices, int[] indices, int maxLeafTriangles = 4, int maxTreeDepth = 100, bool simpleXZSplit = false, System.Action<float> progressCallback = null)
    {
        if (vertices == null || indices == null)
        {
            return null;
        }

        var result = CreateInstance<FSimMesh>();
        // Fewer triangles per leaf gives a deeper tree; depth stops at maxTreeDepth even if leaves
        // hold more.
        result.mAABBMesh = FFixAABBTreeMesh.Create(vertices, indices, maxLeafTriangles, maxTreeDepth, simpleXZSplit, progressCallback);
        return result;
    }

    public static FSimMesh CreateFromHeightfield(FixVector3[] vertices, int vertexCountX, int vertexCountZ, Fix64 tileSizeX, Fix64 tileSizeZ, int maxLeafTriangles = 4, int maxTreeDepth = 100, System.Action<float> progressCallback = null)
    {
        if (vertices == null)
        {
            return null;
        }

        var result = CreateInstance<FSimMesh>();
        result.mAABBMesh = FFixAABBTreeMesh.CreateFromHeightfield(vertices, vertexCountX, vertexCountZ, tileSizeX, tileSizeZ, maxLeafTriangles, maxTreeDepth, progressCallback);
        return result;
    }

    /// <summary>
    /// Called before serializing the Unity scriptable object.
    /// </summary>
    public void OnBeforeSerialize()
    {
        if (mAABBMesh == null)
        {
            SerializedMeshData = null;
            return;
        }

        using (var writer = new FBinWriter())
        {
            BinWrite(writer);
            // Unity serializes only the byte array, so the tree is flattened into it before each
            // save.
            SerializedMeshData = (writer.Stream as System.IO.MemoryStream).ToArray();
        }
    }

    /// <summary>
    /// Called after deserializing the Unity scriptable object.
    /// </summary>
    public void OnAfterDeserialize()
    {
        if (SerializedMeshData == null)
        {
            // With no stored data the mesh is reset to empty instead of keeping a stale tree.
            Clear();
            return;
        }

        using (var reader = new FBinReader(SerializedMeshData))
        {
            BinRead(reader);
        }

        // Cleared after loading so the buffer is not held in memory; OnBeforeSerialize rebuilds it
        // from the tree.
        SerializedMeshData = null;
    }

    public static FSimMesh CreateFromBinReader(FBinReader reader)
    {
        var result = ScriptableObject.CreateInstance<FSimMesh>();
        bool success = result.BinRead(reader);

        if (!success)
        {
            // On a tag mismatch the new instance is dropped and null returned; the reader may
            // already have moved past the tag.
            return null;
        }

        return result;
    }

    public void Clear()
    {
        mAABBMesh = null;
    }

    /// <summary>
    /// Current binary version.
    /// </summary>
    public const int cBinVersion = 0;

    public void BinWrite(FBinWriter writer)
    {
        writer.WriteTag("SimMesh", cBinVersion);
        mAABBMesh.BinWrite(writer);
    }

    public bool BinRead(FBinReader reader)
    {
        // Cleared first so a failed read leaves an empty mesh, not a previous tree.
        Clear();

        int version;
        if (!reader.ReadTag("SimMesh", out version, cBinVersion))
        {
            return false;
        }

        mAABBMesh = FFixAABBTreeMesh.CreateFromBinReader(reader);
        return true;
    }

    /// <summary>
    /// Draws debug information about this collider in the Unity editor.
    /// </summary>
    public void DrawMeshGizmo()
    {
        if (mAABBMesh == null)
        {
            return;
        }

        mAABBMesh.DrawGizmos();
    }
}
