using System;
using TangoMeta;
using UnityEngine;

/// <summary>One revealed reward: a card with its name, or a resource with its icon and amount.</summary>
public class FRewardRevealNode : FNode
{
	public enum Modes { None, Card, Resource, Other }

	public static readonly Vector2 cDefaultRewardNodeSize = new Vector2(280f, 400f);
	public const float cResourceIconSize = 128f;

	FSprite mIcon;
	FLabel mLabel;

	public FRewardRevealNode(string name) : base(name)
	{
	}

	public Modes Mode { get; private set; }

	/// <summary>Shows the reward; a card the player did not own is marked new, and with fadeIn the node fades in.</summary>
	public void Setup(FMetaChange reward, Vector2 size, bool markNew, bool fadeIn)
	{
		FMetaChangeCard card = reward as FMetaChangeCard;
		FMetaChangeResource resource = reward as FMetaChangeResource;
		Mode = card != null ? Modes.Card : resource != null ? Modes.Resource : Modes.Other;
		string text = FLoc.GetString(reward.GetLootString()) + " x" + Math.Abs(reward.Quantity);
		if (markNew && card != null)
			text += " " + FLoc.GetString("RewardReveal.NewCard");
		mIcon = new FSprite(Name + ".Icon", resource != null ? resource.ResourceName + "Icon.png" : "CardBack.png");
		mIcon.SetParent(this);
		mIcon.DockInside(this, InnerDock.Top, resource != null ? new Vector2(cResourceIconSize, cResourceIconSize) : new Vector2(size.x, size.y - 64f));
		mLabel = new FLabel(Name + ".Text", "DefaultStyle", text, 40f);
		mLabel.SetParent(this);
		mLabel.DockInside(this, InnerDock.Bottom, new Vector2(size.x, 64f));
		if (fadeIn)
		{
			Alpha = 0f;
			AddAction(new FEntityActionTweenPropertyToFloat(0.3f, "Alpha", 1f));
		}
	}
}
