using System;
using UnityEngine;
using Assets.Scripts;
using TangoMeta;
using TransitionStyles = FUIPage.TransitionStyles;
using AndroidBackButtonType = FPageOkDialog.AndroidBackButtonType;

/// <summary>The HUD's stock dialogs and pickers: each is built, pushed on top of the stack and returned.</summary>
public partial class FHUD
{
	/// <summary>
	/// A message with an OK button running okAction; Return runs enterAction, Escape escapeAction (an Action;
	/// a typed null of another kind reads as none), otherwise the back button presses the button named.
	/// </summary>
	public FPageOkDialog OpenOkDialog(string title, string body, Action okAction = null, Action enterAction = null, object escapeAction = null,
		TransitionStyles style = TransitionStyles.Fade, AndroidBackButtonType back = AndroidBackButtonType.Button0)
	{
		FPageOkDialog dialog = new FPageOkDialog("OkDialog");
		dialog.SetupBackground(new Vector2(1100, 600), "DialogBackground004.png", string.Empty, 32);
		dialog.SetupText(title, body, 36, FColorNames.Get("UIBody"), true, new Vector2(1000, 320), Vector2.zero, InnerDock.Center);
		dialog.SetupSingleButton(FLoc.GetString("OkButton"), okAction);
		dialog.SetupKeyActions(enterAction, escapeAction as Action);
		return FinishDialog(dialog, style, back);
	}

	/// <summary>A question with a yes and a no button; Return runs enterAction, Escape escapeAction.</summary>
	public FPageOkDialog OpenYesNoDialog(string title, string body, string yesText, Action yesAction, string noText, Action noAction = null,
		Action enterAction = null, Action escapeAction = null, TransitionStyles style = TransitionStyles.Fade, AndroidBackButtonType back = AndroidBackButtonType.Button1)
	{
		FPageOkDialog dialog = new FPageOkDialog("YesNoDialog");
		dialog.SetupBackground(new Vector2(1100, 600), "DialogBackground004.png", string.Empty, 32);
		dialog.SetupText(title, body, 36, FColorNames.Get("UIBody"), true, new Vector2(1000, 320), Vector2.zero, InnerDock.Center);
		dialog.SetupDoubleButton(yesText, yesAction, noText, noAction);
		dialog.SetupKeyActions(enterAction, escapeAction);
		return FinishDialog(dialog, style, back);
	}

	/// <summary>
	/// A message with a spinner (showSpinner) and, when showButton, a cancel button running cancelAction; it
	/// closes by itself after duration seconds unless duration is negative.
	/// </summary>
	public FPageOkDialog OpenWaitDialog(string title, string body, Action cancelAction = null, Action enterAction = null, Action escapeAction = null,
		TransitionStyles style = TransitionStyles.Fade, bool showButton = false, bool showSpinner = true, float duration = -1f)
	{
		FPageOkDialog dialog = new FPageOkDialog("WaitDialog");
		dialog.SetupBackground(new Vector2(1100, 600), "DialogBackground004.png", string.Empty, 32);
		dialog.SetupText(title, body, 36, FColorNames.Get("UIBody"), true, new Vector2(1000, 260), Vector2.zero, InnerDock.Center);
		dialog.SetupSingleButton(FLoc.GetString("CancelButton"), cancelAction);
		dialog.SetupKeyActions(enterAction, escapeAction);
		dialog.SetButton0Visible(showButton);
		if (showSpinner)
			dialog.TurnOnSpinner();
		if (duration >= 0f)
			dialog.AddAction(new FEntityActionSequence(new FEntityActionDelay(duration), new FEntityActionCallMethod(dialog.Close)));
		return FinishDialog(dialog, style, showButton ? AndroidBackButtonType.Button0 : AndroidBackButtonType.None);
	}

	public FPageOkDialog OpenConnectingDialog(string title, string body)
	{
		return OpenWaitDialog(title, body);
	}

	/// <summary>The snack box cooldown: the details text takes the time left.</summary>
	public FPageOkDialog OpenSnackBoxDialog(string title, string details, string timeLeft)
	{
		return OpenOkDialog(title, FLoc.FormatRaw(details, timeLeft));
	}

	/// <summary>
	/// Asks to finish a crafting station's craft now; without a body the station's time left is shown. Yes and no
	/// pass the pressed button's collider to their actions.
	/// </summary>
	public FPageOkDialog OpenCraftingFFDialog(string title, string body, string yesText, Action<FUICollider> yesAction, string noText, Action<FUICollider> noAction,
		Action enterAction, Action escapeAction, string stationGUID, TransitionStyles style, AndroidBackButtonType back)
	{
		FCraftingStation station = FApp.PlayerMeta != null ? FApp.PlayerMeta.GetCraftingStation(stationGUID) : null;
		if (string.IsNullOrEmpty(body) && station != null)
			body = FLoc.Format("CraftingStation.FinishNowDetails", station.EndTime.GetTimeLeft());
		FPageOkDialog dialog = null;
		dialog = OpenYesNoDialog(title, body, yesText, () => { if (yesAction != null) yesAction(dialog.Button0.Collider); }, noText,
			() => { if (noAction != null) noAction(dialog.Button1.Collider); }, enterAction, escapeAction, style, back);
		return dialog;
	}

	/// <summary>The player's ranked score and the rank it reaches.</summary>
	public FPageOkDialog OpenRankStatusDialog()
	{
		int score = FApp.PlayerMeta != null ? FApp.PlayerMeta.RankedScore : 0;
		return OpenOkDialog(FLoc.GetString("RankStatus.Title"), FLoc.Format("RankStatus.Details", score));
	}

	public FPageOkDialog OpenChampionRankFirstTimeAnnounceDialog()
	{
		return OpenOkDialog(FLoc.GetString("ChampionRank.FirstTimeAnnounce.Title"), FLoc.GetString("ChampionRank.FirstTimeAnnounce.Details"));
	}

	public FPageOkDialog OpenChampionRankNormalAnnounceDialog()
	{
		return OpenOkDialog(FLoc.GetString("ChampionRank.NormalAnnounce.Title"), FLoc.GetString("ChampionRank.NormalAnnounce.Details"));
	}

	FPageOkDialog FinishDialog(FPageOkDialog dialog, TransitionStyles style, AndroidBackButtonType back)
	{
		dialog.Finish();
		dialog.TransitionStyle = style;
		dialog.AndroidBackButton = back;
		PushPage(dialog);
		return dialog;
	}

	/// <summary>A fresh picker; the caller fills it and shows it with FinishStringPicker.</summary>
	public FPageStringPicker StartStringPicker() { return new FPageStringPicker("PageStringPicker"); }
	public void FinishStringPicker(FPageStringPicker picker) { picker.Finish(); PushPage(picker); }

	/// <summary>A picker of the player's unlocked vanity crystals.</summary>
	public FPageCrystalPicker StartCrystalPicker() { return new FPageCrystalPicker("PageCrystalPicker"); }
	public void FinishCrystalPicker(FPageCrystalPicker picker) { FinishStringPicker(picker); }

	/// <summary>A picker of the player's unlocked avatars.</summary>
	public FPageAvatarPicker StartAvatarPicker() { return new FPageAvatarPicker("PageAvatarPicker"); }
	public void FinishAvatarPicker(FPageAvatarPicker picker) { FinishStringPicker(picker); }

	/// <summary>The vanity picker page; the caller sets its data, then FinishVanityPicker shows it.</summary>
	public FPageVanityPicker StartVanityPicker() { return PageVanityPicker; }
	public void FinishVanityPicker() { PushPage(PageVanityPicker); }

	/// <summary>The crafting page for a station's slot; FinishPageCrafting shows it.</summary>
	public FPageCrafting StartPageCrafting(int craftingSlot) { return PageCrafting; }
	public void FinishPageCrafting(FPageCrafting page) { PushPage(page); }
}
