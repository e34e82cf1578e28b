/*
 * The crafting UI and two small data holders. FCraftingItem pairs an id with the first station
 * ready to use, and FCraftingMetaChangeDesc pairs a possible change with a weight. FPageCrafting
 * lists every owned station as a button and rebuilds the list once a second from HandleUpdate.
 * Each button either collects a finished craft or offers to finish a running one now.
 * HandleRecipeButtonPress starts a craft and pushes the crafting page on success. On the home
 * page, FPanelCraftingSimple's slots each show the first active station; a tap collects it or
 * opens the crafting page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using TangoMeta;
using TangoSim;
using UnityEngine;

/// <summary>A recipe or egg to craft with the player's free crafting station (the recipe's or egg's DBID).</summary>
public class FCraftingItem
{
	public FCraftingStation CraftingStation { get; private set; }
	public FProtoRecipe ProtoRecipe { get; private set; }
	public FProtoEgg ProtoEgg { get; private set; }

	public static FCraftingItem Create(int dbid)
	{
		// The station is null when no owned station is ReadyToUse. The same id is looked up both
		// as a recipe and as an egg, and callers read whichever applies.
		return new FCraftingItem
		{
			CraftingStation = FApp.PlayerMeta.OwnedCraftingStations.Values.FirstOrDefault(s => s.ReadyToUse),
			ProtoRecipe = FMeta.CraftingManager.GetProtoRecipeByDBID(dbid),
			ProtoEgg = FMeta.CraftingManager.GetProtoEggByDBID(dbid),
		};
	}
}

/// <summary>A possible result of a loot table with its weight.</summary>
public class FCraftingMetaChangeDesc
{
	public FMetaChange MetaChange;
	public int Weight;
}

/// <summary>The player's crafting stations: each one's state (free, crafting a card with the time left, done), with Collect and Finish Now.</summary>
public class FPageCrafting : FPageShell
{
	protected FUITitleBar mTitleBar;
	protected FSprite mHeadmaster;
	protected FNodeStack mStations;
	/// <summary>
	/// Seconds until the next rebuild. Refresh sets it to 1 and HandleUpdate counts it down.
	/// </summary>
	protected float mRefreshTime;

	public FPageCrafting(string name) : base(name, null, true)
	{
		mTitleBar = new FUITitleBar(name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("Crafting.Title"));
		mTitleBar.SetCloseButton(TransitionOut, true);
		mTitleBar.SetParent(mDialog);
		mHeadmaster = new FSprite(name + ".Headmaster", "Headmaster.png");
		mHeadmaster.SetParent(mDialog);
		mStations = new FNodeStack(name + ".Stations", FNodeStack.Modes.Vbox, 16f);
		mStations.SetParent(mDialog);
	}

	/// <summary>Starts crafting the card with the recipe at the station, then shows the crafting page.</summary>
	public static void HandleRecipeButtonPress(string stationGUID, FProtoRecipe recipe, FSimProtoCard card)
	{
		FCraftingStation station = FApp.PlayerMeta.GetCraftingStation(stationGUID);
		// When the GUID matches no station, slot 0 is sent. The page is pushed only on success and
		// only when it is not already on stage, so a second craft does not push it twice.
		FApp.MetaManager.CallCraftingStart(stationGUID, recipe.DBID, -1, card.DBID, station == null ? 0 : station.CraftingSlot, (command, result) =>
		{
			if (result.WasSuccessful() && !FApp.HUD.PageCrafting.OnStage)
				FApp.HUD.PushPage(FApp.HUD.PageCrafting, true);
		});
	}

	/// <summary>The teaching flows show their own speaker.</summary>
	public void MakeHeadmasterInvisible() { mHeadmaster.Visible = false; }

	public override void LayoutPage()
	{
		Vector2 size = new Vector2(900f, 700f);
		mDialog.DockInside(this, InnerDock.Center, size);
		mTitleBar.Layout(new Vector2(size.x, FUITitleBar.cDefaultHeight));
		mTitleBar.DockInside(mDialog, InnerDock.Top, size.x, FUITitleBar.cDefaultHeight);
		mHeadmaster.DockInside(mDialog, InnerDock.BottomLeft, new Vector2(256f, 256f));
		// Layout ends with a rebuild, so the station list is docked inside the freshly sized
		// dialog.
		Refresh();
	}

	/// <summary>The first time the page opens, the random-crafting teaching hands out its gems and ink.</summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Each opening shows the headmaster again, undoing an earlier MakeHeadmasterInvisible.
		mHeadmaster.Visible = true;
		LayoutPage();
		TransitionIn();
		if (FApp.PlayerMeta == null)
			return;
		// Gems are checked against the gems flag, and every other resource type against the ink
		// flag. Each one not yet looted is claimed for the amount in the table.
		foreach (KeyValuePair<ResourceType, int> resource in FMeta.GameVariables.TeachingResources)
			if (!(resource.Key == ResourceType.Gems ? FApp.PlayerMeta.HasLootedRandomCraftingGems : FApp.PlayerMeta.HasLootedRandomCraftingInk))
				FApp.MetaManager.CallCollectTeachingResource(resource.Key, resource.Value, null);
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		// Unity's Time.deltaTime is scaled time, so the one-second refresh follows the time scale.
		mRefreshTime -= Time.deltaTime;
		if (mRefreshTime <= 0f)
			Refresh();
	}

	/// <summary>A line per station, rebuilt each second for the time left.</summary>
	protected void Refresh()
	{
		mRefreshTime = 1f;
		// The whole list is rebuilt, so each button's text and closure always belong to the
		// current station object.
		mStations.ClearStack(true);
		if (FApp.PlayerMeta == null)
			return;
		foreach (FCraftingStation station in FApp.PlayerMeta.OwnedCraftingStations.Values)
		{
			FSimProtoCard card = FSimProtoCardManager.GetProtoCardByDBID(station.CardDBID);
			// A free station says so. Otherwise the text names the card (empty when its id is
			// unknown) and the time left, using the done or crafting format.
			string text = station.ReadyToUse ? FLoc.GetString("Crafting.StationFree")
				: FLoc.Format(station.Complete ? "Crafting.StationDone" : "Crafting.StationCrafting", card == null ? string.Empty : FLoc.GetString(card.Name + ".VisibleName"), station.EndTime.GetTimeLeft());
			FUIButton button = FUI.Buttons.AllocateStandardButton2(text, (b, touch) =>
			{
				// Complete is checked first. A free station's button does nothing. Finish Now
				// passes the station's GUID to the dialog, whose confirm button runs
				// DoFastForward.
				if (station.Complete)
					FCraftingHelper.CollectCrafting();
				else if (!station.ReadyToUse)
					FApp.HUD.OpenCraftingFFDialog(FLoc.GetString("CraftingStation.FinishNowTitle"), string.Empty, FLoc.GetString("YesButton"), FCraftingHelper.DoFastForward,
						FLoc.GetString("CancelButton"), null, null, null, station.StationGUID, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
			});
			mStations.StackChild(button, new Vector2(700f, 96f));
		}
		// Docked after filling, so centring uses the stack's final size.
		mStations.DockInside(mDialog, InnerDock.Center, mStations.Size);
	}
}

/// <summary>The home page's crafting panel: the first station's state; a tap collects a finished craft or opens the crafting page.</summary>
public class FPanelCraftingSimple : FNode
{
	protected FSlicedSprite mBackground;
	protected FLabel mTitle;
	protected FPanelCraftingSimpleItem[] mItems;

	public FPanelCraftingSimple(FNode parent, string name, int numItems) : base(name)
	{
		mBackground = new FSlicedSprite(name + ".Background", "FrameLight3.png");
		mBackground.SetParent(this);
		mTitle = new FLabel(name + ".Title", "DefaultStyleStroke", FLoc.GetString("Crafting.Title"), 36f);
		mTitle.SetParent(this);
		mItems = new FPanelCraftingSimpleItem[numItems];
		// GetTeachingItem reads slot 0, so it needs numItems of at least 1.
		for (int i = 0; i < numItems; i++)
		{
			mItems[i] = new FPanelCraftingSimpleItem(name + ".Item" + i);
			mItems[i].SetParent(this);
		}
	}

	/// <summary>The slot the crafting flow points at.</summary>
	public FPanelCraftingSimpleItem GetTeachingItem() { return mItems[0]; }

	public void Layout(Vector2 size)
	{
		mBackground.ExpandToFill(this);
		mTitle.DockInside(this, InnerDock.Top, new Vector2(size.x, 56f), 0f, -16f);
		// Every slot is 32 narrower than the panel and gets an equal share of the height left
		// after 88. All are docked at the same centre, 36 below it. Example: a 400×300 panel with
		// 2 items gives 368×106 slots.
		for (int i = 0; i < mItems.Length; i++)
			mItems[i].DockInside(this, InnerDock.Center, new Vector2(size.x - 32f, (size.y - 88f) / mItems.Length), 0f, -36f);
	}
}

/// <summary>A slot of the crafting panel: the first station's craft and its time left.</summary>
public class FPanelCraftingSimpleItem : FNode
{
	readonly FLabel mLabel;
	readonly FUICollider mCollider;

	public FPanelCraftingSimpleItem(string name) : base(name)
	{
		mLabel = new FLabel(name + ".Label", "DefaultStyleLight", string.Empty, 28f);
		mLabel.Wrap = true;
		mLabel.SetParent(this);
		mCollider = new FUICollider(name + ".Collider");
		mCollider.SetParent(this);
		mCollider.AddSignalRelease((collider, touch) =>
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			// Only the first active station counts. With no active station, or an unfinished one,
			// the tap opens the crafting page.
			FCraftingStation station = FApp.PlayerMeta.GetActiveCraftingStations().FirstOrDefault();
			if (station != null && station.Complete)
				FCraftingHelper.CollectCrafting();
			else
				FApp.HUD.PushPage(FApp.HUD.PageCrafting, true);
		});
	}

	public FUICollider Collider { get { return mCollider; } }

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Removing before adding keeps a repeated stage add from registering HandleUpdate twice.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.AddSignalUpdate(HandleUpdate);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		// Unregistered here so the label stops updating while off stage.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}

	protected override void HandleUpdate()
	{
		// Runs every frame. No player meta reads as idle. The text is idle, the collect prompt
		// once complete, and otherwise the time left.
		FCraftingStation station = FApp.PlayerMeta == null ? null : FApp.PlayerMeta.GetActiveCraftingStations().FirstOrDefault();
		mLabel.Text = station == null ? FLoc.GetString("Crafting.Idle") : station.Complete ? FLoc.GetString("CraftingStation.CollectButton") : station.EndTime.GetTimeLeft();
	}

	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		mLabel.ExpandToFill(this);
		mCollider.ExpandToFill(this);
	}
}
