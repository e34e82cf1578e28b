/*
 * A node that fades itself in over half a second each time it is added to the stage. It draws two
 * black fade sprites, one docked at its top and one at its bottom, whose thickness scales with the
 * amount given at construction.
 */
using UnityEngine;

public class FVignetteNode : FNode
{
	protected FSprite mTopSprite = null;
	protected FSprite mBottomSprite = null;

	protected float mAmount = 10.0f;

	public FVignetteNode (string name, float amount) : base(name)
	{
		mAmount = amount;

		mTopSprite = new FSprite(Name + ".TopSprite", "BlackFade.png");
		mTopSprite.Color = Color.black;
		mTopSprite.Alpha = 0.65f;
		mTopSprite.SetParent(this);

		mBottomSprite = new FSprite(Name + ".BottomSprite", "BlackFade.png");
		mBottomSprite.Color = Color.black;
		mBottomSprite.Alpha = 0.75f;
		mBottomSprite.SetParent(this);
	}

	override public void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Clearing first makes a re-add restart the fade instead of stacking a second tween.
		RemoveAllActions();

		Alpha = 0.0f;
		AddAction(new FEntityActionTweenPropertyToFloat(0.5f, "Alpha", 1.0f));
	}

	override public void SelfResizeExtents()
	{
		base.SelfResizeExtents();

		// Sizes are given as (thickness, width) and the sprites turned 90 degrees afterwards, so
		// docking is done unrotated. For example, amount 10 gives a top strip 20 thick and a
		// bottom strip 60 thick.
		mTopSprite.Rotation = 0.0f;
		mBottomSprite.Rotation = 0.0f;

		mTopSprite.DockInside(this, InnerDock.T, new Vector2(mAmount * 2.0f, this.Extents.width), 0.0f, this.Extents.height / 2);
		mBottomSprite.DockInside(this, InnerDock.T, new Vector2(mAmount * 6.0f, this.Extents.width), 0.0f, -this.Extents.height / 2);

		mTopSprite.Rotation = 90.0f;
		mBottomSprite.Rotation = 90.0f;
	}
}
