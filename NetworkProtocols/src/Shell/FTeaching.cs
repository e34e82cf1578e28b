using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A step of a page's guided tour (FPageShell.BeginTeaching runs them in order).</summary>
public class FTeachingBase
{
	/// <summary>Whether the page is dimmed during the step.</summary>
	public bool DimPage { get; set; }
	/// <summary>The objective shown in the corner during the step, or null.</summary>
	public string ObjectiveText { get; set; }
}

public partial class FPageShell
{
	/// <summary>
	/// A step that shows the conversation panel: who speaks (an avatar picture name), the title and the
	/// words, where the panel sits, and the node it points at (or a getter for it, asked when the step runs).
	/// </summary>
	public class FTutorialDialog : FTeachingBase
	{
		FNode mTouchHelperStart;

		public string ActorName { get; set; }
		public string Title { get; set; }
		public string Dialogue { get; set; }
		public FNode TouchHelperStart { get { return GetTouchHelperStart != null ? GetTouchHelperStart() : mTouchHelperStart; } set { mTouchHelperStart = value; } }
		public Func<FNode> GetTouchHelperStart { get; set; }
		public bool UseHighlightFXs { get; set; }
		public bool BounceHighlightedNode { get; set; }
		public InnerDock Placement { get; set; }
		public float OffsetX { get; set; }
		public float OffsetY { get; set; }
	}
}

/// <summary>A modal conversation step that goes on when its button is pressed.</summary>
public class FTeachingDialogue : FPageShell.FTutorialDialog
{
	public string ButtonText { get; set; }
}

/// <summary>A modal conversation step with two buttons of the page's own.</summary>
public class FTeachingDialogueCustomButtons : FPageShell.FTutorialDialog
{
	public FUIButton Button0 { get; set; }
	public Action<FUIButton, FTouch> Button0Press { get; set; }
	public FUIButton Button1 { get; set; }
	public Action<FUIButton, FTouch> Button1Press { get; set; }
}

/// <summary>A conversation panel that stays up while the tour goes on; FTeachingDialogueClose takes it away.</summary>
public class FTeachingDialogueNonModal : FPageShell.FTutorialDialog { }

/// <summary>Closes the conversation panel.</summary>
public class FTeachingDialogueClose : FTeachingBase { }

/// <summary>Waits for a tap on a node (nodes and colliders may be given as getters, asked when the step runs).</summary>
public class FTeachingClick : FTeachingBase
{
	FNode mClickNode;
	FUICollider mClickNodeCollider;

	public FNode ClickNode { get { return GetClickNode != null ? GetClickNode() : mClickNode; } set { mClickNode = value; } }
	public FUICollider ClickNodeCollider { get { return GetClickNodeCollider != null ? GetClickNodeCollider() : mClickNodeCollider; } set { mClickNodeCollider = value; } }
	public Func<FNode> GetClickNode { get; set; }
	public Func<FUICollider> GetClickNodeCollider { get; set; }
	public bool UseHighlightFXs { get; set; } = true;
	public bool BounceHighlightedNode { get; set; } = true;
	public bool HighlightParentNode { get; set; }
	/// <summary>Whether the press (not the release) advances.</summary>
	public bool AdvancedOnPress { get; set; }
	public float HighlightScale { get; set; } = 1f;
}

/// <summary>Waits for a tap on any of several nodes.</summary>
public class FTeachingClicks : FTeachingBase
{
	/// <summary>A node that may be tapped, its collider, and whether the press (not the release) advances.</summary>
	public class ClickData
	{
		public FNode ClickNode;
		public FUICollider ClickNodeCollider;
		public bool AdvancedOnPress;
		public bool passThrough;

		public ClickData(FNode clickNode, FUICollider clickNodeCollider = null, bool advancedOnPress = false)
		{
			ClickNode = clickNode;
			ClickNodeCollider = clickNodeCollider;
			AdvancedOnPress = advancedOnPress;
		}
	}

	public List<ClickData> ClickNodes { get; set; }
	public bool IgnoreDialogOverlapCheck { get; set; }
	public List<FNode> HighlightedNodes { get; set; }
	public List<FNode> BounceNodes { get; set; }
}

/// <summary>Waits for a drag from one node onto another (or, Inverse, anywhere else).</summary>
public class FTeachingDrag : FTeachingBase
{
	FNode mDragNode;
	FNode mDestinationNode;

	public FNode DragNode { get { return GetDragNode != null ? GetDragNode() : mDragNode; } set { mDragNode = value; } }
	public FNode DestinationNode { get { return GetDestinationNode != null ? GetDestinationNode() : mDestinationNode; } set { mDestinationNode = value; } }
	public Func<FNode> GetDragNode { get; set; }
	public Func<FNode> GetDestinationNode { get; set; }
	/// <summary>Where the hand showing the drag goes.</summary>
	public FNode TouchHelperEnd { get; set; }
	public bool Inverse { get; set; }
	public bool CompleteOnDrag { get; set; }
	public bool SuppressHighlight { get; set; }
	public float HighlightScale { get; set; }
}

/// <summary>Runs a method; with ManualAdvance the method itself moves the tour on.</summary>
public class FTeachingMethod : FTeachingBase
{
	public Action Method { get; set; }
	public bool ManualAdvance { get; set; }
}

/// <summary>Waits a time (a time of zero or less waits until something moves the tour on); BlockInput swallows touches meanwhile.</summary>
public class FTeachingDelay : FTeachingBase
{
	public float Time { get; set; }
	public bool BlockInput { get; set; }
}

/// <summary>The objective of the current tour step, shown in the top left corner.</summary>
public class FPanelObjective : FNode
{
	public static readonly Vector2 cBackgroundSize = new Vector2(600f, 128f);

	readonly FSlicedSprite mBackground;
	readonly FSprite mIcon;
	readonly FLabel mText;
	readonly FLabel mDetails;

	public FPanelObjective() : base("PanelObjective")
	{
		mBackground = new FSlicedSprite(Name + ".Background", "TextBackTitle.png");
		mBackground.SetParent(this);
		mIcon = new FSprite(Name + ".Icon", string.Empty);
		mText = new FLabel(Name + ".Text", "DefaultStyleStroke", string.Empty, 36f, false);
		mText.Color = FUI.Colors.UITitle;
		mText.SetParent(mBackground);
		mDetails = new FLabel(Name + ".Details", "DefaultStyleLight", string.Empty, 28f, false);
		mDetails.SetParent(mBackground);
	}

	/// <summary>The objective's icon (or null for none), its text and its details.</summary>
	public void SetObjectiveText(string icon, string text, string details)
	{
		mText.Text = text;
		mDetails.Text = details;
		if (icon == null)
			mIcon.Unparent();
		else
		{
			mIcon.SetSprite(icon);
			mIcon.SetParent(mBackground);
		}
		mBackground.ExpandToFill(this);
		mIcon.DockInside(mBackground, InnerDock.Left, new Vector2(96f, 96f), 16f, 0f);
		mText.DockInside(mBackground, InnerDock.Top, cBackgroundSize.x - 160f, 64f, 48f, -8f);
		mDetails.DockInside(mBackground, InnerDock.Bottom, cBackgroundSize.x - 160f, 48f, 48f, 8f);
	}
}
