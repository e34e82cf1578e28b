/*
 * A page listing a card's vanity options as buttons. SetData must run before the page is pushed:
 * it stores the card that Pick later uses and rebuilds the button stack. Each option's
 * availability is checked once, at SetData, against the player meta and stats, and locked options
 * get disabled buttons. Pick sends the option for the stored card's DBID and closes without
 * waiting for a reply.
 */
using System.Collections.Generic;
using TangoMeta;
using TangoSim;
using UnityEngine;

/// <summary>Picks a card's look (skin): its options, locked ones greyed; picking an unlocked one sets it through the command.</summary>
public class FPageVanityPicker : FPageShell
{
	protected FUITitleBar mTitleBar;
	protected FNodeStack mOptions;
	protected FSimProtoCard mCard;

	public FPageVanityPicker(string name) : base(name, null, true)
	{
		mTitleBar = new FUITitleBar(name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("VanityPicker.Title"));
		mTitleBar.SetCloseButton(TransitionOut, true);
		mTitleBar.SetParent(mDialog);
		mOptions = new FNodeStack(name + ".Options", FNodeStack.Modes.Vbox, 16f);
		mOptions.SetParent(mDialog);
	}

	/// <summary>Shows the card's options, each as a button.</summary>
	public void SetData(FSimProtoCard card, FProtoVanityCard vanityCard)
	{
		mCard = card;
		mTitleBar.SetTitle(FLoc.Format("VanityPicker.Title", FLoc.GetString(card.Name + ".VisibleName")));
		mOptions.ClearStack(true);
		// Stats stay null when there is no stats manager, and the availability check receives that
		// null.
		FMetaRequirementData data = new FMetaRequirementData { PlayerMeta = FApp.PlayerMeta, PlayerStats = FApp.MetaManager.GetStatsManager() == null ? null : FApp.MetaManager.GetStatsManager().PlayerStatsReadable };
		foreach (KeyValuePair<int, FProtoVanityCardOption> option in vanityCard.VanityOptions)
		{
			// Copied into a local so each button's lambda keeps its own option id.
			int optionDBID = option.Key;
			FUIButton button = FUI.Buttons.AllocateStandardButton2("Vanity." + option.Value.Name, (b, touch) => Pick(optionDBID));
			button.Enable(FApp.PlayerMeta.GetCardVanityOptionAvailable(data, vanityCard, optionDBID));
			mOptions.StackChild(button, new Vector2(500f, 96f));
		}
	}

	protected void Pick(int optionDBID)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.MetaManager.CallSetVanityOption(mCard.DBID, optionDBID);
		TransitionOut();
	}

	public override void LayoutPage()
	{
		Vector2 size = new Vector2(640f, 640f);
		mDialog.DockInside(this, InnerDock.Center, size);
		mTitleBar.Layout(new Vector2(size.x, FUITitleBar.cDefaultHeight));
		mTitleBar.DockInside(mDialog, InnerDock.Top, size.x, FUITitleBar.cDefaultHeight);
		// Centred 32 below the middle at the stack's current size, so layout has to follow
		// SetData; HandleAddedToStage keeps that order.
		mOptions.DockInside(mDialog, InnerDock.Center, mOptions.Size, 0f, -32f);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();
		TransitionIn();
	}
}
