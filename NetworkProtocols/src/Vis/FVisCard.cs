using System.Collections.Generic;
using TangoSim;
using UnityEngine;

/// <summary>
/// A card as the UI shows it: its frame and portrait, its name, and with full details its type and the
/// unit's stats. Art is named, the engine draws it.
/// </summary>
public class FVisCard : FNode
{
	public enum Modes { Collection, Self, Enemy }
	public enum DetailModes { None, Full }

	public static readonly Vector2 cSizeFullDetails = new Vector2(300f, 420f);
	public static readonly Vector2 cSizeNoDetails = new Vector2(300f, 360f);

	// The unit-state lines' layout: their heights and point sizes.
	public float mUnitStateDefaultY = 42f;
	public float mUnitStateLargeY = 42f;
	public float mUnitStateSmallY = 32f;
	public float mUnitStateTextLarge = 36f;
	public float mUnitStateTextSmall = 28f;
	protected float mUnitStateX = 256f;

	protected FSprite mFrame;
	protected FSprite mPortrait;
	protected FLabel mNameLabel;
	protected FLabel mTypeLabel;
	protected FUICollider mCollider;
	protected Modes mMode;
	protected DetailModes mDetailMode;

	public FVisCard(string name, FSimCard simCard, Modes mode, DetailModes detailMode, bool useCollider) : base(name)
	{
		mMode = mode;
		mDetailMode = detailMode;
		mFrame = new FSprite(name + ".Frame", "CardFrame.png");
		mFrame.SetParent(this);
		mPortrait = new FSprite(name + ".Portrait", string.Empty);
		mPortrait.SetParent(this);
		mNameLabel = new FLabel(name + ".Name", "DefaultStyleStroke", string.Empty, 32f);
		mNameLabel.SetParent(this);
		mTypeLabel = new FLabel(name + ".Type", "DefaultStyleLight", string.Empty, 24f);
		mCollider = new FUICollider(name + ".Collider");
		EnableCollider(useCollider);
		if (simCard != null)
			SetSimProtoCard(simCard, simCard.ProtoCard);
	}

	public FSimProtoCard SimProtoCard { get; protected set; }
	public FSimCard SimCard { get; protected set; }
	public FUICollider Collider { get { return mCollider; } }

	/// <summary>The glow effect of a card of that kind, e.g. around it while a flow points at it.</summary>
	public static string GetGlowPrefabPath(FSimProtoCard card)
	{
		return card != null && card.IsTag("SpellCard") ? "Prefabs/UI/FXCardGlowSpell" : "Prefabs/UI/FXCardGlow";
	}

	public void SetSimProtoCard(FSimCard simCard, FSimProtoCard protoCard)
	{
		SimCard = simCard;
		SimProtoCard = protoCard;
		mFrame.SetSprite(protoCard == null ? "CardFrame.png" : "CardFrame.Rarity" + protoCard.Rarity + ".png");
		mPortrait.SetSprite(protoCard == null ? string.Empty : protoCard.Icon);
		mNameLabel.Text = protoCard == null ? string.Empty : FLoc.GetString(protoCard.Name + ".VisibleName");
		mTypeLabel.Text = protoCard == null ? string.Empty : FLoc.GetString("CardType." + protoCard.GetCardTypeString());
	}

	/// <summary>Shows a card (or the unit on the board it stands for) in a mode.</summary>
	public void SetUnit(FSimProtoCard protoCard, FSimUnit unit, bool animate, Modes mode)
	{
		mMode = mode;
		SetSimProtoCard(null, protoCard);
	}

	public void SetDetailMode(DetailModes detailMode) { mDetailMode = detailMode; }

	public void EnableCollider(bool enable)
	{
		if (enable)
			mCollider.SetParent(this);
		else
			mCollider.Unparent();
	}

	/// <summary>Sizes the card for its detail mode and places its parts.</summary>
	public void Layout()
	{
		Vector2 size = mDetailMode == DetailModes.Full ? cSizeFullDetails : cSizeNoDetails;
		SetExtents(Position.x - size.x / 2f, Position.y - size.y / 2f, size.x, size.y);
		mFrame.ExpandToFill(this);
		mPortrait.DockInside(this, InnerDock.Top, new Vector2(size.x - 32f, size.x - 32f), 0f, -16f);
		mNameLabel.DockInside(this, InnerDock.Bottom, new Vector2(size.x - 32f, 48f), 0f, mDetailMode == DetailModes.Full ? 72f : 16f);
		if (mDetailMode == DetailModes.Full)
		{
			mTypeLabel.SetParent(this);
			mTypeLabel.DockInside(this, InnerDock.Bottom, new Vector2(size.x - 32f, 40f), 0f, 24f);
		}
		else
			mTypeLabel.Unparent();
		if (mCollider.HasParent)
			mCollider.ExpandToFill(this);
	}

	public void SetUnitStateX(float width) { mUnitStateX = width; }

	/// <summary>Lists the unit's stats (a board unit's current ones, else its proto's) as lines of the stack.</summary>
	public void SetupUnitState(FLineStackNode stack, FSimUnit unit, FSimProtoUnit protoUnit)
	{
		stack.ClearStack(true);
		if (unit == null && protoUnit == null)
			return;
		List<string> lines = new List<string>
		{
			FLoc.Format("UnitState.Hitpoints", unit != null ? unit.Hitpoints : protoUnit.BaseHitpoints),
			FLoc.Format("UnitState.Damage", unit != null ? unit.GetDamage() : protoUnit.BaseDamage),
		};
		foreach (string line in lines)
			stack.StackChild(new FLabel(stack.Name + ".Line", stack.DefaultFont, line, stack.DefaultPointSize), new Vector2(Mathf.Min(mUnitStateX, stack.DefaultSize.x), mUnitStateDefaultY));
	}
}
