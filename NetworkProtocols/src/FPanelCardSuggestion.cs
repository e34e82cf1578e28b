/*
 * Shows up to three suggested cards, each with a select button and a popup button that fills the
 * card, plus a prompt label and a close button. SetCards fills the slots from an array, hides
 * unused slots, scales the shown cards in, then re-runs Layout with the stored size. Layout
 * therefore needs a real size before SetCards is useful. Selecting reports the card through the
 * constructor's callback, tapping the card opens a deck builder popup, and the close button or
 * Escape plays a sound and runs the closed callback. Stage add and remove register and unregister
 * the per-frame update.
 */
using System;

using UnityEngine;

using TangoSim;

using NetworkProtocols;

public class FPanelCardSuggestion : FNode
{
	public static readonly Vector2 cMargin = new Vector2(16f, 16f); 
	
	protected FUIButton mCloseButton;
	protected Action mClosedAction;
	protected Action<FSimProtoCard> mCardSelectedAction;
	/// <summary>
	/// Stays zero until Layout is called, and SetCards relays out with whatever value is stored
	/// here.
	/// </summary>
	protected Vector2 mSize = Vector2.zero;

	protected FNodeStack mCardStack;
	protected FLabel mPrompt;
	protected string mStationError = string.Empty;

	/// <summary>
	/// The three arrays share indices: select button i and popup button i are both children of card
	/// i.
	/// </summary>
	protected FVisCard[] mCards = new FVisCard[3];
	protected FUIButton[] mCardPopupButtons = new FUIButton[3];
	protected FUIButton[] mCardSelectButtons = new FUIButton[3];

	public FPanelCardSuggestion(string name, Action<FSimProtoCard> cardSelectedAction, Action closedAction) : base(name)
	{
		mCardStack = new FNodeStack(Name + ".CardStack", FNodeStack.Modes.RightToLeft, 64f);
		mCardStack.SetParent(this);

		for (int i = 0; i < mCards.Length; ++i)
		{
			// Cards start with no unit; SetCards assigns one.
			mCards[i] = new FVisCard(Name + ".Card_" + i, null, FVisCard.Modes.Self, FVisCard.DetailModes.Full, true);
		}

		for (int i = 0; i < mCardSelectButtons.Length; ++i)
		{
			// All select buttons share one handler, which finds its card through button.Parent.
			mCardSelectButtons[i] = FUI.Buttons.AllocateStandardButton2("SelectButton", HandleCardSelectButton);
			mCardSelectButtons[i].SetParent(mCards[i]);
		}

		for (int i = 0; i < mCardPopupButtons.Length; ++i)
		{
			mCardPopupButtons[i] = new FUIButton(Name + ".PopupButton" + i);
			mCardPopupButtons[i].AddHandleRelease(HandleCardPopupButton);
			mCardPopupButtons[i].SetParent(mCards[i]);
			mCardPopupButtons[i].ExpandToFill(mCards[i]);
		}
		
		mCloseButton = FUI.Buttons.AllocateStandardButton2(Name + ".Close", HandleCloseButton);
		mCloseButton.SetParent(this);
		mCloseButton.SetBackground("SpindleButtonRed.png");
		mCloseButton.SetForegroundColor(FColorNames.Get("UIBody"));
		mCloseButton.SetText(FLoc.GetString("DeckBuilder.CardSuggestor.CloseButton"));

		mPrompt = new FLabel(Name + ".PromptLabel", "DefaultStyleLightStroke", string.Empty, 36f);
		mPrompt.Justify(Sides.Center, Sides.Top);
		mPrompt.Wrap = true;
		mPrompt.SetParent(this);

		mClosedAction = closedAction;
		mCardSelectedAction = cardSelectedAction;
	}
	
	public Vector2 Size { get { return mSize; } }
	
	public void Layout(Vector2 size)
	{
		mSize = size;
		// The stack is inset by 32 on each side, so a size of (1024, 768) gives a (960, 704)
		// stack.
		mCardStack.DockInside(this, InnerDock.Center, size - new Vector2(64f, 64f), 0f, 64f);
		// Clearing first means repeated Layout calls restack the same three cards instead of
		// adding them again.
		mCardStack.ClearStack();
		foreach (FVisCard card in mCards)
		{
			mCardStack.StackChild(card, FVisCard.cSizeFullDetails);
			card.Layout();
		}

		foreach (FUIButton button in mCardSelectButtons)
		{
			button.DockInside(button.Parent, InnerDock.Bottom, 200f, 92f, 0f, -92f);
		}

		mCloseButton.DockInside(this, InnerDock.Bottom, 350f, 96f, 0f, 32f);
		// Raises the close button in its parent's draw order so it is drawn over the card stack.
		mCloseButton.MoveToTop();
		// The prompt sits above the close button, 64 narrower than the panel on each side.
		mPrompt.DockOutside(mCloseButton, OuterDock.Top, size.x - 128f, 80f, 0f, 16f);

		MarkDirtyRecursive();
	}
	
	public void SetCards(FSimProtoCard[] protoCards, bool firstTime = false)
	{
		// We need to set all the cards.
		int i = 0;
		foreach (FVisCard card in mCards)
		{
			// Slots past the array's length are hidden, so two cards leave slot 2 invisible.
			if (i < protoCards.Length)
			{
				card.SetUnit(protoCards[i], null, false, FVisCard.Modes.Self);	
				card.Visible = true;
				
				// Dropping earlier tweens makes a rapid second call restart the pop-in from scale
				// 0.
				card.RemoveAllActions();
				
				card.Scale = 0f;
				
				FEntityActionSequence seq = new FEntityActionSequence();
				if (firstTime)
				{
					// The 0.3 second first-time delay matches the delay used for the close button
					// and prompt in HandleAddedToStage.
					seq.AddAction(new FEntityActionDelay(0.3f));
				}
				// The duration varies between 0.3 and 0.5 seconds so the cards don't pop in
				// exactly together.
				seq.AddAction(new FEntityActionTweenPropertyToFloat(0.4f + FRandom.Generic.RangeFloat(-0.1f, 0.1f), "Scale", 0f, 1f, GoEaseType.BackOut));
				card.AddAction(seq);
			}
			else
			{
				card.Visible = false;
			}
	
			++i;
		}
		
		Layout(mSize);
	}
	
	public void SetPrompt(string text)
	{
		mPrompt.Text = text;
	}
	
	public override bool HandleInput()
	{
		// Returns true only when Escape was pressed, reporting the key as handled.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			DoCloseButton();
			return true;
		}

		return false;
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Removing first prevents a double registration if the panel is added to the stage again.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.AddSignalUpdate(HandleUpdate);

		mCloseButton.RemoveAllActions();
		FEntityActionSequence seq = new FEntityActionSequence();
		seq.AddAction(new FEntityActionDelay(0.3f));
		seq.AddAction(new FEntityActionTweenPropertyToFloat(0.5f, "Scale", 0f, 1f, GoEaseType.BackOut));
		mCloseButton.Scale = 0f;
		mCloseButton.AddAction(seq);

		mPrompt.RemoveAllActions();
		seq = new FEntityActionSequence();
		seq.AddAction(new FEntityActionDelay(0.3f));
		seq.AddAction(new FEntityActionTweenPropertyToFloat(0.5f, "Scale", 0f, 1f, GoEaseType.BackOut));
		mPrompt.Scale = 0f;
		mPrompt.AddAction(seq);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}
	
	public void HandleCardSelectButton(FUIButton button, FTouch touch)
	{
		// Hidden slots keep their buttons, so presses on them are ignored here.
		if (!button.Parent.Visible)
		{
			return;
		}
		
		// The cast relies on the constructor having parented each select button to its FVisCard.
		FSimProtoCard sim = ((FVisCard)button.Parent).SimProtoCard;
		if (mCardSelectedAction != null)
		{
			mCardSelectedAction(sim);
		}
	}

	public void HandleCardPopupButton(FUIButton button, FTouch touch)
	{
		if (!button.Parent.Visible)
		{
			return;
		}
		
		FSimProtoCard sim = ((FVisCard)button.Parent).SimProtoCard;
		FApp.HUD.PageDeckBuilder.CardSuggestionPopup(sim);
	}

	public void HandleCloseButton(FUIButton button, FTouch touch)
	{
		DoCloseButton();
	}

	/// <summary>
	/// Shared by the close button and the Escape key.
	/// </summary>
	protected void DoCloseButton()
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		if (mClosedAction != null)
		{
			mClosedAction();
		}
	}
}
