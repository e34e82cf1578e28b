/*
 * Declares one protected field for each of a set of Unity engine types, trail effect types from
 * the library imported below, and project component types. The class has no constructor or
 * methods, so every field keeps its default null. Its effect is only that this file names each of
 * these types and depends on all of them.
 */
using UnityEngine;

using PigeonCoopToolkit.Effects.Trails;


public class FTypeReferenceHelper
{
/// <summary>
/// Engine type fields carry their namespace in the name with the dot as an underscore, so Transform
/// from UnityEngine becomes mRefToUnityEngine_Transform.
/// </summary>
protected Transform       mRefToUnityEngine_Transform;
protected GameObject      mRefToUnityEngine_GameObject;
/// <summary>
/// Project types use their bare name after the prefix, e.g. mRefToFForceInArea for FForceInArea.
/// </summary>
protected FForceInArea    mRefToFForceInArea;
protected ParticleSystem  mRefToUnityEngine_ParticleSystem;
protected Material        mRefToUnityEngine_Material;
protected Texture2D       mRefToUnityEngine_Texture2D;
protected Projector       mRefToUnityEngine_Projector;
protected Mesh            mRefToUnityEngine_Mesh;
protected Shader          mRefToUnityEngine_Shader;
protected ParticleSystemRenderer mRefToUnityEngine_ParticleSystemRenderer;
protected FRotateVisWorldSpeed mRefToFRotateVisWorldSpeed;
protected MeshFilter            mRefToUnityEngine_MeshFilter;
protected MeshRenderer          mRefToUnityEngine_MeshRenderer;
protected FMaterialCleanup      mRefToFMaterialCleanup;
protected FGibSpawner           mRefToFGibSpawner;
/// <summary>
/// Trail library types follow the same pattern with every dot of PigeonCoopToolkit.Effects.Trails
/// turned into an underscore. SmoothTrail, Trail and SmokeTrail are the three types taken from it.
/// </summary>
protected SmoothTrail           mRefToPigeonCoopToolkit_Effects_Trails_SmoothTrail;
protected TrailRenderer         mRefToUnityEngine_TrailRenderer;
protected Trail                 mRefToPigeonCoopToolkit_Effects_Trails_Trail;
protected FBeamRenderer         mRefToFBeamRenderer;
protected Animation             mRefToUnityEngine_Animation;
protected SkinnedMeshRenderer   mRefToUnityEngine_SkinnedMeshRenderer;
protected Avatar                mRefToUnityEngine_Avatar;
protected AnimationClip         mRefToUnityEngine_AnimationClip;
protected Animator              mRefToUnityEngine_Animator;
protected Light                mRefToUnityEngine_Light;
protected Cubemap               mRefToUnityEngine_Cubemap;
protected FExplosionForceInArea mRefToFExplosionForceInArea;
protected Rigidbody                mRefToUnityEngine_Rigidbody;
protected BoxCollider              mRefToUnityEngine_BoxCollider;
protected FUnitActionPointsIndicator mRefToFUnitActionPointsIndicator;
protected CapsuleCollider       mRefToUnityEngine_CapsuleCollider;
protected FDamageable           mRefToFDamageable;
protected FDamageablePoint      mRefToFDamageablePoint;
protected FBounceVisWorldSpeed mRefToFBounceVisWorldSpeed;
protected FImpactPoints           mRefToFImpactPoints;
protected SphereCollider       mRefToUnityEngine_SphereCollider;
protected Font                     mRefToUnityEngine_Font;
protected TextMesh                 mRefToUnityEngine_TextMesh;
/// <summary>
/// HUDFPS2 and VisAnimHandler are named without a namespace part or an F prefix; they are resolved
/// through the usings above like the rest.
/// </summary>
protected HUDFPS2                      mRefToHUDFPS2;
protected SmokeTrail mRefToPigeonCoopToolkit_Effects_Trails_SmokeTrail;
protected VisAnimHandler          mRefToVisAnimHandler;
protected MeshCollider               mRefToUnityEngine_MeshCollider;
protected FBecomeDebris        mRefToFBecomeDebris;
protected Cloth                  mRefToUnityEngine_Cloth;
protected FWindClothController mRefToFWindClothController;
protected FAnimToCurveHelper mRefToFAnimToCurveHelper;
protected FRotateForever mRefToFRotateForever;
protected FQuad mRefToFQuad;
/// <summary>
/// To add another type to this set, declare one more protected field of that type, following the
/// same naming pattern.
/// </summary>
protected FSpider mRefToFSpider;
} // End FTypeReferenceHelper
