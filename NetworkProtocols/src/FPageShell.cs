using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public partial class FPageShell : FUIPage
{
	public const float cPanelMargin = 16.0f;

	// These are status panels that span the entire window and are positioned between the title and bottom
	public static readonly Vector2 cStackSize = new Vector2(420.0f, 450.0f);

	public static readonly Vector2 cStackMargin = new Vector2(32.0f, 32.0f);
	public static readonly Vector2 cStackButtonSize = new Vector2(420.0f, 108.0f);
	public static readonly Vector2 cStackButtonMargin = new Vector2(8.0f, 16.0f);

	protected Vector2 mDialogSize = Vector2.zero;
	protected FUICollider mDialogCollider = null;
	protected FNode mDialog = null;
	protected FSprite mBackground = null;
	protected string mBackgroundImage = string.Empty;
	protected string mTitleText = string.Empty;
	protected string mTitleDetailsText = string.Empty;
	protected FPageShell mBackPage = null;
	protected FPageShell mNextPage = null;
	protected System.Action mTransitionInComplete = null;
	protected System.Action mTransitionOutComplete = null;

	protected bool mDestroyWorldOnTransitionInComplete = true;

	//Stuff for teaching pages
	protected bool mIsTeaching = false;

	protected FPageConversationDialog mDialogPage = null;
	protected List<FTeachingBase> mTeachingSteps = new List<FTeachingBase>();
	protected int mCurrentStep = -1;
	protected bool mContinueToNextAction = false;
	protected FPanelObjective mObjectivePanel = null;
	protected FSprite mTeachDimmer = null;
	protected FSprite[] mTeachDimmers = null;
	protected FUICollider mTeachCollider = null;
	protected string mCurrentModule = string.Empty;
	protected bool mDraggingCorrectNode = false;
	protected System.Action mCompleteAction = null;
	protected System.Action mStepUpdate = null;
	protected System.Action mStepComplete = null;

	//More stuff for the auto-refresh
	protected float mLastRefreshTime = 0f;
	protected float cRefreshInterval = 3f;
	//The F3DTracker for the duplicate node we grabbed from the previous page that we're using during a teach
	//Any time we refresh the font on this tracker, we (re)setup the teaching step
	protected F3DTracker mClickableTracker = null;
	protected F3DTracker mClickableParentTracker = null;
	//Actually the same as stored in FTeach steps, though sometimes this can be set independently
	//(WhatWithTheMultiplayerButton in particular)
	protected FNode mClickTarget = null;

	protected bool mUseHighlightFXOnClickTarget = false;
	protected bool mBounceClickTarget = false;
	protected bool mHighlightParentNode = false;

	protected FGameObjectNode mClickableNode = null;
	protected FGameObjectNode mClickableParentNode = null;
	protected Vector2 mLastClickTargetPos = Vector2.zero;
	//The node that was actually clicked (if in a list or something other that the front node this will
	//  be different from mFTeachNodeOnPreviousPage)
	protected FNode mClickableCoveredNode = null;
	protected float mClickableCoveredNodeAlpha = 1.0f;
	protected bool mClickableCoveredNodeDirty = false;
	protected bool mClickableCoveredNodeDelayedHighlight = false;

	/// <summary>
	/// Fields that store tutorial Fx used to indicate to the player that they should interact with a certain thing
	/// This all defaults to the Ftue button highlight. Any custom ones should be set and this stuff stored in the FTeachingStep constructor
	/// And changed to that custom one in the "SetupTouchHelper" method
	/// </summary>
	protected const string cDefaultHighlightFXName = "Prefabs/UI/FXFTUEButtonHighlight";

	protected string mHighlightFXName = string.Empty;
	protected FGameObjectNode mHighlightFX = null;
	protected FGameObjectNode mFocusHighlightFX = null;
	protected FGameObjectNode mHandFX = null;

	protected FGameObjectNode mButtonSuckHighlight = null;

	protected float mHighlightScale = 1.0f;

	private FNode mLastDestinationNode = null;

	protected List<FNode> mHighlightedNodes = new List<FNode>();

	protected List<InnerDock> mDocksToTry = new List<InnerDock>() { InnerDock.NorthWest, InnerDock.NorthEast, InnerDock.BottomLeft, InnerDock.BottomRight, InnerDock.Top, InnerDock.Bottom };

	public FPageShell(string name, string backgroundImage, bool useCollider) : base(name)
	{
		Modal = true;
		mBackgroundImage = backgroundImage;

		if(useCollider)
		{
			mDialogCollider = new FUICollider(Name + ".DialogCollider");
			mDialogCollider.SetParent(this);
		}

		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);

		// The background is created only when an image name is given. LayoutPage skips it when
		// null.
		if(string.IsNullOrEmpty(mBackgroundImage) == false)
		{
			mBackground = new FSprite(Name + ".BackgroundImage", mBackgroundImage);
			mBackground.SetParent(mDialog);

			mBackground.DisableRenderLayerSharingRecursive();
		}

		PregameAreaValid = false;
	}

	public FNode Dialog
	{
		get
		{
			return mDialog;
		}
	}

	public FPageShell BackPage
	{
		get
		{
			return mBackPage;
		}
		set
		{
			mBackPage = value;
		}
	}

	public FPageShell NextPage
	{
		get
		{
			return mNextPage;
		}
		set
		{
			mNextPage = value;
		}
	}

	public virtual string TitleText { get { return mTitleText; } }
	public string TitleDetailsText { get { return mTitleDetailsText; } }

	// If PregameAreaValid is false, leave alone
	public string PregameArea { get; set; }
	public bool PregameAreaValid { get; set; }

	public bool IsTeaching
	{
		get 
		{
			return mIsTeaching;
		}
	}
	
	public override void LayoutPage()
	{
		base.LayoutPage();

		// The dialog always matches the full screen size. The collider and background are then
		// docked to that same size.
		mDialogSize.x = Futile.Screen.Width;
		mDialogSize.y = Futile.Screen.Height;

		if(mDialog != null)
		{
			mDialog.DockInside(this, InnerDock.Center, mDialogSize);
		}

		if(mDialogCollider != null)
		{
			mDialogCollider.DockInside(mDialog, InnerDock.Center, mDialogSize);
		}

		if(mBackground != null)
		{
			mBackground.DockInside(mDialog, InnerDock.Center, mDialogSize);
		}

		MarkDirtyRecursive();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Removing before adding keeps the update handler registered once, even if the page is
		// added to the stage again.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.AddSignalUpdate(HandleUpdate);

		if(PregameAreaValid)
		{
			// We used to look for page state changes here, and only activate if entering a new page
			// That check was removed, in the name of forward-thinking, because there doens't seem to
			// be much point to the special case effect
			bool doChange = true;

			// doChange is always true, so only a null PregameArea clears the scene.
			if(doChange && (PregameArea != null))
			{
				FPregameSceneManager.ActivateArea(PregameArea);
			}
			else
			{
				// Assume we want to clear when no scene is attached
				FPregameSceneManager.DeactivateAll();
			}

		}

	}

	public virtual void SetupSpindle()
	{

	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}

	public virtual void DataCleared()
	{
		// Reset of data indicates something clobbered all items and things in the sim-world
	}

	protected override void OnCompleteTransitionIn(AbstractGoTween tween)
	{
		base.OnCompleteTransitionIn(tween);

		// The sim and vis worlds are torn down before the caller's callback, so that callback
		// never sees them.
		if(mDestroyWorldOnTransitionInComplete)
		{
			FApp.DestroyVisWorld(true);
			FApp.DestroySimWorld();
		}

		if(mTransitionInComplete != null)
		{
			mTransitionInComplete();
		}
	}

	protected override void OnCompleteTransitionOut(AbstractGoTween tween)
	{
		base.OnCompleteTransitionOut(tween);

		if(mTransitionOutComplete != null)
		{
			mTransitionOutComplete();
		}
	}

	public override void StopAllTransitions()
	{
		if(mDialog != null)
		{
			Go.killAllTweensWithTarget(mDialog);
		}
	}
	
	public override void TransitionIn()
	{
		TransitionIn(mDialog);
	}

	public void TransitionIn(System.Action transitionInAction)
	{
		if(transitionInAction != null)
		{
			// Removing first keeps the same action from being subscribed twice when a transition
			// is requested again.
			mTransitionInComplete -= transitionInAction;
			mTransitionInComplete += transitionInAction;
		}

		TransitionIn(mDialog);
	}

	public override void TransitionOut()
	{
		TransitionOut(mDialog);
	}

	public void TransitionOut(System.Action transitionOutAction)
	{
		if(transitionOutAction != null)
		{
			mTransitionOutComplete -= transitionOutAction;
			mTransitionOutComplete += transitionOutAction;
		}

		TransitionOut(mDialog);
	}

	public virtual int GetNewStuffCount()
	{
		return 0;
	}

	//--- Begin Stuff For Teaching Pages

	/// <summary>
	/// A public string that stores the name of the current module that we are in the middle of teaching in the app
	/// </summary>
	/// <value>The current module.</value>
	public string CurrentModule
	{
		get
		{
			return mCurrentModule;
		}
	}

	/// <summary>
	/// A private Boolean that can be set to true to reveal what custom FX is being used to highlight the teaching step we are currently on
	/// Should usually be false unless we are in the middle of a teaching step that needs more than the default highlight
	/// </summary>
	/// <value><c>true</c> if this instance is using custom highlight; otherwise, <c>false</c>.</value>
	protected bool mIsUsingCustomHighlight
	{
		// True whenever the last chosen FX differs from the default, including before any FX has
		// been chosen, while the name is still empty.
		get
		{
			return mHighlightFXName != cDefaultHighlightFXName;
		}
	}


	/// <summary>
	/// Every read picks the FX for the current click target. For card, deck-entry and banner
	/// targets it also creates mFocusHighlightFX when missing, so setup code reads this in a
	/// fixed order. The main FX is rebuilt only when missing or destroyed.
	/// </summary>
	protected FGameObjectNode mLazyHighlightFX
	{
		get
		{
			string fxName = cDefaultHighlightFXName;
			if (mClickTarget is FDeckBuilderInventoryEntry)
			{
				FDeckBuilderInventoryEntry entry = mClickTarget as FDeckBuilderInventoryEntry;
				fxName = FVisCard.GetGlowPrefabPath(entry.SimProtoCard);
				if (entry.SimProtoCard.IsTag("SpellCard"))
				{
					mFocusHighlightFX = mFocusHighlightFX ?? new FGameObjectNode("Prefabs/UI/FXFTUECardHighlightSpell");
				}
				else
				{
					mFocusHighlightFX = mFocusHighlightFX ?? new FGameObjectNode("Prefabs/UI/FXFTUECardHighlight");
				}
			}
			else if (mClickTarget is FDeckBuilderDeckEntry)
			{
				fxName = "Prefabs/UI/FXSmallCardHighlight_Unit";
				mFocusHighlightFX = mFocusHighlightFX ?? new FGameObjectNode("Prefabs/UI/FXFTUESmallCardHighlight_Unit");
			}
			else if (mClickTarget is FPageSoloCampaignPoster || mClickTarget is FCollectionSelectorEntry)
			{
				fxName = "Prefabs/UI/FXBannerHighlight";
				mFocusHighlightFX = mFocusHighlightFX ?? new FGameObjectNode("Prefabs/UI/FXBannerHighlight");
			}
			if ((mHighlightFX == null) || mHighlightFX.GameObj == null)
			{
				mHighlightFX = new FGameObjectNode(fxName);
			}
			mHighlightFXName = fxName;
			return mHighlightFX;
		}
	}

	protected FGameObjectNode mLazyHandFX
	{
		get
		{
			// The HandFX has become the cursor, so we need to make selectino between these available
			if ((mHandFX == null) || (mHandFX.GameObj == null))
			{
				bool useHand = false;
				useHand = true;
				string fxName  = string.Format("Prefabs/UI/FXTeach{0}", useHand ? "Hand" : "Cursor");
				mHandFX  = new FGameObjectNode(fxName);
			}
			return mHandFX;
		}
	}

	/// <summary>
	/// Used to add the result of sub methods (see FPageDeckOpen) to the page that called them
	/// </summary>
	/// <param name="name">Name.</param>
	/// <param name="obj">Object.</param>
	public static void AddTeachResource(string name, object obj)
	{
		// The store is static and shared by all pages. A later add under the same name overwrites
		// the earlier value.
		mTeachResources[name] = obj;
	}

	public static bool HasTeachResource(string name)
	{
		return mTeachResources.ContainsKey(name);
	}

	/// <summary>
	/// A missing name returns default(T). A stored value of another type throws
	/// InvalidCastException.
	/// </summary>
	protected static T GetTeachResource<T>(string name)
	{
		if (mTeachResources.ContainsKey(name))
		{
			object obj = mTeachResources[name];
			return (T) obj;
		}
		else
		{
			return default(T);
		}
	}

	/// <summary>
	/// Like GetTeachResource, but removes the entry, so a second consume returns default(T).
	/// </summary>
	protected static T ConsumeTeachResource<T>(string name)
	{
		if (mTeachResources.ContainsKey(name))
		{
			object obj = mTeachResources[name];
			mTeachResources.Remove(name);
			return (T)obj;
		}
		else
		{
			return default(T);
		}
	}

	/// <summary>
	/// Advances through the teaching steps in a loop instead of recursing. A step that needs no
	/// user input sets mContinueToNextAction, so several such steps in a row run within this one
	/// call.
	/// </summary>
	protected void NextTeachStep()
	{
		mContinueToNextAction = true;

		while (mContinueToNextAction)
		{
			mContinueToNextAction = false;

			//check to see if next step is a close dialogue
			if (mCurrentStep >= 0)
			{
				// The step-complete callback runs at most once and is cleared, so it can never
				// fire again for a later step.
				if (mStepComplete != null)
				{
					mStepComplete();
					mStepComplete = null;
				}
				

				mStepUpdate = null;
			}

			// Every step starts from a clean slate: highlights, hand, stub copies and dimming from
			// the previous step are removed before the index moves on.
			HideTouchHelper();
			TeachDimPage(false);

			mCurrentStep++;

			// Running past the last step ends teaching. With an empty step list, BeginTeaching
			// completes straight away.
			if (mCurrentStep >= mTeachingSteps.Count)
			{
				CompleteTeaching();
				return;
			}

			ExecuteTeachStep();
		}
	}

	protected void HandleFailedTeaching()
	{
		TeachDimPage(false);
		CompleteTeaching();
	}

	/// <summary>
	/// Only one conversation panel is kept. Any previous one is sent out before the replacement is
	/// made.
	/// </summary>
	protected FPageConversationDialog GetDialoguePage()
	{
		if (mDialogPage != null)
		{
			mDialogPage.TransitionOut();
		}
		mDialogPage = new FPageConversationDialog("ConversationDialog");

		return mDialogPage;
	}

	/// <summary>
	/// Executes mTeachingSteps[mCurrentStep]. The teach collider lets touches through by default;
	/// only click, drag and blocking delay steps set it to swallow input.
	/// </summary>
	protected void ExecuteTeachStep()
	{
		if (!mTeachCollider.PassThrough)
		{
			mTeachCollider.PassThrough = true;
		}

		FTeachingBase step = mTeachingSteps[mCurrentStep];

		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTeachFlow(
			FApp.MetaManager,
			"TeachFlowEvent",
			mCurrentModule,
			TangoMeta.eTeachFlowState.Step,
			mCurrentStep,
			mTeachingSteps.Count,
			step.ToString()
		);

		// The step's own dim flag applies first. SetupTouchHelper may dim the page again
		// afterwards, regardless of this flag.
		TeachDimPage(step.DimPage);

		if (step is FTeachingDialogue)
		{
			FTeachingDialogue dialogueStep = step as FTeachingDialogue;
			//Show the dialogue page
			FPageConversationDialog dialoguePage = GetDialoguePage();
			dialoguePage.SetupData(true, 0f,
				dialogueStep.ActorName + ".png",
				dialogueStep.Title, FUI.Colors.UITitle,
				dialogueStep.Dialogue,
				dialogueStep.Placement,
				dialogueStep.ButtonText,
				dialogueStep.OffsetX,
				dialogueStep.OffsetY,
				NextTeachStep);

			FApp.HUD.PushPage(dialoguePage);

			//Then hilight any nodes and display the floating thumb
			if ((dialogueStep.TouchHelperStart != null) && !SetupTouchHelper(dialogueStep.TouchHelperStart, null, dialogueStep.UseHighlightFXs, 1f, dialogueStep.BounceHighlightedNode))
			{
				HandleFailedTeaching();
				return;
			}
		}
		//Similar to FTeachingDialogue except we have the freedom to show different button with different actions
		else if (step is FTeachingDialogueCustomButtons)
		{
			FTeachingDialogueCustomButtons dialogueStep = step as FTeachingDialogueCustomButtons;
			//Show the dialogue page
			FPageConversationDialog dialoguePage = GetDialoguePage();
			dialoguePage.SetupData(true, 0f,
				dialogueStep.ActorName + ".png",
				dialogueStep.Title, FUI.Colors.UITitle,
				dialogueStep.Dialogue,
				dialogueStep.Placement,
				null,
				dialogueStep.OffsetX,
				dialogueStep.OffsetY,
				NextTeachStep);

			dialoguePage.SetUpCustomButtons(dialogueStep);

			FApp.HUD.PushPage(dialoguePage);

			//Then hilight any nodes and display the floating thumb
			if ((dialogueStep.TouchHelperStart != null) && !SetupTouchHelper(dialogueStep.TouchHelperStart, null, dialogueStep.UseHighlightFXs, 1f, dialogueStep.BounceHighlightedNode))
			{
				HandleFailedTeaching();
				return;
			}
		}
		//Same as FTeachingDialogue except that it is NonModal; the conversation panel will appear and the user can click other buttons on the page without advancing the tutorial
		//note: if we've performed an action that dismisses <code>mFDialogPage</code> this will probably fail
		else if (step is FTeachingDialogueNonModal)
		{
			FTeachingDialogueNonModal dialogueStep = step as FTeachingDialogueNonModal;
			//Show the dialogue page
			FPageConversationDialog dialoguePage = GetDialoguePage();
			if (String.IsNullOrEmpty(dialogueStep.ActorName))
			{
				dialoguePage.SetupData(false, -1f,
					null,
					dialogueStep.Title, FUI.Colors.UITitle,
					dialogueStep.Dialogue,
					dialogueStep.Placement,
					null,
					dialogueStep.OffsetX,
					dialogueStep.OffsetY);
			}
			else
			{
				dialoguePage.SetupData(false, -1f,
					dialogueStep.ActorName + ".png",
					dialogueStep.Title, FUI.Colors.UITitle,
					dialogueStep.Dialogue,
					dialogueStep.Placement,
					null,
					dialogueStep.OffsetX,
					dialogueStep.OffsetY);
			}

			FApp.HUD.PushPage(dialoguePage);

			//We also need to move to the next tutorial step immediately since we aren't waiting for the user to click anything
			mContinueToNextAction = true;
		}
		else if (step is FTeachingDialogueClose)
		{
			// if the dialog page is already closed (i.e. some other transition started closing it already), just move to the next tutorial step
			if (mDialogPage != null && mDialogPage.OnStage && !mDialogPage.IsTransitioning) 
			{
				// Clicked Pages may attempt Teach dismissal of the conversation during their own (delayed) transitions, we
				// we can intentionally optionally specify a close action and let those pages handle it
				mDialogPage.SetCloseAction(NextTeachStep);
				mDialogPage.TransitionOut();
			} 
			else
			{
				mContinueToNextAction = true;
			}

			mHighlightedNodes.Clear();
		}
		else if (step is FTeachingClick)
		{
			FTeachingClick clickStep = step as FTeachingClick;

			// Swallow touches until HandleTeachSignalPress sees one land on the click target.
			mTeachCollider.PassThrough = false;

			if (!SetupTouchHelper(clickStep.ClickNode, null, clickStep.UseHighlightFXs, 1f, clickStep.BounceHighlightedNode, clickStep.HighlightParentNode))
			{
				HandleFailedTeaching();
				return;
			}

			mHighlightedNodes.Clear();
			mHighlightedNodes.Add(clickStep.ClickNode);
			// The parent is added only when it exists, so AdjustDialog never measures a null node.
			if (clickStep.HighlightParentNode && (clickStep.ClickNode != null) && clickStep.ClickNode.HasParent)
			{
				mHighlightedNodes.Add(clickStep.ClickNode.Parent);
			}

			AdjustDialog();
		}
		else if (step is FTeachingDrag)
		{
			FTeachingDrag dragStep = step as FTeachingDrag;
			mDraggingCorrectNode = false;
			mTeachCollider.PassThrough = false;

			FUIScrollListItem dragListItem = dragStep.DragNode as FUIScrollListItem;
			// A list that scrolls would take the drag gesture away from the item, so scrolling is
			// paused. mStepComplete restores it when NextTeachStep leaves this step.
			if (dragListItem != null && dragListItem.List.AllowDragging)
			{
				dragListItem.List.AllowDragging = false;
				mStepComplete = () => {dragListItem.List.AllowDragging = true;};
			}

			if (!SetupTouchHelper(dragStep.DragNode, dragStep.TouchHelperEnd, !dragStep.SuppressHighlight, dragStep.HighlightScale))
			{
				HandleFailedTeaching();
				return;
			}

			mHighlightedNodes.Clear();
			mHighlightedNodes.Add(dragStep.DragNode);
			mHighlightedNodes.Add(dragStep.DestinationNode);

			AdjustDialog();
		}
		else if (step is FTeachingMethod)
		{
			FTeachingMethod methodStep = step as FTeachingMethod;

			// A method step returns early, which skips the objective panel update and
			// MarkDirtyRecursive below. With ManualAdvance the method itself must call
			// NextTeachStep later.
			methodStep.Method();

			if (!methodStep.ManualAdvance)
			{
				NextTeachStep();
			}

			return;
		}
		else if (step is FTeachingDelay)
		{
			FTeachingDelay delayStep = step as FTeachingDelay;

			// A Time of zero or less schedules nothing. Such a delay step only ends when something
			// else calls NextTeachStep.
			if (delayStep.Time > 0)
			{
				FGameUtil.DelayExecute(delayStep.Time, NextTeachStep);
			}

			if (delayStep.BlockInput)
			{
				mTeachCollider.PassThrough = false;
			}
		}
		else if (step is FTeachingClicks)
		{
			FTeachingClicks clicksStep = step as FTeachingClicks;

			mTeachCollider.PassThrough = true;
			mDraggingCorrectNode = false;
			bool anySuccesses = false;

			mHighlightedNodes.Clear();
			foreach (FTeachingClicks.ClickData data in clicksStep.ClickNodes)
			{
				bool shouldHighlight = clicksStep.HighlightedNodes.Contains(data.ClickNode);
				bool shouldBounce= clicksStep.BounceNodes.Contains(data.ClickNode);

				// The step fails only when every listed node fails to set up. A single node that
				// is on stage is enough to keep going.
				anySuccesses |= MultipleTouchHelper(data.ClickNode, shouldHighlight, 1f, shouldBounce, false);

				if (shouldHighlight)
				{
					mHighlightedNodes.Add(data.ClickNode);
				}
			}

			if (!anySuccesses)
			{
				HandleFailedTeaching();
				return;
			}

			if (!clicksStep.IgnoreDialogOverlapCheck)
			{
				AdjustDialog();
			}
		}

		// in the inbetween while the next step has not complete();ed and we have not cleared our list
		if (step.ObjectiveText != null)
		{
			mObjectivePanel.SetParent(this);
			mObjectivePanel.DockInside(this, InnerDock.NorthWest, FPanelObjective.cBackgroundSize, 
			                           FApp.HUD.PageBlade.SpindleSize.x + 128f, 0.0f);
			mObjectivePanel.SetObjectiveText(null, step.ObjectiveText, string.Empty);
		}
		else if (mObjectivePanel != null)
		{
			mObjectivePanel.Unparent();
		}

		MarkDirtyRecursive();
	}

	public virtual void BeginTeaching(string module, System.Action completeAction = null)
	{
		
		// The Start event is sent before mCurrentStep is reset, so it reports whatever index the
		// previous run left behind.
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTeachFlow(
			FApp.MetaManager,
			"TeachFlowEvent",
			module,
			TangoMeta.eTeachFlowState.Start,
			mCurrentStep,
			mTeachingSteps.Count,
			null
		);

		mIsTeaching = true;

		mCurrentModule = module;

		FServerGameManager serverGameManager = FApp.ServerGameManager;
		// A cancellable server game is cancelled before teaching begins.
		if ((serverGameManager != null) && serverGameManager.AllowCancel)
		{
			FApp.ServerGameManager.Cancel();
		}

		//Lazy load objective panel in case the application is not running tutorials
		if (mTeachingSteps.Any(s => s.ObjectiveText != null) && mObjectivePanel == null)
		{
			mObjectivePanel = new FPanelObjective();
		}

		//Instantiate a node to make the tutorial acting on the page durring tutorial but not otherwise
		if (mTeachCollider == null)
		{
			mTeachCollider = new FUICollider(Name + ".TeachCollider");
			mTeachCollider.AddSignalPress(HandleTeachSignalPress);
			mTeachCollider.PassThrough = true;
		}

		mTeachCollider.SetParent(mDialog);
		mTeachCollider.ExpandToFill(mDialog);
		mTeachCollider.MoveToTop();

		// Touch-end is a global touch-manager hook, not a collider signal, so drags that finish
		// outside the collider are still seen. CompleteTeaching removes it.
		Futile.TouchManager.AddSingleTouchEndedAction(HandleTeachSignalEnd);

		FApp.HUD.PageMultiplayer.RefreshOpenPackButton();
		mHackDepth = true;

		mCompleteAction = completeAction;

		//And finally kick off the tutorial
		mCurrentStep = -1;
		// Starting at -1 makes the first NextTeachStep land on step 0.
		NextTeachStep();
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		if (!mIsTeaching)
		{
			return;
		}
		else
		{
			if (mStepUpdate != null)
			{
				mStepUpdate();
			}

			// Forces a full redraw every cRefreshInterval seconds (3 by default) while teaching.
			if (Time.time - mLastRefreshTime >= cRefreshInterval)
			{
				mLastRefreshTime = Time.time;
				MarkDirtyRecursive();
			}

			if ((mClickableCoveredNode != null) && mClickableCoveredNodeDirty)
			{
				// The real node stays under its floating copy. It is faded rather than hidden so
				// it keeps its layout and input. HideTouchHelper restores the saved alpha.
				mClickableCoveredNode.Alpha = 0.01f;   // Super dim, but not invisible
				mClickableCoveredNodeDirty = false;
			}

			// The highlight was set up invisible in SetupTouchHelper and is shown one update
			// later, after positions have settled. Reassigning Anchor reruns its setter so the
			// scale is recomputed.
			if (mClickableCoveredNodeDelayedHighlight)
			{
				mClickableCoveredNodeDelayedHighlight = false;
				mLazyHighlightFX.Visible = true;
				mLazyHighlightFX.Anchor = mLazyHighlightFX.Anchor;	// call setter to handle scaling
				mLazyHighlightFX.MarkDirtyRecursive();
				if (mFocusHighlightFX != null)
				{
					mFocusHighlightFX.Visible = true;
					mFocusHighlightFX.Anchor = mFocusHighlightFX.Anchor;	// call setter to handle scaling
					mFocusHighlightFX.MarkDirtyRecursive();
				}
			}

			//Keep the clickable node in the same postion as the node it came from (since it moves, say if the player has scrolled a list)
			if (mClickableNode != null)
			{
				mClickableTracker.UpdateDepths();
				if (mClickableParentTracker != null)
				{
					mClickableParentTracker.UpdateDepths();
				}

				// Converts the real target's position into dialog space each frame, so the stub
				// copy follows the target when a list scrolls. Writes happen only when the
				// position actually changed.
				FNode node = mClickTarget.HasParent ? mClickTarget.Parent : mClickTarget;
				Vector2 newPos = mDialog.ScreenToLocal(node.LocalToScreen(mClickTarget.Position));

				if ((mLastClickTargetPos.x != newPos.x) || (mLastClickTargetPos.y != newPos.y))
				{
					mClickableNode.Position = newPos;
					mLazyHighlightFX.Position = newPos;
					mLastClickTargetPos = newPos;
					if (mFocusHighlightFX != null)
					{
						mFocusHighlightFX.Position = newPos;
					}
				}
			}

			//see if the case in which we've refreshed the dragNode's font and in the process made the clickable fonts invisible, if so do stuff to it
			//(Knowing that the ClickableNode can change is also odd- but this actually works better in certain cases (in the DeckOpen page))
			if ((mClickableNode != null) && (mClickableTracker != null))
			{
				// A font atlas rebuild can blank the text baked into the stub, so the whole touch
				// helper is rebuilt from the saved target, destination and flags.
				bool fontAtlasChanged = mClickableTracker.CheckForFontAtlasChanges3();
				if (mClickableParentTracker != null)
				{
					fontAtlasChanged |= mClickableParentTracker.CheckForFontAtlasChanges3();
				}
				if (fontAtlasChanged && (mClickTarget != null))
				{
					//When redoing it we fallback to the node that we started with (mClickTarea) so parameters are the same as used before
					if (!SetupTouchHelper(mClickTarget, mLastDestinationNode, mUseHighlightFXOnClickTarget, mHighlightScale, mBounceClickTarget, mHighlightParentNode))
					{
						HandleFailedTeaching();
						return;
					}
				}
			}

			//Cases in which we don't have a callback to run directly after a step completes so run
			if(mTeachingSteps != null && mCurrentStep < mTeachingSteps.Count && mTeachingSteps[mCurrentStep] is FTeachingDialogueClose)
			{
				if (mDialogPage == null)
				{
					mContinueToNextAction = true;
				}
				else
				{
					if (mDialogPage != null && mDialogPage.OnStage && !mDialogPage.IsTransitioning) 
					{
						// Clicked Pages may attempt Teach dismissal of the conversation during their own (delayed) transitions, we
						// we can intentionally optionally specify a close action and let those pages handle it
						mDialogPage.SetCloseAction(NextTeachStep);
						mDialogPage.TransitionOut();
					} 
				}
			} 
		}
	}

	/// <summary>
	/// Press handler for the teach collider. It assumes mCurrentStep indexes a valid step whenever
	/// teaching is on.
	/// </summary>
	public void HandleTeachSignalPress(FUICollider collider, FTouch touch)
	{
		if (!mIsTeaching)
		{
			return;
		}

		mTeachCollider.MoveToTop();

		if (mTeachingSteps[mCurrentStep] is FTeachingDrag)
		{
			// Cleared on every press, so a drag only counts if this press started on the drag
			// node.
			mDraggingCorrectNode = false;

			FTeachingDrag dragStep = (FTeachingDrag) mTeachingSteps[mCurrentStep];

			if (dragStep.DragNode == null)
			{
				return;
			}

			if (IsPointOverNode(touch.Position, dragStep.DragNode))
			{
				// Letting the touch through makes the underlying node receive this drag.
				// HandleTeachSignalEnd then checks where it ended.
				mTeachCollider.PassThrough = true;
				mDraggingCorrectNode = true;
			}
		}
		else if (mTeachingSteps[mCurrentStep] is FTeachingClick)
		{
			FTeachingClick clickStep = (FTeachingClick) mTeachingSteps[mCurrentStep];

			if (IsPointOverNode(touch.Position, clickStep.ClickNode))
			{
				mTeachCollider.PassThrough = true;

				// Either advance on press, or remember the press so the release decides.
				if (clickStep.AdvancedOnPress)
				{
					NextTeachStep();
				}
				else
				{
					mDraggingCorrectNode = true;
				}
			}
			else if (mClickableNode != null)
			{
				Flash(mClickableNode, clickStep.HighlightScale);
			}
			else
			{
				Flash(clickStep.ClickNode, clickStep.HighlightScale);
			}
		}
		else if (mTeachingSteps[mCurrentStep] is FTeachingClicks)
		{
			mTeachCollider.PassThrough = true;
			bool pointOnNode = false;

			FTeachingClicks clicksStep = (FTeachingClicks) mTeachingSteps[mCurrentStep];

			foreach (FTeachingClicks.ClickData data in clicksStep.ClickNodes)
			{
				if (IsPointOverNode(touch.Position, data.ClickNode) && data.AdvancedOnPress)
				{
					NextTeachStep();
					pointOnNode = true;
					break;
				}
			}

			// The flash hint is shown only when there is a single node, since with several it is
			// unclear which one to flash.
			if (!pointOnNode && clicksStep.ClickNodes.Count == 1)
			{
				Flash(clicksStep.ClickNodes.First().ClickNode);
			}
		}
	}

	/// <summary>
	/// Called from other pages. It does nothing unless mCurrentStep is within the step list and
	/// teaching is on.
	/// </summary>
	public void HandleTeachSignalFromAnotherPage()
	{
		if((mTeachingSteps == null) || ((mTeachingSteps.Count <= mCurrentStep) || (mCurrentStep < 0)))
		{
			return;
		}

		if (!IsTeaching)
		{
			return;
		}

		if (mTeachingSteps[mCurrentStep] is FTeachingClick)
		{
			FTeachingClick clickStep = (FTeachingClick)mTeachingSteps[mCurrentStep];

			if (mClickableNode != null)
			{
				Flash(mClickableNode, clickStep.HighlightScale);
			}
			else
			{
				Flash(clickStep.ClickNode, clickStep.HighlightScale);
			}
		}
	}
	public void HandleTeachSignalEnd(FTouch touch)
	{
		int stepAtRelease = mCurrentStep;
		if (!mIsTeaching)
		{
			return;
		}

		if (mTeachingSteps[mCurrentStep] is FTeachingDrag)
		{
			if (mDraggingCorrectNode)
			{
				FTeachingDrag dragStep = (FTeachingDrag)mTeachingSteps[mCurrentStep];
				if (dragStep.DragNode == null)
				{
					return;
				}
				// Normally the drag must end over DestinationNode. With Inverse it must end
				// anywhere except over it.
				if ((!dragStep.Inverse && IsPointOverNode(touch.Position, dragStep.DestinationNode)) ||
				     (dragStep.Inverse && !IsPointOverNode(touch.Position, dragStep.DestinationNode)))
				{
					if (dragStep.CompleteOnDrag)
					{
						NextTeachStep();
					}
				}
				//not sure I understand this line but changing nodes and assigning them to GetDragNode and gEtdestinatioNnode causes the arrow to magically update itself and stop pointing at the previously saved position
				else if ((dragStep.GetDragNode != null) ||
					     (dragStep.GetDestinationNode != null))
				{
					if(!SetupTouchHelper(dragStep.DragNode, dragStep.TouchHelperEnd))
					{
						HandleFailedTeaching();
						return;
					}
				}
			}
		}
		else if (mTeachingSteps[mCurrentStep] is FTeachingClick)
		{
			if (mDraggingCorrectNode)
			{
				FTeachingClick clickStep = (FTeachingClick)mTeachingSteps[mCurrentStep];

				if (!clickStep.AdvancedOnPress)
				{
					if (clickStep.ClickNodeCollider != null)
					{
						// A release within 150 units of the collider's rect still counts, so a
						// slightly missed tap does not stall the tutorial.
						if (IsPointOverCollider(touch.Position, clickStep.ClickNodeCollider, 150f))
						{
							NextTeachStep();
						}
					}
					else if (IsPointOverNode(touch.Position, clickStep.ClickNode))
					{
						NextTeachStep();
					}
				}
			}
		}
		else if (mTeachingSteps[mCurrentStep] is FTeachingClicks)
		{
			FTeachingClicks clicksStep = (FTeachingClicks) mTeachingSteps[mCurrentStep];
			mTeachCollider.PassThrough = true;

			foreach (FTeachingClicks.ClickData data in clicksStep.ClickNodes)
			{
				if (!data.AdvancedOnPress)
				{
					if ((data.ClickNodeCollider != null) && IsPointOverCollider(touch.Position, data.ClickNodeCollider, 150f))
					{
						NextTeachStep();
						break;
					}
					if (IsPointOverNode(touch.Position, data.ClickNode))
					{
						NextTeachStep();
						break;
					}
				}
			}
		}
		else
		{
			// Any other step type leaves the collider and drag state alone.
			return;
		}

		// After any handled release, the next press must hit the correct node again before input
		// passes through.
		mDraggingCorrectNode = false;
		if (mCurrentStep == stepAtRelease)
		{
			mTeachCollider.PassThrough = false;
		}
	}

	/// <summary>
	/// Tests the node's extents, re-centred into global space through its parent, against the
	/// point. ignoreX or ignoreY drops that axis, for example to accept any height inside a column.
	/// A node without a parent never matches.
	/// </summary>
	protected bool IsPointOverNode(Vector2 position, FNode node, bool ignoreX = false, bool ignoreY = false)
	{
		if (node == null || node.Parent == null)
		{
			return false;
		}

		Rect extent = node.Extents;
		extent.center = node.Parent.LocalToGlobal(extent.center);

		bool crossedFirst = true;

		if (!ignoreX)
		{
			if (extent.xMin > position.x || extent.xMax < position.x)
			{
				crossedFirst = false;
			}
		}

		if (!ignoreY)
		{
			if (extent.yMin > position.y || extent.yMax < position.y)
			{
				crossedFirst = false;
			}
		}

		return crossedFirst;
	}

	/// <summary>
	/// Tries three checks in turn: the node extents, the collider's own hit test, then distance
	/// from the collider rect. The last one accepts a point only when its distance is strictly
	/// below allowedDistanceFromExtents, so the default of 0 adds nothing.
	/// </summary>
	protected bool IsPointOverCollider(Vector2 position, FUICollider collider, float allowedDistanceFromExtents = 0f)
	{
		if (IsPointOverNode(position, collider))
		{
			return true;
		}

		if (collider.ContainsPoint(position))
		{
			return true;
		}

		Vector2 localPosition = GlobalToLocal(position);
		Rect extents = collider.ColliderRect;
		extents.center = collider.Parent.LocalToGlobal(extents.center);

		float distanceToPoint = extents.DistanceToPoint(localPosition);
		if (distanceToPoint < allowedDistanceFromExtents){
			return true;
		}

		return false;
	}

	public virtual void CompleteTeaching()
	{
		// Sent before ClearTeachingSteps, so the event still carries the real step count.
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTeachFlow(
			FApp.MetaManager,
			"TeachFlowEvent",
			mCurrentModule,
			TangoMeta.eTeachFlowState.Complete,
			mCurrentStep,
			mTeachingSteps.Count,
			null
		);
		//Done with the action steps
		ClearTeachingSteps();

		//Kill the input blocker node used by the page to facilitate tutorial
		if (mTeachCollider != null)
		{
			mTeachCollider.Unparent();
		}

		//Get rid of the objective panel
		if (mObjectivePanel != null)
		{
			mObjectivePanel.Unparent();
		}

		if (mDialogPage != null)
		{
			mDialogPage.TransitionOut();
		}

		HideTouchHelper();
		mIsTeaching = false;
		mCurrentModule = string.Empty;
		mStepUpdate = null;

		//Finally, we need to remove the single ended touch action
		Futile.TouchManager.RemoveSingleTouchEndedAction(HandleTeachSignalEnd);

		FApp.HUD.PageMultiplayer.RefreshOpenPackButton();
		mHackDepth = false;
		FApp.HUD.SyncPageDepths();

		// Relayout runs after the depth sync and before the caller's completion action, so that
		// action sees the page in its normal state.
		LayoutPage();

		// Runs last, after all teaching state is reset, so it can safely begin another module.
		if (mCompleteAction != null)
		{
			mCompleteAction();
		}
	}

	//All of the functionality below is designed to make it easy to create teaching steps
	//All of the logic is in SetupTeachingPage to handle them
	//Constructs an FTeachingMethod from a method call then adds it to the list
	public FTeachingMethod AddTeachMethodCall(System.Action action, bool manualAdvance = false)
	{
		FTeachingMethod step = new FTeachingMethod()
		{
			Method = action,
			ManualAdvance = manualAdvance
		};
		mTeachingSteps.Add(step);

		return step;
	}

	/// <summary>
	/// Adds a new step where a dialogue panel with the given parameters is shown and highlights the givenn node (see SetupTouchHelper for description
	/// of the behavoir of FTeachingDialogue)
	/// </summary>
	/// <param name="actorName">Actor name.</param>
	/// <param name="title">Title.</param>
	/// <param name="dialogue">Dialogue.</param>
	/// <param name="objectiveText">Objective text.</param>
	/// <param name="highlightNode">Highlight node.</param>
	public FTeachingDialogue AddTeachDialogue(string actorName, string title, string dialogue, string objectiveText = null,  FNode highlightNode = null, 
		InnerDock placement = InnerDock.NorthWest, Func<FNode> getHighlightNode = null, bool useFXsOnHighlightedNode = true, bool bounceHighlightedNode = true, 
		int offsetX = 0, int offsetY = 0, string buttonText = null)
	{
		FTeachingDialogue step = new FTeachingDialogue()
		{
			ActorName = actorName,
			Title = title,
			Dialogue = dialogue,
			ObjectiveText = objectiveText,
			ButtonText = buttonText,

			TouchHelperStart = highlightNode,
			GetTouchHelperStart = getHighlightNode,
			UseHighlightFXs = useFXsOnHighlightedNode,
			BounceHighlightedNode = bounceHighlightedNode,
			Placement = placement,
			OffsetX = offsetX,
			OffsetY = offsetY
		};
		mTeachingSteps.Add(step);

		return step;
	}

	public FTeachingDialogueCustomButtons AddTeachDialogueCustomButtons(string actorName, string title, string dialogue, FUIButton button0, System.Action<FUIButton, FTouch> butt0Press, FUIButton button1, System.Action<FUIButton, FTouch> butt1Press, string objectiveText = null,  FNode highlightNode = null, 
		InnerDock placement = InnerDock.NorthWest, Func<FNode> getHighlightNode = null, bool useFXsOnHighlightedNode = true, bool bounceHighlightedNode = true, 
		int offsetX = 0, int offsetY = 0)
	{
		FTeachingDialogueCustomButtons step = new FTeachingDialogueCustomButtons()
		{
			ActorName = actorName,
			Title = title,
			Dialogue = dialogue,
			ObjectiveText = objectiveText,

			TouchHelperStart = highlightNode,
			GetTouchHelperStart = getHighlightNode,
			UseHighlightFXs = useFXsOnHighlightedNode,
			BounceHighlightedNode = bounceHighlightedNode,
			Placement = placement,
			OffsetX = offsetX,
			OffsetY = offsetY,
			Button0 = button0,
			Button0Press = butt0Press,
			Button1 = button1,
			Button1Press = butt1Press,
		};
		mTeachingSteps.Add(step);
		return step;
	}

	public FTeachingDialogueNonModal AddTeachDialogueNonModal(string actorName, string title, string dialogue, string objectiveText = null,  FNode highlightNode = null, 
		InnerDock placement = InnerDock.NorthWest, Func<FNode> getHighlightNode = null, int offsetX = 0, int offsetY = 0)
	{
		FTeachingDialogueNonModal step = new FTeachingDialogueNonModal()
		{
			ActorName = actorName,
			Title = title,
			Dialogue = dialogue,
			ObjectiveText = objectiveText,
			TouchHelperStart = highlightNode,		
			GetTouchHelperStart = getHighlightNode,
			Placement = placement,
			OffsetX = offsetX,
			OffsetY = offsetY
		};
		mTeachingSteps.Add(step);
		return step;
	}

	public FTeachingDialogueClose AddTeachDialogueClose()
	{
		FTeachingDialogueClose step = new FTeachingDialogueClose();
		mTeachingSteps.Add(step);
		return step;
	}

	public FTeachingDrag AddTeachDrag(FNode dragNode, FNode destinationNode, string objectiveText = null, FNode dragHelperTarget = null,
		bool inverse = false, bool completeOnDrag = true, bool suppressHighlight = false, float highlightScale = 1f)
	{
		FTeachingDrag step = new FTeachingDrag()
		{
			DragNode = dragNode,
			DestinationNode = destinationNode,
			ObjectiveText = objectiveText,
			Inverse = inverse,
			CompleteOnDrag = completeOnDrag,
			SuppressHighlight = suppressHighlight,
			HighlightScale = highlightScale
		};
		// The hand travels to dragHelperTarget when one is given, otherwise to the destination
		// node.
		step.TouchHelperEnd = dragHelperTarget ?? destinationNode;
		mTeachingSteps.Add(step);

		return step;
	}

	/// <summary>
	/// Resolves the drag node through getDragNode now, for the first target, and keeps the getter
	/// on the step for later lookups.
	/// </summary>
	public FTeachingDrag AddTeachDrag(Func<FNode> getDragNode, FNode destinationNode, string objectiveText = null, FNode dragHelperTarget = null,
		bool inverse = false, bool completeOnDrag = true, bool suppressHighlight = false, float highlightScale = 1f)
	{
		if (getDragNode != null)
		{
			getDragNode();
		}

		FTeachingDrag step = AddTeachDrag(getDragNode(), destinationNode, objectiveText, dragHelperTarget, inverse, completeOnDrag, suppressHighlight, highlightScale);
		step.GetDragNode = getDragNode;

		return step;
	}

	public FTeachingClick AddTeachClick(FNode clickNode, FUICollider clickNodeCollider, string objectiveText = null,
		bool useHighlightFXs = true, bool bounceClickTarget = true, bool highlightParentNode = false, bool advanceStepOnPress = false,
		float highlightScale = 1f)
	{
		FTeachingClick step = new FTeachingClick()
		{
			ClickNode = clickNode,
			ClickNodeCollider = clickNodeCollider,
			ObjectiveText = objectiveText,
			UseHighlightFXs = useHighlightFXs,
			BounceHighlightedNode = bounceClickTarget,
			HighlightParentNode = highlightParentNode,

			AdvancedOnPress = advanceStepOnPress,
			HighlightScale = highlightScale
		};
		mTeachingSteps.Add(step);

		return step;
	}

	public FTeachingClicks AddTeachClicks(List<FTeachingClicks.ClickData> clickNodes,
	                                    bool ignoreDialogOverlapCheck = false, string objectiveText = null,
	                                    List<FNode> highlightNodes = null, List<FNode> bounceNodes = null)
	                                    
	{
		FTeachingClicks step = new FTeachingClicks();
		step.ClickNodes = clickNodes;
		step.ObjectiveText = objectiveText;
		step.IgnoreDialogOverlapCheck = ignoreDialogOverlapCheck;
		step.HighlightedNodes = (highlightNodes == null) ? new List<FNode>() : highlightNodes;
		step.BounceNodes = (bounceNodes == null) ? new List<FNode>() : bounceNodes;

		mTeachingSteps.Add(step);

		return step;
	}

	/// <summary>
	/// Stores only the getters. The click node and collider are looked up from them when the step
	/// runs, so the nodes can be created after the step is added.
	/// </summary>
	public FTeachingClick AddTeachClick(Func<FNode> getClickNode, Func<FUICollider> getClickNodeCollider, string objectiveText = null,
	                                    bool advanceStepOnPress = false)
	{
		if (getClickNode != null)
		{
			getClickNode();
		}

		FTeachingClick step = new FTeachingClick()
		{
			GetClickNode = getClickNode,
			GetClickNodeCollider = getClickNodeCollider,
			ObjectiveText = objectiveText,
			AdvancedOnPress = advanceStepOnPress
		};
		mTeachingSteps.Add(step);

		return step;
	}

	public FTeachingDelay AddTeachDelay(float time, bool blockInput = false)
	{
		FTeachingDelay step = new FTeachingDelay()
		{
			Time = time,
			BlockInput = blockInput
		};
		mTeachingSteps.Add(step);

		return step;
	}

	public void ClearTeachingSteps()
	{
		mTeachingSteps.Clear();
	}

	/// <summary>
	/// Lighter helper used for multi-click steps. It highlights and bounces the real node in place
	/// and makes no floating copy. It returns false only for a null or off-stage node.
	/// </summary>
	protected bool MultipleTouchHelper(FNode dragNode, bool highlight = true, float highlightScale = 1f, bool bounce = true, bool dimPage = true)
	{
		if (dragNode == null)
		{
			return false;
		}

		if (dragNode.Stage == null)
		{
			return false;
		}

		TeachDimPage(dimPage);

		mClickTarget = dragNode;
		dragNode.MoveToTop();

		if (highlight)
		{
			mLazyHighlightFX.SetParent(dragNode);
			mLazyHighlightFX.DockInside(dragNode, InnerDock.Center);
			mLazyHighlightFX.MoveToBottom();

			if (mFocusHighlightFX != null)
			{
				mFocusHighlightFX.SetParent(dragNode);
				mFocusHighlightFX.DockInside(dragNode, InnerDock.Center, dragNode.Extents.size);
				mFocusHighlightFX.MoveToBottom();

			}
		}

		if (bounce)
		{
			mClickTarget.RemoveAllActions();

			// The bounce grows by 20% over 0.5s, then falls back over 0.5s with a bounce ease. A
			// repeat count of -1 loops until HideTouchHelper removes the actions.
			FEntityActionSequence tweenUp = new FEntityActionSequence(
				new FEntityActionTweenPropertyToFloat(0.5f, "Scale", 1.0f, 1.2f, GoEaseType.Linear),
				new FEntityActionTweenPropertyToFloat(0.5f, "Scale", 1.2f, 1.0f, GoEaseType.BounceOut));

			FEntityActionRepeat repeat = new FEntityActionRepeat(-1, tweenUp);
			mClickTarget.AddAction(repeat);
		}

		return true;
	}

	//Workhorse function to setup nodes, dialogs, and animations when beginning teaching (when hilighting and dragging)
	protected bool SetupTouchHelper(FNode dragNode, FNode destinationNode = null, bool highlight = true, float highlightScale = 1f, bool bounce = true,
		bool highlightParentNode = false)
	{
		//This needs to be preserved for the case in which it gets refreshed
		mLastDestinationNode = destinationNode;

		//Clear the old highlight if it exists
		HideTouchHelper();

		if (dragNode == null)
		{
			return false;
		}

		if (dragNode.Stage == null)
		{
			return false;
		}

		FNode node = dragNode.HasParent ? dragNode.Parent : dragNode;

		mClickTarget = dragNode;
		mUseHighlightFXOnClickTarget = highlight;
		mHighlightScale = highlightScale;
		mBounceClickTarget = bounce;
		mHighlightParentNode = highlightParentNode;

		// startPos is in mDialog space, which is where the stub, highlight and hand are parented.
		// screenPos is only used for the on-screen check.
		Vector2 startPos = mDialog.ScreenToLocal(node.LocalToScreen(dragNode.Position));
		Vector2 screenPos = node.LocalToScreen(dragNode.Position);
		// Rejects a target outside the screen-bounds check with its buffer of 10, so nothing is
		// pointed at off screen.
		if (!Futile.Screen.WithinScreen(screenPos.x, screenPos.y, 10f)) // X percent buffer of screen allowed
		{
			return false;
		}

		dragNode.MoveToTop();

		//handle the simpler case in which given just one node and we just need to hilight it
		if (destinationNode == null)
		{
			TeachDimPage(true);
			
			if (highlight)
			{
				//Make the highlight start invisible and make it visible in
				//HandleUpdate (which is called after everything is setup) to prevent visual glitch
				mClickableCoveredNodeDelayedHighlight = true;
				mLazyHighlightFX.SetParent(mDialog);
				mLazyHighlightFX.DockInside(mDialog, InnerDock.Center);
				mLazyHighlightFX.Position = startPos;
				mLazyHighlightFX.Visible = false;

				if(mFocusHighlightFX != null)
				{
					mFocusHighlightFX.SetParent(mDialog);
					mFocusHighlightFX.DockInside(mDialog, InnerDock.Center, dragNode.Extents.size);
					mFocusHighlightFX.Position = startPos;
					mFocusHighlightFX.Visible = false;
				}
			}
			//Make a copy of the node we want to hilight that will move around independent of the node it is a copy
			GameObject clickableNodeStub = dragNode.Make3D();
			GameObject clickableParentNodeStub = (highlightParentNode && dragNode.HasParent) ? dragNode.Parent.Make3D() : null;
			if (clickableNodeStub == null)
			{
				return false;
			}
			if (clickableParentNodeStub != null)
			{
				Vector2 parentStartPos = mDialog.ScreenToLocal(node.Parent.LocalToScreen(dragNode.Parent.Position));

				mClickableParentNode = new FGameObjectNode(clickableParentNodeStub, false, null);
				mClickableParentNode.SetParent(mDialog);
				mClickableParentNode.DockInside(mDialog, InnerDock.Center);
				// The stubs are turned 180 degrees about Y, the same turn applied to the highlight
				// FX in the drag branch below.
				mClickableParentNode.GameObj.transform.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
				mClickableParentTracker = mClickableParentNode.GameObj.GetComponent<F3DTracker>();
				// The parent copy sits at offset depth 2900 and the node copy at 3000, so the
				// clicked node always draws over its parent.
				mClickableParentTracker.OffsetDepth = 2900;
				mClickableParentNode.Position = parentStartPos;
				foreach (MeshFilter meshFilter in mClickableParentNode.GameObj.GetComponentsInChildren<MeshFilter>())
				{
					// The meshes inside the copy are shifted back by the copy's own position. This
					// keeps the geometry where the original drew it while the node itself is moved
					// to startPos.
					meshFilter.transform.localPosition = -parentStartPos;
				}

				//Save this, we actually need to mess with Alpha on the entity it came from if it's a List item, the Stub is something entirely different and doesn't exist on the screen
				mClickableCoveredNode = dragNode.Parent;
			}
			else
			{
				mClickableCoveredNode = dragNode;
			}

			mClickableNode = new FGameObjectNode(clickableNodeStub, false, null);
			mClickableNode.SetParent(mDialog);
			mClickableNode.DockInside(mDialog, InnerDock.Center);
			mClickableNode.GameObj.transform.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
			mClickableTracker = mClickableNode.GameObj.GetComponent<F3DTracker>();
			mClickableTracker.OffsetDepth = 3000;
			mClickableNode.Position = startPos;
			foreach (MeshFilter meshFilter in mClickableNode.GameObj.GetComponentsInChildren<MeshFilter>())
			{
				meshFilter.transform.localPosition = -startPos;
			}
			//Save this, it will be white-ed out in the HandleUpdate function to prevent visual glitches
			mClickableCoveredNodeDirty = true;
			// Alpha is saved before HandleUpdate fades the node, so HideTouchHelper can restore
			// it.
			mClickableCoveredNodeAlpha = mClickableCoveredNode.Alpha;

			//make it so the button we are teaching will be a floatign stub that gently pulses between size of 1 and 1.2, and same for hilight effect
			if (bounce)
			{
				mClickableNode.RemoveAllActions();

				// Posters and selector entries are large, so they pulse only 5% over 0.7s each
				// way. Everything else pulses 20% over 0.5s.
				if (dragNode is FPageSoloCampaignPoster || dragNode is FCollectionSelectorEntry)
				{
					FEntityActionSequence tweenUp2 = new FEntityActionSequence(
						new FEntityActionTweenPropertyToFloat(0.7f, "Scale",   1.0f,  1.05f, GoEaseType.Linear),
						new FEntityActionTweenPropertyToFloat(0.7f, "Scale", 1.05f,  1.0f, GoEaseType.SineInOut));

					FEntityActionRepeat repeat2 = new FEntityActionRepeat(-1, tweenUp2);
					mClickableNode.AddAction(repeat2);

					if (highlight)
					{
						mLazyHighlightFX.RemoveAllActions();

						FEntityActionSequence tweenUp3 = new FEntityActionSequence(
							new FEntityActionTweenPropertyToFloat(0.7f, "Scale", 1.0f, 1.05f, GoEaseType.Linear),
							new FEntityActionTweenPropertyToFloat(0.7f, "Scale", 1.05f, 1.0f, GoEaseType.SineInOut));

						FEntityActionRepeat repeat3 = new FEntityActionRepeat(-1, tweenUp3);
						mLazyHighlightFX.AddAction(repeat3);
					}
				}
				else
				{
					FEntityActionSequence tweenUp = new FEntityActionSequence(
						new FEntityActionTweenPropertyToFloat(0.5f, "Scale", 1.0f, 1.2f, GoEaseType.Linear),
						new FEntityActionTweenPropertyToFloat(0.5f, "Scale", 1.2f, 1.0f, GoEaseType.SineInOut));

					FEntityActionRepeat repeat = new FEntityActionRepeat(-1, tweenUp);

					mClickableNode.AddAction(repeat);

					if (highlight)
					{
						// The highlight is sized relative to a default button. For example, a node
						// twice FUIButton.DefaultSize wide gets ScaleX 2.
						mLazyHighlightFX.ScaleX = dragNode.Extents.size.x / FUIButton.DefaultSize.x;
						mLazyHighlightFX.ScaleY = dragNode.Extents.size.y / FUIButton.DefaultSize.y;
					}

				}
			}
			return true;
		}

		// Drag case: the highlight stays on the real node, and an animated hand shows the path to
		// the destination.
		if (highlight)
		{
			mLazyHighlightFX.SetParent(dragNode);
			mLazyHighlightFX.DockInside(dragNode, InnerDock.Center);
			
			// if the highlight FX is the default red "button highlight"  rotate its FX 180
			// however if it's a custom one because the case of the deck builer page, rotate it on the x axist instead of the default Z
			mLazyHighlightFX.GameObj.transform.eulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
			// The prefab scale is multiplied by the node's longer side times highlightScale. For
			// example, a 100x60 node at scale 1 multiplies it by 100.
			mLazyHighlightFX.GameObj.transform.localScale *= Mathf.Max( dragNode.Extents.size.x, dragNode.Extents.size.y) * highlightScale;
			mLazyHighlightFX.MoveToBottom();

			if (mFocusHighlightFX != null)
			{
				mFocusHighlightFX.SetParent(dragNode);
				mFocusHighlightFX.DockInside(dragNode, InnerDock.Center);
				mFocusHighlightFX.GameObj.transform.eulerAngles = new Vector3(0.0f, 0.0f, 90.0f);
				mFocusHighlightFX.GameObj.transform.localScale *= Mathf.Max( dragNode.Extents.size.x, dragNode.Extents.size.y) * highlightScale;
				mFocusHighlightFX.MoveToBottom();

			}
		}

		//make the dialog highlight move from the highlighted node to the node we are highlighitng it for
		Vector2 stubEndPos = Vector2.zero;
		mLazyHandFX.SetParent(mDialog);
		mLazyHandFX.Scale = 150f;

		// The destination goes through the same conversion and on-screen check as the start
		// position.
		FNode destNode = destinationNode.HasParent ? destinationNode.Parent : destinationNode;
		stubEndPos = mDialog.ScreenToLocal(destNode.LocalToScreen(destinationNode.Position));
		screenPos = destNode.LocalToScreen(destinationNode.Position);
		if (!Futile.Screen.WithinScreen(screenPos.x, screenPos.y, 10f)) // X percent buffer of screen allowed
		{
			return false;
		}

		// One loop: jump to the start, pop in over 0.3s, travel for 2s on x and y together, then
		// shrink out over 0.3s. That is 2.6s per cycle, repeated until cleanup.
		FEntityActionSequence seq = new FEntityActionSequence(
			new FEntityActionCallMethod(() => mLazyHandFX.Position = startPos),
			new FEntityActionTweenPropertyToFloat(0.3f, "Scale", 0f, mLazyHandFX.Scale, GoEaseType.BackOut),
			new FEntityActionSpawn(
				new FEntityActionTweenPropertyToFloat(2f, "x", startPos.x, stubEndPos.x),
				new FEntityActionTweenPropertyToFloat(2f,  "y", startPos.y,  stubEndPos.y)
			),
			new FEntityActionTweenPropertyToFloat(0.3f, "Scale", mLazyHandFX.Scale, 0f, GoEaseType.BackIn)
			);

		FEntityActionRepeat rep = new FEntityActionRepeat(-1, seq);
		mLazyHandFX.AddAction(rep);

		return true;
	}

	/// <summary>
	/// Undoes everything SetupTouchHelper and MultipleTouchHelper created. Calling it twice is
	/// harmless because each field is nulled after cleanup.
	/// </summary>
	protected void HideTouchHelper()
	{
		if (mHighlightFX != null)
		{
			FNode.Cleanup(mHighlightFX);
			mHighlightFX = null;
		}

		if (mFocusHighlightFX != null)
		{
			FNode.Cleanup(mFocusHighlightFX);
			mFocusHighlightFX = null;
		}

		if (mHandFX != null)
		{
			FNode.Cleanup(mHandFX);
			mHandFX = null;
		}

		if (mClickableNode != null)
		{
			FNode.Cleanup(mClickableNode);
			mClickableNode = null;
		}

		if (mClickableParentNode != null)
		{
			FNode.Cleanup(mClickableParentNode);
			mClickableParentNode = null;
		}

		if (mClickableCoveredNode != null)
		{
			mClickableCoveredNode.Alpha = mClickableCoveredNodeAlpha;
			mClickableCoveredNode = null;
		}

		if (mHighlightedNodes != null)
		{
			// Stops the bounce and pulse actions on nodes highlighted in place.
			foreach (FNode node in mHighlightedNodes)
			{
				node.StopAllActions();
				node.RemoveAllActions();
			}
			mHighlightedNodes.Clear();
		}
		
	}

	/// <summary>
	/// The dimmer is created lazily. It is offset by -Position so it covers the whole screen even
	/// when the page itself is shifted.
	/// </summary>
	protected void TeachDimPage(bool dim)
	{
		if (dim)
		{
			if (mTeachDimmer == null)
			{
				mTeachDimmer = new FSprite(Name + ".TeachDimmer", "BlackSquare.png");
				mTeachDimmer.Alpha = 0f;
				mTeachDimmer.SetParent(mDialog);
				mTeachDimmer.DockInside(this, InnerDock.Center, Futile.Screen.Size, -Position);
				mTeachDimmer.Visible = false;
			}

			// The fade restarts only when the dimmer was hidden, so dimming an already dim page
			// does not flicker. The fade waits 0.5s, then rises to 0.5 alpha over 0.2s.
			if (!mTeachDimmer.Visible)
			{
				mTeachDimmer.Alpha = 0.0f;
				mTeachDimmer.StopAllActions();
				mTeachDimmer.RemoveAllActions();
				mTeachDimmer.AddAction(new FEntityActionSequence(new FEntityActionDelay(0.5f),
					new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 0.5f)));
				mTeachDimmer.Visible = true;
			}
		}
		else
		{
			if (mTeachDimmer == null)
			{
				return;
			}

			mTeachDimmer.Visible = false;
		}
	}

	//instead of a persisted highlight, this function will make the button-shaped node we are going to dim flash to indicate click
	protected void Flash(FNode clickTarget, float highlightScale = 1f)
	{
		if (clickTarget == null)
		{
			return;
		}

		if (mButtonSuckHighlight == null)
		{
			mButtonSuckHighlight = new FGameObjectNode("Prefabs/UI/FXConversationSuckHighlight");
		}

		if ((mButtonSuckHighlight == null) || mButtonSuckHighlight.OnStage)
		{
			return;
		}
		else if (mButtonSuckHighlight.GameObj == null)
		{
			mButtonSuckHighlight.Unparent();
			mButtonSuckHighlight = new FGameObjectNode("Prefabs/UI/FXConversationSuckHighlight");

			if ((mButtonSuckHighlight == null) || (mButtonSuckHighlight.GameObj == null))
			{
				return;
			}
		}

		Vector3 scale = mButtonSuckHighlight.GameObj.transform.localScale;
		mButtonSuckHighlight.SetParent(clickTarget);
		mButtonSuckHighlight.DockInside(clickTarget, InnerDock.Center, new Vector2(96f, 96f));
		mButtonSuckHighlight.MoveToTop();

		// After 0.5s the original scale is put back and the effect unparented, which lets the next
		// Flash run.
		FEntityActionSequence backgroundSeq = new FEntityActionSequence(
			new FEntityActionDelay(0.5f),
			new FEntityActionCallMethod(() => 
				{
					if (mButtonSuckHighlight == null)
					{
						return;
					}
					if (mButtonSuckHighlight.GameObj != null)
					{
						mButtonSuckHighlight.GameObj.transform.localScale = scale;
					}

					mButtonSuckHighlight.Unparent();
				})
		);
		mButtonSuckHighlight.AddAction(backgroundSeq);

		// Only enlarges. A highlightScale at or below 1 keeps the prefab's own size.
		if (highlightScale > 1f)
		{
			mButtonSuckHighlight.GameObj.transform.localScale = scale*highlightScale;
		}
	}


	/// <summary>
	/// Given a list of nodes the dialog HAS to avoid (i.e. dragNode, destinationNode)
	/// it will update the dialog's position to attempt to avoid all nodes with one of the dialog positions in mDocksToTry
	/// </summary>
	public void AdjustDialog()
	{
		if (mHighlightedNodes.Count <= 0)
		{
			return;
		}

		FPageConversationDialog dialogPage = mDialogPage;

		if (dialogPage != null && !dialogPage.Modal)
		{
			//save the original placement should the dialog be able
			InnerDock originalPlacement = dialogPage.Placement;

			bool currentPlacementIsValid = false;
			//Figure out if we are currently intersecting with any of the nodes we are given
			foreach ( InnerDock placement in mDocksToTry)
			{

				foreach (FNode node in mHighlightedNodes)
				{
					Vector2 halfSize = node.Extents.size*0.5f;
					Vector3 min = node.LocalToGlobal(Vector2.zero) - halfSize;
					Vector3 max = node.LocalToGlobal(Vector2.zero) + halfSize;
					Rect extent =  Rect.MinMaxRect(min.x, min.y, max.x, max.y);
					currentPlacementIsValid = dialogPage.IsOverlapping(extent);

					if (currentPlacementIsValid)
					{
						dialogPage.UpdatePlacement(placement);
						break;
					}
				}

				if (!currentPlacementIsValid)
				{
					break;
				}
			}


			// if we were unable to find any places that work we should reset the original placement so the panel goes back to existance
			if (currentPlacementIsValid)
			{
				dialogPage.UpdatePlacement(originalPlacement);
			}


			// if the placement changed, transition the dialog in again at its new position
			if (dialogPage.Placement != originalPlacement)
			{
				// A changed placement only takes effect on screen after the panel transitions in
				// again.
				dialogPage.StopAllTransitions();
				dialogPage.TransitionIn();
			}
		}
	}
	//--- End Stuff for Teaching Pages


	private static Dictionary<string, object> mTeachResources = new Dictionary<string, object>();

}
