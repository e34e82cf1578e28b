/*
 * Declares static fields shared by every FGOTreeManager instance: a builder table keyed by string,
 * a temporary tree instance, default mesh and base slot names, lists of texture, material and
 * colour replacement entries, a private LOD1 status map, and an enumeration flag with sets of
 * prefab names and animation definitions.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class FGOTreeManager
{
	public static Dictionary<string, FGOTreeBuilder> mBuilders = new Dictionary<string, FGOTreeBuilder>();

	public static FGOTreeInstance mTempTreeInstance = null;

	public static string mDefaultMeshName = null;

	public static string mBaseSlotName = null;

	public static List<FReplaceTextureEntry> mTempReplaceTextures = new List<FReplaceTextureEntry>();

	public static List<FReplaceMaterialEntry> mTempReplaceMaterials = new List<FReplaceMaterialEntry>();

	public static List<FTransformColorEntry> mTempTransformColors = new List<FTransformColorEntry>();

	private static Dictionary<string, bool> LOD1Status = new Dictionary<string, bool>();

	protected static bool mEnumerationMode = false;

	/// <summary>
	/// As a HashSet, this holds each prefab string at most once, so adding a duplicate leaves it
	/// unchanged.
	/// </summary>
	public static HashSet<string> mEnumeratedPrefabs = new HashSet<string>();

	public static HashSet<FAnimDef> mEnumeratedAnimDefs = new HashSet<FAnimDef>();
}
