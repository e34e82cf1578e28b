using UnityEngine;

//******************
//FGOTreeItemInterfaceGhost
//******************
	///<summary>
	///A light version of the GOTree interface used by Ghost objects. Used so we can have relationship and other aspect data without having the full class.
	///</summary>
public class FGOTreeItemInterfaceGhost : FGOTreeItemInterface
{
	/// <summary>
	/// Auto-properties start at default values: clear colours, left facing false, vanity ID zero
	/// and a null suffix until a caller assigns them.
	/// </summary>
	public FGOTreeItemInterfaceGhost()
	{

	}

	public Color PlayerColor
	{
		get;
		set;
	}
	public Color PlayerColorB
	{
		get;
		set;
	}
	public Relationship Relationship
	{
		get;
		set;
	}
	public bool IsLeftFacing
	{
		get;
		set;
	}
	public int CrystalVanityID
	{
		get;
		set;
	}
	public string VanitySuffix
	{
		get;
		set;
	}
}
