/*
 * An overlay page shows the online-player count panel with a cancel button and reacts to
 * game-server state changes. It subscribes to the server's state event when added to the stage and
 * unsubscribes when removed. The panel is shown only while the state is Matchmaking. A move from
 * Matchmaking to InLobby plays a sound and shows a "game found" label that rises and fades.
 */
using System;
using UnityEngine;

public class FPageMatchmaking : FUIPage
{
	protected const int cDefaultWaitToOfferAIBattle = 300; // Seconds

	public FPageMatchmaking(string name, Action cancelAction) : base(name)
	{
		Modal = true;

		mPlayerCount = new FMatchmakingPlayerCount(Name+".PlayerCount") { sortZ = 1.1f };
		mPlayerCount.SetParent(this);
		mPlayerCount.SetText(FLoc.GetString("Matchmaking.PlayersOnline"));

		Vector2 size = Futile.Screen.Size;
		SetExtents(-size.x/2, -size.y/2, size.x, size.y);

		// Cancel button
		mCancelButton = new FUIButton(Name + "CloseButton");
		mCancelButton.SetParent(mPlayerCount);
		mCancelButton.SetBackground("SpindleButtonClose.png");
		mCancelButton.AddHandleRelease(HandleCancelButton);

		mGameFound = new FLabel(Name + ".GameFound", "DefaultStyleStroke", FLoc.GetString("Matchmaking.GameFound"), 72, false, true);

		mCancelButtonAction = cancelAction;
		Blocking = false;
	}

	protected FMatchmakingPlayerCount mPlayerCount;
	protected FUIButton mCancelButton;
	protected FLabel mGameFound;
	protected Action mCancelButtonAction;

	public override void LayoutPage()
	{
		mPlayerCount.SetParent(this);
		mPlayerCount.ClearPosition();
		// The panel is docked top-right with the corner offset, then tweened in over 0.2 seconds
		// from one panel width to the right; for example, a docked x of 800 with width 300 starts
		// at 1100.
		mPlayerCount.DockInside(this, FNode.InnerDock.TopRight, FMatchmakingPlayerCount.cDefaultSize, 8 + FApp.GetIPhoneXCornerOffset(), 8);
		mPlayerCount.AddAction(new FEntityActionTweenPropertyToFloat(0.2f, "x", mPlayerCount.x + FMatchmakingPlayerCount.cDefaultSize.x, mPlayerCount.x, GoEaseType.Linear));
		mCancelButton.DockInside(mPlayerCount, FNode.InnerDock.MiddleLeft, 72, 72, 36, 0);

		mGameFound.Unparent();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();
		// Removing the handler before adding it keeps a single subscription if the page is added
		// to the stage again.
		FApp.ServerGameManager.CurrentStateChangedEvent -= OnServerCurrentStateChanged;
		FApp.ServerGameManager.CurrentStateChangedEvent += OnServerCurrentStateChanged;
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		// Stops pending tweens, including the panel's slide-in.
		RemoveAllActions();
		mPlayerCount.RemoveAllActions();
		FApp.ServerGameManager.CurrentStateChangedEvent -= OnServerCurrentStateChanged;
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		// The text is refreshed each frame only while the panel is attached.
		if (mPlayerCount.HasParent)
		{
			string text = FLoc.GetString("Matchmaking.PlayersOnline");
			mPlayerCount.SetText(text);
			mPlayerCount.UseDots(true);
		}
	}

	public void EnableCancelButton(bool enable)
	{
		mCancelButton.Enable(enable, false);
	}

	/// <summary>
	/// Choosing yes cancels the server game, then waits for the cancel-complete event before
	/// starting a local or server game. cancelAction is declared first so the delegate can
	/// unsubscribe itself and run only once.
	/// </summary>
	protected void OfferAIBattle()
	{
		string title = "Matchmaking.OfferAIBattle.Title";
		string text = "Matchmaking.OfferAIBattle.Desc";
		FApp.HUD.OpenYesNoDialog(FLoc.GetString(title), FLoc.GetString(text), FLoc.GetString("YesButton"), delegate ()
		{
			FApp.ServerGameManager.Cancel();
			Action cancelAction = null;
			cancelAction = delegate ()
			{
				bool localPlayDeck = FApp.HUD.PageMultiplayer.CalculatePlayDeckLocal();
				if (localPlayDeck)
				{
					FApp.HUD.PageMultiplayer.DoStartGameLocal();
				}
				else
				{
					FApp.HUD.PageMultiplayer.DoStartGame(true, false);
				}
				FApp.ServerGameManager.CancelCompleteEvent -= cancelAction;
			};
			FApp.ServerGameManager.CancelCompleteEvent += cancelAction;
		}, FLoc.GetString("NoButton"), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
	}

	protected void HandleCancelButton(FUIButton button, FTouch touch)
	{
		if (mCancelButtonAction == null)
		{
			return;
		}

		mCancelButtonAction();
		// Quest cards are refreshed only when the quest page exists and is on stage.
		if (FApp.HUD.PageQuest != null && FApp.HUD.PageQuest.OnStage)
		{
			FApp.HUD.PageQuest.RefreshQuestCards();
		}
	}

	protected void OnServerCurrentStateChanged(GameServerState oldState, GameServerState newState)
	{
		if (oldState == GameServerState.Matchmaking && newState == GameServerState.InLobby)
		{
			FApp.SoundManager.PlaySoundSet("UISuccess");
			mGameFound.SetParent(this);
			mGameFound.DockInside(this, FNode.InnerDock.Center, 512, 96);
			// Tweens y up by 100 units over 4 seconds and alpha from 1 to 0 over 0.5 seconds.
			FEntityActionSequence sequence = new FEntityActionSequence(
				new FEntityActionSpawn(
					new FEntityActionTweenPropertyToFloat(4, "y", mGameFound.y, mGameFound.y + 100, GoEaseType.Linear),
					new FEntityActionTweenPropertyToFloat(0.5f, "Alpha", 1, 0, GoEaseType.Linear)
				)
			);
			mGameFound.AddAction(sequence);
		}

		// The panel is attached in the Matchmaking state and detached in any other.
		if (newState == GameServerState.Matchmaking)
		{
			if (!mPlayerCount.HasParent)
			{
				mPlayerCount.SetParent(this);
			}
		}
		else
		{
			if (mPlayerCount.HasParent)
			{
				mPlayerCount.Unparent();
			}
		}
	}
}
