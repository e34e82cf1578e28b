/*
 * Pushes non-kinematic rigidbodies near this object. In one-time mode it applies once, a frame
 * after Start, and then removes the component. In continuous mode it applies every physics step
 * and advances the elapsed time read by the force curve. Each Apply gathers bodies overlapping a
 * sphere and measures the distance from each body's closest bounds point to the centre or capsule
 * axis. It then picks a direction, scales it by falloff and magnitude, and adds the force at that
 * contact point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FForceInArea : MonoBehaviour
{
    public enum AreaTypes
    {
        Sphere,
        Capsule,
        Box
    }

    public enum ApplicationTypes
    {
        OneTimeImpulse,
        ContinuousForce
    }

    public enum CurveType
    {
        Constant,
        Curve
    }

    public enum FalloffModes
    {
        None,
        DistanceFromCenter
    }

    public enum ForceShapes
    {
        Linear,
        AwayFromCenter
    }

    public AreaTypes AreaType;
    public ApplicationTypes ApplicationType;
    public CurveType ForceCurveType;
    [Range(0,1)]    
    public float UpwardOffset;
    public Transform ForceDirection;
    protected double mElapsedTime;
    
	public float Radius = 1, Length = 1, Width = 1, Height = 1;
    public FalloffModes FalloffMode = FalloffModes.DistanceFromCenter;
    public float Force = 5;
    public AnimationCurve ForceCurve = AnimationCurve.Linear(0, 10, 10, 10);
    public ForceShapes ForceShape = ForceShapes.AwayFromCenter;
    
    public void Start()
    {
        if (ApplicationType == ApplicationTypes.OneTimeImpulse)
            StartCoroutine(StartupOneShot());
    }

    protected IEnumerator StartupOneShot()
    {
        // Yields one frame before applying, then destroys only this component and leaves the
        // GameObject in place.
        yield return null;
        FireOneShot();
        Destroy(this);
    }

    public void FireOneShot()
    {
        Apply();
    }

    public void FixedUpdate()
    {
        if (ApplicationType == ApplicationTypes.OneTimeImpulse) return;

        // Elapsed time advances only in continuous mode, so one-time mode evaluates the curve at
        // 0.
        mElapsedTime += Time.fixedDeltaTime;
        Apply();
    }

    public void Apply()
    {
        // Both modes use ForceMode.Force, so the one-time path also adds a normal force for a
        // single call rather than an impulse.
        ForceMode forceMode = ForceMode.Force;
        HashSet<Rigidbody> affectedRigidBodies = GetAffectedRigidBodies();
        foreach (Rigidbody rb in affectedRigidBodies)
        {
            Vector3 contactPoint = rb.ClosestPointOnBounds(transform.position);
            Vector3 referencePoint = transform.position;
            Vector3 direction;

            float distanceToCenter = GetDistanceToCenter(contactPoint, out referencePoint);
            
            if (ForceShape == ForceShapes.Linear)
            {
                if (ForceDirection != null)
                    direction = ForceDirection.forward;
                else
                    direction = transform.forward;
            }
            else
            {
                // Points from the sphere centre or nearest capsule-axis point toward the contact.
                // Within 0.01 of it the direction falls back to up, which avoids dividing by a
                // near-zero length.
                direction = contactPoint - referencePoint;
                float dirMdg = direction.magnitude;
                if (distanceToCenter >= 0.01f)
                    direction *= 1 / dirMdg;
                else
                    direction = Vector3.up;
            }

            float falloff = 1.0f;
            if (FalloffMode == FalloffModes.DistanceFromCenter)
            {
                // Example: with Radius 4, a distance of 1 gives falloff 0.75, and any distance of
                // 4 or more gives 0.
                falloff = 1f - Mathf.Min(distanceToCenter / Radius, 1);
            }

            float forceMagnitude;
            if (ForceCurveType == CurveType.Constant)
                forceMagnitude = Force;
            else
                forceMagnitude = ForceCurve.Evaluate((float)mElapsedTime);

            // UpwardOffset 0 keeps the direction and 1 fully replaces it. For a negative magnitude
            // the blend target is down, and multiplying by the negative magnitude turns that tilt
            // upward again.
            direction = Vector3.Slerp(direction, forceMagnitude >= 0 ? Vector3.up : Vector3.down, UpwardOffset);
            rb.AddForceAtPosition(direction * falloff * forceMagnitude, contactPoint, forceMode);
        }
    }

    public float GetDistanceToCenter(Vector3 distanceFromPoint, out Vector3 point)
    {
        point = transform.position;
        switch (AreaType)
        {
            case AreaTypes.Sphere: return Vector3.Distance(distanceFromPoint, transform.position);
            // The capsule axis runs along forward from Radius behind the centre to Length + Radius
            // in front, and point receives the nearest axis position.
            case AreaTypes.Capsule: return FUtil.DistanceToLineSegment(distanceFromPoint,
                                                transform.position - (transform.forward * Radius),
                                                transform.position + (transform.forward * (Length + Radius)),
                                                out point);
            // Box areas report distance 0, so they get full falloff and the straight-up fallback
            // direction when shaped AwayFromCenter.
            default: return 0;
        }
    }

    public HashSet<Rigidbody> GetAffectedRigidBodies()
    {
        HashSet<Rigidbody> rigidBodies = new HashSet<Rigidbody>();

        // Capsules still gather candidates from a sphere of Radius around the centre, not along
        // the full axis.
        if (AreaType == AreaTypes.Sphere || AreaType == AreaTypes.Capsule)
            AddColliders(Physics.OverlapSphere(transform.position, Radius), rigidBodies);

        if (AreaType == AreaTypes.Box)
            AddColliders(Physics.OverlapSphere(transform.position, 0.5f * Mathf.Max(Mathf.Max(Width, Height), Length)), rigidBodies);

        return rigidBodies;
    }

    protected void AddColliders(Collider[] colliders, HashSet<Rigidbody> rigidBodies)
    {
        for (int i = 0; i < colliders.Length; i++)
        {
            // Colliders on child objects count toward their parent's body, and the HashSet applies
            // a body with several colliders only once.
            Rigidbody rb = colliders[i].gameObject.GetComponentInParent<Rigidbody>();
            if (rb != null && !rb.isKinematic)
                rigidBodies.Add(rb);
        }
    }
}
