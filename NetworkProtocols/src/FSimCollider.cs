using UnityEngine;

/// <summary>
/// A class that represents a static physics mesh for intersection in the sim.
/// </summary>
public class FSimCollider : MonoBehaviour, ISerializationCallbackReceiver
{
    /// <summary>
    /// If true, this collider can be walked on and positions will be mapped to the top triangle.
    /// </summary>
    public bool IsWalkable = false;

    public string CollideWithProjectileType = "All";

    [HideInInspector]
    public FSimMesh SimMesh = null;

    [HideInInspector]
    protected FFixTransform mSimTransform;

    protected FixMatrix4x4 mInverseTransformMatrix;

    /// <summary>
    /// Gets or sets the simulation transform for this collider.
    /// </summary>
    public FFixTransform SimTransform
    {
        get
        {
            return mSimTransform;
        }
        set
        {
            mSimTransform = value;
            // The inverse is cached here so ray tests don't invert the matrix each call; assigning
            // mSimTransform directly would leave it stale.
            mInverseTransformMatrix = mSimTransform.Matrix.inverse;
        }
    }

    [HideInInspector]
    public byte[] SerializedData = null;

    protected bool mShowGizmos = false;

    /// <summary>
    /// If true, display debug information regarding this collider.
    /// </summary>
    public bool ShowGizmos
    {
        get
        {
            return mShowGizmos;
        }
        set
        {
            mShowGizmos = value;
        }
    }

    /// <summary>
    /// Called before serializing the Unity scriptable object.
    /// </summary>
    public void OnBeforeSerialize()
    {
    }

    /// <summary>
    /// Called after deserializing the Unity scriptable object.
    /// </summary>
    public void OnAfterDeserialize()
    {
        if (SerializedData == null)
        {
            return;
        }

        // The bytes are kept after reading: OnBeforeSerialize writes nothing, so a later save or
        // copy serializes them again.
        using (var reader = new FBinReader(SerializedData))
        {
            BinRead(reader);
        }
    }

    public void Awake()
    {
    }

    /// <summary>
    /// Writes the component to the given binary writer.
    /// </summary>
    public void BinWrite(FBinWriter writer)
    {
        // Only the transform is written; the mesh reference is not part of this binary form.
        SimTransform.BinWrite(writer);
    }

    /// <summary>
    /// Reads the component from the given binary reader.
    /// </summary>
    public void BinRead(FBinReader reader)
    {
        SimTransform = FFixTransform.CreateFromBinReader(reader);
    }


    /// <summary>
    /// Handles drawing gizmos when this object is selected.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        if (SimMesh != null && mShowGizmos)
        {
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = Color.blue;
            SimMesh.DrawMeshGizmo();
        }
    }

    /// <summary>
    /// Determines if the given ray intersects the mesh.
    /// </summary>
    /// <param name="rayOrigin">The starting point of the ray.</param>
    /// <param name="rayDirectionNormalized">The normalized direction of the ray.</param>
    /// <param name="intersectionPoint">The intersection point, if any.</param>
    public bool RayIntersect(FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, ref FixVector3 intersectionPoint)
    {
        // The ray is moved into the mesh's local space, so the mesh test works without knowing the
        // collider's placement.
        rayOrigin = mInverseTransformMatrix.MultiplyPoint(rayOrigin);
        // MultiplyVector ignores translation, which a direction must not receive. Under a scaled
        // transform the result may no longer be unit length.
        rayDirectionNormalized = mInverseTransformMatrix.MultiplyVector(rayDirectionNormalized);

        // SimMesh must be set before this is called; it is not null-checked here.
        bool result = SimMesh.RayIntersect(rayOrigin, rayDirectionNormalized, ref intersectionPoint);
        if (!result)
        {
            return false;
        }

        // The hit is found in local space and mapped back with the forward matrix, so callers get
        // a world-space point.
        intersectionPoint = mSimTransform.Matrix.MultiplyPoint(intersectionPoint);
        return true;
    }
}
