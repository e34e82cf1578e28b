/*
 * Shows a debug console panel with a row of buttons, a clipped scrolling list of console lines and
 * a text entry for commands. FPanelConsole builds and docks every child once in its constructor,
 * sizing them from the screen. While it is on stage, FConsoleCore output, warning, error and
 * command events only set HistoryDirty, and the per-frame update then rebuilds the list from
 * FConsoleCore.History as FConsoleHistoryItem rows. Each row picks its color from its type and
 * measures its own wrapped height. Entered commands are executed, appended to the player's saved
 * commands and saved, and Next/Previous walk that saved list through mHistoryIndex.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One console line. Its height comes from the wrapped text measured at the given width, and empty
/// text gives a zero-height item.
/// </summary>
public class FConsoleHistoryItem : FUIScrollListItem
{
	/// <summary>
	/// Layout uses X as the left indent and again as the right inset; this class does not read Y.
	/// </summary>
	public static readonly Vector2 cDefaultMargin = new Vector2(8f, 8f);

	public static readonly Color cColorCommand = Color.white;

	public static readonly Color cColorSavedCommand = Color.grey;

	public static readonly Color cColorOutput = new Color(0.52f, 0.48f, 0.85f);

	public static readonly Color cColorWarning = Color.yellow;

	public static readonly Color cColorError = Color.red;

	public const float cHeight = 30f;

	/// <summary>
	/// Width given at construction. It becomes the label's clip width, so both the wrapping and the
	/// measured row height depend on it.
	/// </summary>
	protected readonly float cItemWidth;

	protected FConsoleHistoryType mType;

	protected FLabel mTextDisplay;

	/// <summary>
	/// Raw text as passed in, so Text returns it unchanged whatever the label does with it.
	/// </summary>
	protected string mText = string.Empty;

    public FConsoleHistoryItem(Vector2 size, string text, FConsoleHistoryType textType)
	{
		this.cItemWidth = size.x;
		this.mType = textType;
		this.mText = text;
		this.mTextDisplay = new FLabel("FixedWidthStroke", string.Empty, 20f, false, false, false);
		this.mTextDisplay.SetParent(this);
		this.mTextDisplay.JustificationX = FNode.Sides.Left;
		this.mTextDisplay.JustificationY = FNode.Sides.Middle;
		this.mTextDisplay.Text = text;
		this.mTextDisplay.Color = this.GetItemTextColor(textType);
		this.mTextDisplay.Wrap = true;
		// The clip width is set before TextHeight is read below, so the measured height reflects
		// wrapping at the row width.
		this.mTextDisplay.TextParams.ClipWidth = this.cItemWidth;
		float textHeight = 0f;
		if (!string.IsNullOrEmpty(this.mTextDisplay.Text))
		{
			textHeight = this.mTextDisplay.TextHeight;
		}
		// size.y is never used; the row height comes only from the measured text.
		this.ItemSize = new Vector2(this.cItemWidth, textHeight);
	}

    public string Text
	{
		get
		{
			return this.mText;
		}
	}

    public FConsoleHistoryType Type
	{
		get
		{
			return this.mType;
		}
	}

    public bool IsCommand
	{
		get
		{
			// Both Command and SavedCommand count; Output, Warning and Error do not.
			return this.mType == FConsoleHistoryType.Command || this.mType == FConsoleHistoryType.SavedCommand;
		}
	}

    /// <summary>
    /// The override does nothing, so whatever the base version would do with a parent collider is
    /// skipped for console rows.
    /// </summary>
    public override void SetParentContainerCollider(FUICollider parentCollider)
	{
	}

    public override void Layout()
	{
		// Output, warning and error lines are indented 20 more than commands so the two are easy
		// to tell apart.
		bool isOutput = this.mType == FConsoleHistoryType.Output || this.mType == FConsoleHistoryType.Warning || this.mType == FConsoleHistoryType.Error;
		// Commands start at 8 and output lines at 28. With a row width of 1872, a command label is
		// 1872 - 8 - 8 = 1856 wide and an output label is 1872 - 28 - 8 = 1836, both spanning the
		// full row height.
		float x = (!isOutput) ? FConsoleHistoryItem.cDefaultMargin.x : (FConsoleHistoryItem.cDefaultMargin.x + 20f);
		this.mTextDisplay.DockInside(this, InnerDock.TopLeft, this.ItemSize.x - x - FConsoleHistoryItem.cDefaultMargin.x, this.ItemSize.y, x, 0f);
	}

	/// <summary>
	/// Maps each history type to one of the static colors; any other value falls back to white, the
	/// same as Command.
	/// </summary>
	private Color GetItemTextColor(FConsoleHistoryType textType)
	{
		switch (textType)
		{
		case FConsoleHistoryType.Command:
			return FConsoleHistoryItem.cColorCommand;
		case FConsoleHistoryType.SavedCommand:
			return FConsoleHistoryItem.cColorSavedCommand;
		case FConsoleHistoryType.Output:
			return FConsoleHistoryItem.cColorOutput;
		case FConsoleHistoryType.Warning:
			return FConsoleHistoryItem.cColorWarning;
		case FConsoleHistoryType.Error:
			return FConsoleHistoryItem.cColorError;
		default:
			return Color.white;
		}
	}
}

/// <summary>
/// Debug console that fills 30% of the screen height. It holds close/next/previous/execute buttons,
/// a scrolling output history and a command line.
/// </summary>
public class FPanelConsole : FNode
{
	/// <summary>
	/// Inset on each side of the button row, history and command line; four Y margins are also
	/// taken out of the history height.
	/// </summary>
	public static readonly Vector2 cDefaultMargin = new Vector2(8f, 8f);

	public const float cDefaultHeight = 0.3f;

	public const float cDefaultAlpha = 1f;

	public const float cCommandLineHeight = 36f;

	protected FSlicedSprite mBackground;

	protected FSlicedSprite mHistoryBackground;

	protected FUIScrollListGrid mHistoryList;

	protected FTextEntry mCommandLineEntry;

	protected FSlicedSprite mCommandLineBackground;

	protected FNodeStack mButtonStack;

	protected FUIButton mCloseButton;

	protected FUIButton mNextCommandButton;

	protected FUIButton mPreviousCommandButton;

	protected FUIButton mExecuteCommandButton;

    /// <summary>
    /// True only while a HandleOutput call is in progress.
    /// </summary>
    protected bool IsOutputting;

	protected Vector2 mSize = Vector2.zero;

	protected Vector2 mHistorySize = Vector2.zero;

	/// <summary>
	/// -1 means no saved command is being browsed. The next Previous press starts from the newest
	/// command and the next Next press starts from the oldest.
	/// </summary>
	protected int mHistoryIndex = -1;

	protected Vector2 mCommandLineSize = Vector2.zero;

	/// <summary>
	/// Fraction of the screen height the panel takes. The constructor reads it once to size mSize,
	/// so later changes through ConsoleHeight do not resize the children.
	/// </summary>
	protected float mConsoleHeight = 0.3f;

	protected float mConsoleAlpha = 1f;

	protected Vector2 mButtonStackSize = Vector2.zero;

	/// <summary>
	/// Buttons whose enabled state follows the server's cheat permission in UpdateCheatButtons.
	/// </summary>
	protected List<FUIButton> mCheatButtons = new List<FUIButton>();

    public FPanelConsole() : base("PanelConsole")
	{
		// All sizes come from the screen at construction. For example, a 1920x1080 screen gives a
		// 1920x324 panel, and the button row, history and command line are each 1920 - 16 = 1904
		// wide.
		this.mSize = new Vector2(Futile.Screen.Width, Futile.Screen.Height * this.mConsoleHeight);
		this.mButtonStackSize = new Vector2(Futile.Screen.Width - FPanelConsole.cDefaultMargin.x * 2f, 64f);
		// History gets the console height minus the 64 button row, the 36 command line and four 8
		// margins. For example, a 1080 screen gives 324 - 64 - 36 - 32 = 192.
		this.mHistorySize = new Vector2(Futile.Screen.Width - FPanelConsole.cDefaultMargin.x * 2f, this.mSize.y - this.mButtonStackSize.y - 36f - FPanelConsole.cDefaultMargin.y * 4f);
		this.mCommandLineSize = new Vector2(Futile.Screen.Width - FPanelConsole.cDefaultMargin.x * 2f, 36f);
		// Marked dirty so the first update after the panel reaches the stage fills the history.
		this.HistoryDirty = true;
		// Extents are centered on the node's origin, running from (-w/2, -h/2) with size w by h.
		this.SetExtents(-this.mSize.x / 2f, -this.mSize.y / 2f, this.mSize.x, this.mSize.y);
		this.mBackground = new FSlicedSprite("WhiteSquare.png", -1f);
		this.mBackground.SetParent(this);
		this.mBackground.Color = new Color(0.3f, 0.3f, 0.3f);
		// Children are stacked horizontally in the order they are added: close (64x64), then Next,
		// Previous and Execute (200x64 each).
		this.mButtonStack = new FNodeStack("ConsoleButtonStack", FNodeStack.Modes.Horizontal, 32f);
		this.mButtonStack.SetParent(this);
		this.mCloseButton = new FUIButton(this.Name + ".CloseButton");
		this.mCloseButton.SetBackground("SpindleButtonClose.png");
		this.mCloseButton.AddHandleRelease(new Action<FUIButton, FTouch>(this.HandleCloseButton));
		this.mButtonStack.StackChild(this.mCloseButton, new Vector2(64f, 64f), default(Vector2));
		this.mNextCommandButton = new FUIButton(this.Name + ".NextCommandButton");
		this.mNextCommandButton.SetBackground("SpindleButtonRound2.png");
		this.mNextCommandButton.SetText(FLoc.GetString("NextButton", false), "DefaultStyleLight", 48f, 0f);
		this.mNextCommandButton.AddHandleRelease(new Action<FUIButton, FTouch>(this.HandleNextCommandButton));
		this.mButtonStack.StackChild(this.mNextCommandButton, new Vector2(200f, 64f), default(Vector2));
		this.mPreviousCommandButton = new FUIButton(this.Name + ".PrevCommandButton");
		this.mPreviousCommandButton.SetBackground("SpindleButtonRound2.png");
		this.mPreviousCommandButton.SetText(FLoc.GetString("PrevButton", false), "DefaultStyleLight", 48f, 0f);
		this.mPreviousCommandButton.AddHandleRelease(new Action<FUIButton, FTouch>(this.HandlePreviousCommandButton));
		this.mButtonStack.StackChild(this.mPreviousCommandButton, new Vector2(200f, 64f), default(Vector2));
		this.mExecuteCommandButton = new FUIButton(this.Name + ".ExecuteCommandButton");
		this.mExecuteCommandButton.SetBackground("SpindleButtonRound2.png");
		this.mExecuteCommandButton.SetText(FLoc.GetString("ExecuteButton", false), "DefaultStyleLight", 48f, 0f);
		this.mExecuteCommandButton.AddHandleRelease(new Action<FUIButton, FTouch>(this.HandleExecuteCommandButton));
		this.mButtonStack.StackChild(this.mExecuteCommandButton, new Vector2(200f, 64f), default(Vector2));
		this.mHistoryBackground = new FSlicedSprite("BlackSquare.png", -1f);
		this.mHistoryBackground.SetParent(this);
		// The list is parented to its black background rather than to the panel, and it later
		// fills that background and clips to its extents.
		this.mHistoryList = new FUIScrollListGrid("ServerListList", FUIScrollListGrid.Orientations.Vertical, true);
		this.mHistoryList.ItemsUseScrollNodeAsRootMotionParent = true;
		// The row size is 32 narrower than the list, and the same 32 is taken off each history
		// row's width in PopulateHistory.
		this.mHistoryList.UpdateSizes(this.mHistorySize, new Vector2(this.mHistorySize.x - 32f, 32f), new Vector2(32f, this.mHistorySize.y));
		this.mHistoryList.SetParent(this.mHistoryBackground);
		this.mCommandLineBackground = new FSlicedSprite("BlackSquare.png", -1f);
		this.mCommandLineBackground.SetParent(this);
		this.mCommandLineEntry = new FTextEntry("PanelConsoleCommandLineEntry", "FixedWidthStroke", 20f, HorizSide.Left, VertSide.Middle, 256, false, false);
		this.mCommandLineEntry.SetParent(this.mCommandLineBackground);
		// Autocorrect is off so the keyboard does not alter the command text.
		this.mCommandLineEntry.SetKeyboardAutocorrect(false);
		this.mBackground.DockInside(this, InnerDock.Center, this.mSize, 0f, 0f);
		this.mButtonStack.DockInside(this, InnerDock.Top, this.mButtonStackSize, FPanelConsole.cDefaultMargin.x, -FPanelConsole.cDefaultMargin.y);
		// The history sits below the button row, with its top pushed down by 64 + 2 * 8 = 80: one
		// margin above the buttons and one between the buttons and the list.
		this.mHistoryBackground.DockInside(this, InnerDock.Top, this.mHistorySize, 0f, -this.mButtonStackSize.y - FPanelConsole.cDefaultMargin.y * 2f);
		this.mHistoryList.ExpandToFill(this.mHistoryBackground, 0f, 0f);
		// The command line is docked to the bottom and raised by one 8 margin.
		this.mCommandLineBackground.DockInside(this, InnerDock.Bottom, this.mCommandLineSize, 0f, FPanelConsole.cDefaultMargin.y);
		this.mCommandLineEntry.ExpandToFill(this.mCommandLineBackground, 0f, 0f);
		// Finishing input on the app keyboard takes the same path as the Execute button.
		this.mCommandLineEntry.AddHandleAppKeyboardFinished(new Action<FNode, string>(this.HandleAppKeyboardFinished));
		// Laid out empty here; the real rows arrive with the first PopulateHistory.
		this.mHistoryList.LayoutListContents(true, false);
		this.mHistoryList.MarkDirtyRecursive();
		this.mHistoryList.ClipToExtents = true;
		// Subscribed once and never removed, so the connection keeps this panel alive.
		FApp.MetaConnection.HaveSocketEvent += new Action(this.UpdateCheatButtons);
		base.SetNestedClippingRecursive(false);
	}

    /// <summary>
    /// Only stores the value; the child layout was fixed in the constructor and is not redone here.
    /// </summary>
    public Vector2 Size
	{
		get
		{
			return this.mSize;
		}
		set
		{
			this.mSize = value;
		}
	}

    public float ConsoleHeight
	{
		get
		{
			return this.mConsoleHeight;
		}
		set
		{
			this.mConsoleHeight = value;
		}
	}

    public float ConsoleAlpha
	{
		get
		{
			return this.mConsoleAlpha;
		}
		set
		{
			this.mConsoleAlpha = value;
		}
	}

    /// <summary>
    /// Set by console events and on stage entry; HandleUpdate rebuilds the list while it is true.
    /// </summary>
    public bool HistoryDirty { get; set; }

	/// <summary>
	/// Clears the dirty flag first, then rebuilds every line from FConsoleCore.History. With
	/// DisableConsoleSpew set, the list is left empty.
	/// </summary>
	public void PopulateHistory()
	{
		// The flag is cleared before rebuilding, so any event raised during the rebuild sets it
		// again and causes one more rebuild on the next frame.
		this.HistoryDirty = false;
		this.mHistoryList.RemoveItems(true);
		if (FConfigCore.DisableConsoleSpew)
		{
			return;
		}
		foreach (FConsoleHistoryEntry item in FConsoleCore.History)
		{
			// Each row is 32 narrower than the list, matching the row width given to UpdateSizes.
			FConsoleHistoryItem historyItem = new FConsoleHistoryItem(new Vector2(this.mHistorySize.x - 32f, 32f), item.Text, item.TextType);
			this.mHistoryList.AddItem(historyItem);
		}
		this.mHistoryList.LayoutListContents(true, false);
		this.mHistoryList.MarkDirtyRecursive();
		// Scrolls after layout so the newest line is in view.
		this.mHistoryList.ScrollToBottom();
		this.mHistoryList.SetRootMotionRecursiveThisAsRoot();
	}

    public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Each time the panel appears, the command line is emptied, browsing restarts, and the
		// history is rebuilt on the next frame.
		this.ClearCommandLine();
		this.HistoryDirty = true;
		this.mHistoryList.ScrollToBottom();
		// Remove before add and -= before += keep repeated stage entries from stacking duplicate
		// handlers.
		Futile.Instance.RemoveSignalUpdate(new Action(this.HandleUpdate));
		Futile.Instance.AddSignalUpdate(new Action(this.HandleUpdate));
		FConsoleCore.OutputEvent -= new Action<string>(this.HandleOutput);
		FConsoleCore.OutputEvent += new Action<string>(this.HandleOutput);
		FConsoleCore.WarningEvent -= new Action<string>(this.HandleOutput);
		FConsoleCore.WarningEvent += new Action<string>(this.HandleOutput);
		FConsoleCore.ErrorEvent -= new Action<string>(this.HandleOutput);
		FConsoleCore.ErrorEvent += new Action<string>(this.HandleOutput);
		FConsoleCore.CommandExecutedEvent -= new Action<string>(this.HandleCommandExecuted);
		FConsoleCore.CommandExecutedEvent += new Action<string>(this.HandleCommandExecuted);
	}

    public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		// Removes the handlers added in HandleAddedToStage, so an off-stage panel neither rebuilds
		// each frame nor reacts to console events; the socket event subscription stays.
		Futile.Instance.RemoveSignalUpdate(new Action(this.HandleUpdate));
		FConsoleCore.OutputEvent -= new Action<string>(this.HandleOutput);
		FConsoleCore.WarningEvent -= new Action<string>(this.HandleOutput);
		FConsoleCore.ErrorEvent -= new Action<string>(this.HandleOutput);
		FConsoleCore.CommandExecutedEvent -= new Action<string>(this.HandleCommandExecuted);
	}

    /// <summary>
    /// Output events only set a flag. The rebuild runs at most once per frame here, however many
    /// lines arrived.
    /// </summary>
    protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (this.HistoryDirty)
		{
			this.PopulateHistory();
		}
	}

    public override bool HandleInput()
	{
		// Escape only clears the line and reports the input as handled; any other key returns
		// false.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			this.ClearCommandLine();
			return true;
		}
		return false;
	}

    public void HandleAppKeyboardFinished(FNode node, string text)
	{
		this.HandleCommandLineEnter();
	}

    public void HandleCommandLineEnter()
	{
		// Text that fails FCoreUtil.Valid is ignored: nothing runs, nothing is saved and the line
		// is not cleared.
		if (!FCoreUtil.Valid(this.mCommandLineEntry.Text))
		{
			return;
		}
		// The command runs before it is stored, then player data is saved, so commands persist
		// across sessions.
		FConsoleCore.Execute(this.mCommandLineEntry.Text, true);
		FApp.PlayerData.AddConsoleCommand(this.mCommandLineEntry.Text);
		FApp.PlayerData.Save();
		// Clearing also resets mHistoryIndex, so the next Previous or Next starts over from the
		// end or the start of the saved list.
		this.ClearCommandLine();
	}

    public void HandleOutput(string text)
	{
		// Reentrancy guard for output raised while already handling output.
		if (this.IsOutputting)
		{
			return;
		}
		this.IsOutputting = true;
		this.HistoryDirty = true;
		this.IsOutputting = false;
	}

    /// <summary>
    /// Executed commands only mark the history dirty; the rebuild waits for HandleUpdate.
    /// </summary>
    public void HandleCommandExecuted(string text)
	{
		this.HistoryDirty = true;
	}

    public void ClearCommandLine()
	{
		this.mCommandLineEntry.SetText(string.Empty, false);
		this.mHistoryIndex = -1;
	}

    /// <summary>
    /// Steps toward older commands and wraps from the oldest back to the newest. An empty saved
    /// list clears the line and resets the index.
    /// </summary>
    public void SelectPreviousCommand()
	{
		List<string> consoleCommands = FApp.PlayerData.ConsoleCommands;
		if (consoleCommands.Count <= 0)
		{
			this.ClearCommandLine();
			return;
		}
		if (this.mHistoryIndex < 0)
		{
			// With three saved commands and no browsing under way, repeated Previous presses show
			// index 2, then 1, then 0, then 2 again.
			this.mHistoryIndex = consoleCommands.Count - 1;
		}
		else
		{
			this.mHistoryIndex--;
			if (this.mHistoryIndex < 0)
			{
				this.mHistoryIndex = consoleCommands.Count - 1;
			}
		}
		this.mCommandLineEntry.SetText(consoleCommands[this.mHistoryIndex], false);
	}

    /// <summary>
    /// Steps toward newer commands and wraps from the newest back to the oldest.
    /// </summary>
    public void SelectNextCommand()
	{
		List<string> consoleCommands = FApp.PlayerData.ConsoleCommands;
		if (consoleCommands.Count <= 0)
		{
			this.ClearCommandLine();
			return;
		}
		if (this.mHistoryIndex < 0)
		{
			// With three saved commands, repeated Next presses show index 0, then 1, then 2, then
			// 0 again.
			this.mHistoryIndex = 0;
		}
		else
		{
			this.mHistoryIndex++;
			if (this.mHistoryIndex >= consoleCommands.Count)
			{
				this.mHistoryIndex = 0;
			}
		}
		this.mCommandLineEntry.SetText(consoleCommands[this.mHistoryIndex], false);
	}

    protected void HandleCloseButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Closing goes through the debug page's toggle rather than removing the panel directly.
		FApp.HUD.PageDebug.ToggleConsole();
	}

    protected void HandleNextCommandButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		this.SelectNextCommand();
	}

    protected void HandlePreviousCommandButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		this.SelectPreviousCommand();
	}

    protected void HandleExecuteCommandButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		this.HandleCommandLineEnter();
	}

    /// <summary>
    /// Runs on every socket event, and only calls Enable on buttons whose state differs from what
    /// the server currently allows.
    /// </summary>
    protected void UpdateCheatButtons()
	{
		// Read once per call and compared with each button's current state.
		bool allowGameServerCheats = FApp.MetaConnection.AllowGameServerCheats;
		if (this.mCheatButtons != null)
		{
			for (int i = 0; i < this.mCheatButtons.Count; i++)
			{
				FUIButton cheatButton = this.mCheatButtons[i];
				if (cheatButton.Enabled != allowGameServerCheats)
				{
					// Buttons already in the wanted state are left alone, so repeated socket
					// events with no permission change make no Enable calls.
					cheatButton.Enable(allowGameServerCheats, false);
				}
			}
		}
	}
}
