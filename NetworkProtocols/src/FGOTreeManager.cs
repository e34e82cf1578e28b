using UnityEngine;

public partial class FGOTreeManager
{		
	// temporary item by which we select an existing item
	public static FGOTreeItemInterface mTempItem;
	
	/// <summary>
	/// Static, so one attachment phase is shared by every tree.
	/// </summary>
	public static bool mAttachmentPhase;
	/// <summary>
	/// Static placement position, shared by every tree.
	/// </summary>
	public static Vector3 mPosition;
}
