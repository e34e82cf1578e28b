using System;
using System.Collections.Generic;
using System.Linq;
using TangoMeta;
using UnityEngine;

/// <summary>
/// A modal list of named choices under a title. Picking one closes the page and tells the choice-changed
/// handlers its name; a "random" entry (AddRandomChoice) picks one of the others. The close button picks nothing.
/// </summary>
public class FPageStringPicker : FUIPage
{
	static readonly Vector2 cSize = new Vector2(1000f, 800f);
	static readonly Vector2 cItemSize = new Vector2(900f, 96f);

	readonly FUICollider mScreenCollider;
	readonly FNode mDialog;
	readonly FSlicedSprite mBackground;
	readonly FUITitleBar mTitleBar;
	readonly FUIScrollListGrid mList;
	readonly Dictionary<string, FUIButton> mChoices = new Dictionary<string, FUIButton>();
	event Action<string> mChoiceChanged;

	public FPageStringPicker(string name) : base(name)
	{
		Modal = true;
		TransitionStyle = TransitionStyles.Scale;
		AddRandomChoice = true;
		mScreenCollider = new FUICollider(name + ".ScreenCollider");
		mScreenCollider.SetParent(this);
		mDialog = new FNode(name + ".Dialog");
		mDialog.SetParent(this);
		mBackground = new FSlicedSprite(name + ".Background", "DialogBackground004.png");
		mBackground.SetParent(mDialog);
		mTitleBar = new FUITitleBar(name + ".TitleBar");
		mTitleBar.SetCloseButton(Close);
		mTitleBar.SetParent(mDialog);
		mList = new FUIScrollListGrid(name + ".List");
		mList.SetParent(mDialog);
	}

	/// <summary>Whether a "random" entry leads the list.</summary>
	public bool AddRandomChoice { get; set; }

	/// <summary>The name of the choice shown as the current one.</summary>
	public string CurrentChoice { get; set; }

	public void AddChoiceChangedEvent(Action<string> handler) { mChoiceChanged += handler; }
	public void SetTitle(string title) { mTitleBar.SetTitle(title); }
	public void ClearChoices() { mChoices.Clear(); mList.RemoveItems(); }

	/// <summary>A choice: its name (what the handlers get), its text, and its details (shown as its tooltip).</summary>
	public void AddChoice(string name, string text, string details, string icon = null)
	{
		FUIButton button = FUI.Buttons.AllocateStandardButton2(text, (b, touch) => Pick(name));
		mChoices[name] = button;
		if (!string.IsNullOrEmpty(details))
			button.AddTooltipTextLine(details, false, FUI.Colors.UIBody);
		if (icon != null)
			button.SetForeground(icon);
		mList.AddItem(new FUIScrollListItemButton2(button));
	}

	/// <summary>A line of text in the list that cannot be picked (e.g. when there is nothing to pick).</summary>
	public void AddEmptyLabel(string text)
	{
		FUIScrollListItem item = new FUIScrollListItem(Name + ".Empty");
		FLabel label = new FLabel(Name + ".EmptyLabel", "DefaultStyleLight", text, 36f);
		label.Color = FUI.Colors.UIBody;
		label.SetParent(item);
		item.ItemSize = cItemSize;
		mList.AddItem(item);
		LayoutPage();
		label.ExpandToFill(item);
	}

	/// <summary>Adds the random entry when asked and lays the list out.</summary>
	public void Finish()
	{
		if (AddRandomChoice && mChoices.Count > 1)
		{
			List<FUIScrollListItem> items = mList.ListItems.ToList();
			mList.RemoveItems(false);
			mList.AddItem(new FUIScrollListItemButton2(FUI.Buttons.AllocateStandardButton2("Picker.Random",
				(b, touch) => Pick(mChoices.Keys.ElementAt(FRandom.Generic.RangeIntExclusive(0, mChoices.Count))))));
			foreach (FUIScrollListItem item in items)
				mList.AddItem(item);
		}
		LayoutPage();
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		mDialog.DockInside(this, InnerDock.Center, cSize);
		mBackground.ExpandToFill(mDialog);
		Vector2 titleSize = new Vector2(cSize.x, FUITitleBar.cDefaultHeight);
		mTitleBar.Layout(titleSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleSize);
		mList.DockInside(mDialog, InnerDock.Bottom, cSize.x - 64f, cSize.y - titleSize.y - 64f, 0f, 32f);
		mList.UpdateSizes(mList.Size, cItemSize, new Vector2(32f, mList.Size.y));
		mList.ItemMargin = new Vector2(0f, 16f);
		mList.LayoutListContents();
		foreach (KeyValuePair<string, FUIButton> choice in mChoices)
			if (choice.Key == CurrentChoice)
				choice.Value.Flash();
			else
				choice.Value.ClearFlash();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();
		TransitionIn(mDialog);
	}

	public override void TransitionOut() { TransitionOut(mDialog); }

	void Pick(string name)
	{
		CurrentChoice = name;
		Close();
		if (mChoiceChanged != null)
			mChoiceChanged(name);
	}

	void Close()
	{
		if (!TransitionOutInProgress)
			TransitionOut(mDialog);
	}
}

/// <summary>Picks one of the player's unlocked vanity crystals; the handlers get its DBID.</summary>
public class FPageCrystalPicker : FPageStringPicker
{
	public FPageCrystalPicker(string name) : base(name)
	{
		AddRandomChoice = false;
		SetTitle(FLoc.GetString("Persona.ChangeVanityCrystal"));
		if (FApp.PlayerMeta == null)
			return;
		CurrentChoice = FApp.PlayerMeta.CurrentVanityCrystalDBID.ToString();
		foreach (int dbid in FApp.PlayerMeta.UnlockedVanityCrystals)
		{
			FMetaProtoVanityCrystal crystal = FMeta.VanityManager.GetProtoVanityCrystal(dbid);
			if (crystal != null)
				AddChoice(dbid.ToString(), FLoc.GetString(crystal.Name), null, crystal.Icon);
		}
	}

	public void AddChoiceChangedEvent(Action<int> handler) { AddChoiceChangedEvent(name => handler(int.Parse(name))); }
}

/// <summary>Picks one of the player's unlocked avatars; the handlers get its name.</summary>
public class FPageAvatarPicker : FPageStringPicker
{
	public FPageAvatarPicker(string name) : base(name)
	{
		AddRandomChoice = false;
		SetTitle(FLoc.GetString("Persona.ChangeAvatar"));
		if (FApp.PlayerMeta == null)
			return;
		CurrentChoice = FApp.PlayerMeta.CurrentAvatar;
		foreach (string avatar in FApp.PlayerMeta.UnlockedAvatars)
			AddChoice(avatar, FLoc.GetString(avatar), null, avatar + ".png");
	}
}
