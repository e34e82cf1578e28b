using UnityEngine;

/// <summary>An avatar event flying over the home page; it pops when it arrives.</summary>
public class FMatchmakingAvatarEventNode : FNode
{
	public FMatchmakingAvatarEventNode(string name) : base(name) { }

	/// <summary>A short pop of its scale.</summary>
	public void DoSpawnAnim()
	{
		AddAction(new FEntityActionSequence(new FEntityActionTweenPropertyToFloat(0.1f, "Scale", Scale * 1.2f), new FEntityActionTweenPropertyToFloat(0.1f, "Scale", Scale)));
	}
}

/// <summary>One player searching for a match: an avatar in a frame, with a searching mark.</summary>
public class FMatchmakingAvatarHolder : FMatchmakingAvatarEventNode
{
	public static readonly Vector2 cTotalSize = new Vector2(160f, 160f);
	readonly FSprite mAvatar;
	readonly FSprite mSearching;

	public FMatchmakingAvatarHolder(string name, string icon, bool searching) : base(name)
	{
		mAvatar = new FSprite(name + ".Avatar", icon);
		mAvatar.SetParent(this);
		mSearching = new FSprite(name + ".Searching", "MatchmakingSearching.png");
		Init(icon, searching);
	}

	public void Init(string icon, bool searching)
	{
		mAvatar.SetSprite(icon);
		if (searching)
			mSearching.SetParent(this);
		else
			mSearching.Unparent();
	}

	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		mAvatar.ExpandToFill(this);
		mSearching.DockInside(this, InnerDock.BottomRight, new Vector2(48f, 48f));
	}
}

/// <summary>Two players in a duel: their avatars either side of a versus mark.</summary>
public class FMatchmakingDuelHolder : FMatchmakingAvatarEventNode
{
	public static readonly Vector2 cSize = new Vector2(360f, 160f);
	readonly FSprite mAvatar1;
	readonly FSprite mAvatar2;
	readonly FSprite mVersus;

	public FMatchmakingDuelHolder(string name, string icon1, string icon2) : base(name)
	{
		mAvatar1 = new FSprite(name + ".Avatar1", icon1);
		mAvatar1.SetParent(this);
		mAvatar2 = new FSprite(name + ".Avatar2", icon2);
		mAvatar2.SetParent(this);
		mVersus = new FSprite(name + ".Versus", "Versus.png");
		mVersus.SetParent(this);
	}

	public void Init(string icon1, string icon2)
	{
		mAvatar1.SetSprite(icon1);
		mAvatar2.SetSprite(icon2);
	}

	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		mAvatar1.DockInside(this, InnerDock.Left, new Vector2(Size.y, Size.y));
		mAvatar2.DockInside(this, InnerDock.Right, new Vector2(Size.y, Size.y));
		mVersus.DockInside(this, InnerDock.Center, new Vector2(64f, 64f));
	}
}
