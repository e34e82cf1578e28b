using System.Collections.Generic;
using System.Linq;
using TangoSim;
using UnityEngine;

/// <summary>
/// The match screen's layout and its running part: the end-turn button, the turn timer, the control
/// player's hand, the player status, the history log and the speech bubbles (dynamic hints among them).
/// While on stage it ticks FApp.VisWorld; the back key asks whether to leave the match.
/// </summary>
public partial class FPageVisWorld
{
	const float cHandHeight = 200f;

	protected FTurnButton mTurnButton;
	protected FTurnTimer mTurnTimer;
	protected FVisHand mSelfPlayerHand;
	protected FLabel mNotifyText;
	protected FLabel mPlayerStatus;
	protected FLabel mHistoryLabel;
	protected bool mConfirmEndTurnDialogOpen;
	protected bool mNeedSavePlayerData;
	protected readonly List<string> mHistoryLog = new List<string>();
	protected readonly Dictionary<int, bool> mPlayerReady = new Dictionary<int, bool>();
	protected readonly Queue<FDialogBubbleData> mBubbleQueue = new Queue<FDialogBubbleData>();
	protected FPageConversationDialog mBubbleDialog;
	int mShownTurnPlayerID = -1;
	FVisWorld mShownVisWorld;

	public FPageVisWorld(string name) : base(name)
	{
		mTurnButton = new FTurnButton(name + ".TurnButton");
		mTurnButton.AddHandleRelease((button, touch) =>
		{
			if (FApp.VisWorld != null && FApp.VisWorld.IsControlPlayersTurn())
				ConfirmTurnButton();
		});
		mTurnButton.SetParent(this);
		mTurnTimer = new FTurnTimer(name + ".TurnTimer");
		mSelfPlayerHand = new FVisHand(name + ".Hand");
		mSelfPlayerHand.SetParent(this);
		mNotifyText = new FLabel(name + ".NotifyText", "DefaultStyleStroke", FLoc.GetString("VisWorld.YourTurn"), 64f);
		mPlayerStatus = new FLabel(name + ".PlayerStatus", "DefaultStyle", string.Empty, 36f);
		mHistoryLabel = new FLabel(name + ".HistoryLog", "DefaultStyleLight", string.Empty, 24f, false, false);
		mHistoryLabel.SetParent(this);
	}

	/// <summary>Set when the shown dynamic hint may go: the control player's turn has ended.</summary>
	public bool DismissDynamicDialog { get; protected set; }

	/// <summary>The turn time left, zero without a match.</summary>
	public static Fix64 GetTurnTimeRemaining()
	{
		return FApp.VisWorld != null && FApp.VisWorld.SimWorld != null ? FApp.VisWorld.SimWorld.TurnTimeRemaining : Fix64.Zero;
	}

	public override void LayoutPage()
	{
		mTurnButton.DockInside(this, InnerDock.Right, new Vector2(240f, 120f), -32f, 0f);
		mTurnTimer.DockOutside(mTurnButton, OuterDock.Left, new Vector2(48f, Futile.Screen.Height / 2f));
		mTurnTimer.Layout();
		mSelfPlayerHand.DockInside(this, InnerDock.Bottom, new Vector2(Futile.Screen.Width, cHandHeight));
		mNotifyText.DockInside(this, InnerDock.Center, new Vector2(800f, 96f));
		mPlayerStatus.DockInside(this, InnerDock.Top, new Vector2(Futile.Screen.Width, 64f));
		mHistoryLabel.DockInside(this, InnerDock.Left, new Vector2(400f, 400f), 16f, 0f);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		FVisWorld visWorld = FApp.VisWorld;
		if (visWorld == null || visWorld.SimWorld == null)
			return;
		if (visWorld != mShownVisWorld)
		{
			// The page is reused: a new match starts with no turn shown, no one ready, no notice and no timer.
			mShownVisWorld = visWorld;
			mShownTurnPlayerID = -1;
			mPlayerReady.Clear();
			TurnOffNotifyText();
			mTurnTimer.Unparent();
			ShowPlayerStatus();
		}
		if (visWorld.GameConnection != null)
			FSimGameConnectionHelper.GetCurrent().UpdateConnection();
		visWorld.Update(Time.deltaTime);
		if (visWorld.TurnPlayerID != mShownTurnPlayerID && !visWorld.SimWorld.IsPregame)
			StartTurn(visWorld);
		mTurnButton.SetMyTurn(visWorld.IsControlPlayersTurn());
		mSelfPlayerHand.Fill(visWorld.ControlPlayer);
		if (!mTurnTimer.OnStage && visWorld.SimWorld.TurnTimerEnabled && !visWorld.SimWorld.IsPregame)
			mTurnTimer.SetParent(this);
		if (mTurnTimer.OnStage)
			mTurnTimer.Update();
		ShowNextBubble();
	}

	/// <summary>The back key asks whether to leave the match; leaving ends it and the hub comes back.</summary>
	public override bool HandleInput()
	{
		if (!Input.GetKeyDown(KeyCode.Escape))
			return false;
		FApp.HUD.OpenYesNoDialog(FLoc.GetString("VisWorld.Leave.Title"), FLoc.GetString("VisWorld.Leave.Details"), FLoc.GetString("YesButton"), FApp.QuitGame,
			FLoc.GetString("NoButton"), null, null, null, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
		return true;
	}

	/// <summary>A new turn: the notice on the control player's turn, the hint dismissal when it is over.</summary>
	protected void StartTurn(FVisWorld visWorld)
	{
		mShownTurnPlayerID = visWorld.TurnPlayerID;
		bool myTurn = visWorld.IsControlPlayersTurn();
		DismissDynamicDialog = !myTurn;
		if (myTurn)
			mNotifyText.SetParent(this);
		else
			TurnOffNotifyText();
		ShowPlayerStatus();
	}

	protected void TurnOffNotifyText() { mNotifyText.Unparent(); }

	/// <summary>Records a player as ready for the match to start.</summary>
	public void SetPlayerReady(int playerID, bool ready)
	{
		mPlayerReady[playerID] = ready;
		ShowPlayerStatus();
	}

	/// <summary>Shows each player's name, whether it is ready (pregame) or whose turn it is.</summary>
	public void ShowPlayerStatus()
	{
		FVisWorld visWorld = FApp.VisWorld;
		if (visWorld == null || visWorld.SimWorld == null)
			return;
		mPlayerStatus.Text = string.Join("  ", visWorld.SimWorld.Players.Select(p => p.Name
			+ (visWorld.SimWorld.IsPregame ? (mPlayerReady.ContainsKey(p.ID) && mPlayerReady[p.ID] ? " ready" : string.Empty)
				: (p.ID == visWorld.TurnPlayerID ? " *" : string.Empty))));
		mPlayerStatus.SetParent(this);
	}

	/// <summary>Adds a line to the match's history log (chat and notices).</summary>
	public void AddToHistoryLog(string text, bool fromControlPlayer)
	{
		mHistoryLog.Add(text);
		mHistoryLabel.Text = string.Join("\n", mHistoryLog.Skip(Mathf.Max(0, mHistoryLog.Count - 8)));
	}

	public void QueueDialogBubbleData(FDialogBubbleData data)
	{
		if (data.IsDynamicHint)
			DismissDynamicDialog = false;
		mBubbleQueue.Enqueue(data);
	}

	/// <summary>Shows the next queued bubble once the last one has gone.</summary>
	protected void ShowNextBubble()
	{
		if ((mBubbleDialog != null && mBubbleDialog.OnStage) || mBubbleQueue.Count == 0)
			return;
		FDialogBubbleData data = mBubbleQueue.Dequeue();
		mBubbleDialog = new FPageConversationDialog(Name + ".Bubble");
		mBubbleDialog.SetupData(data.Modal, data.Duration, null, null, Color.white, FLoc.GetString(data.Text), InnerDock.NorthWest, FLoc.GetString("OkButton"), 0f, 0f, null);
		mBubbleDialog.IsDynamicHint = data.IsDynamicHint;
		FApp.HUD.PushPage(mBubbleDialog);
	}

	/// <summary>Takes down the dynamic hint shown or queued; false while the shown one is still coming in.</summary>
	public bool TryRemoveDynamicHintDialog(string clientActionName)
	{
		if (mBubbleDialog != null && mBubbleDialog.OnStage && mBubbleDialog.IsDynamicHint)
		{
			if (mBubbleDialog.TransitioningIn)
				return false;
			mBubbleDialog.TransitionOut();
			mBubbleDialog = null;
			return true;
		}
		FDialogBubbleData[] rest = mBubbleQueue.Where(b => !b.IsDynamicHint).ToArray();
		mBubbleQueue.Clear();
		foreach (FDialogBubbleData data in rest)
			mBubbleQueue.Enqueue(data);
		return true;
	}

	/// <summary>The part of the screen dialogs may use: above the hand.</summary>
	public void GetDialogSafeArea(out float height, out float offsetY)
	{
		height = Futile.Screen.Height - cHandHeight;
		offsetY = 0f;
	}

	/// <summary>Moves a dialog that would cover the end-turn button to the top left.</summary>
	public void AdjustDialog(FPageConversationDialog dialog)
	{
		Vector2 min = Vector2.zero, max = Vector2.zero;
		mTurnButton.CalculateExtentsInScreenSpace(ref min, ref max);
		if (dialog.Placement != InnerDock.NorthWest && dialog.IsOverlapping(Rect.MinMaxRect(min.x, min.y, max.x, max.y)))
			dialog.UpdatePlacement(InnerDock.NorthWest);
	}
}

/// <summary>The end-turn button: "End Turn" on the control player's turn, greyed otherwise.</summary>
public class FTurnButton : FUIButton
{
	public FTurnButton(string name) : base(name)
	{
		SetBackground("EndTurnButton.png");
		SetText(FLoc.GetString("VisWorld.EnemyTurn"), "DefaultStyleStroke", 36f);
		Enable(false);
	}

	public void SetMyTurn(bool myTurn)
	{
		if (myTurn == Enabled)
			return;
		Enable(myTurn);
		SetText(FLoc.GetString(myTurn ? "VisWorld.EndTurn" : "VisWorld.EnemyTurn"));
	}

	/// <summary>The turn was ended here: off until the next own turn.</summary>
	public void ConfirmTurnButton() { SetMyTurn(false); }
}

/// <summary>The control player's hand: a label per card, one of them selected to play.</summary>
public class FVisHand : FNode
{
	readonly FNodeStack mCards;

	public FVisHand(string name) : base(name)
	{
		mCards = new FNodeStack(name + ".Cards", FNodeStack.Modes.Hbox, 16f);
		mCards.SetParent(this);
	}

	public FSimCard SelectedCard { get; set; }

	public void UnselectCard() { SelectedCard = null; }

	/// <summary>Shows the player's hand when it changed.</summary>
	public void Fill(FSimPlayer player)
	{
		List<FSimCard> hand = player.Piles.Hand;
		if (mCards.Children.Count == hand.Count && mCards.Children.Select(c => c.Data).SequenceEqual(hand))
			return;
		mCards.ClearStack(true);
		foreach (FSimCard card in hand)
			mCards.StackChild(new FLabel(Name + ".Card", "DefaultStyle", FLoc.GetString(card.ProtoCard.Name + ".VisibleName"), 24f) { Data = card }, new Vector2(160f, 200f));
		if (!hand.Contains(SelectedCard))
			SelectedCard = null;
	}
}
