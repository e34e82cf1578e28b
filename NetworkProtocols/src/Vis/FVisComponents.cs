/*
 * Declares MonoBehaviour types with no fields or methods, so prefabs carrying these components
 * find a matching class that does nothing. FExplosionForceInArea alone derives from FForceInArea
 * and takes on whatever that class does.
 */
using UnityEngine;

// Components that the game's prefabs carry, named in FTypeReferenceHelper so the build keeps them.
public class FRotateVisWorldSpeed : MonoBehaviour { }
public class FMaterialCleanup : MonoBehaviour { }
public class FGibSpawner : MonoBehaviour { }
public class FBeamRenderer : MonoBehaviour { }
public class FExplosionForceInArea : FForceInArea { }
public class FUnitActionPointsIndicator : MonoBehaviour { }
public class FDamageable : MonoBehaviour { }
public class FDamageablePoint : MonoBehaviour { }
public class FBounceVisWorldSpeed : MonoBehaviour { }
public class FImpactPoints : MonoBehaviour { }
public class HUDFPS2 : MonoBehaviour { }
public class VisAnimHandler : MonoBehaviour { }
public class FBecomeDebris : MonoBehaviour { }
public class FWindClothController : MonoBehaviour { }
public class FAnimToCurveHelper : MonoBehaviour { }
public class FRotateForever : MonoBehaviour { }
public class FQuad : MonoBehaviour { }
public class FSpider : MonoBehaviour { }
