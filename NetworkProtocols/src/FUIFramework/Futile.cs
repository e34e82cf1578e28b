using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The UI framework's root: the stage that holds the node tree, the screen, touches, focus and the frame
/// signal. Its MonoBehaviour (created on first use) runs the nodes' actions, the update signal and the
/// keyboard input every frame. The host feeds touches (TouchManager.Tap) and typed text (TypeText).
/// </summary>
public class Futile : MonoBehaviour
{
	static Futile sInstance;
	static FNode sStage;

	public static readonly FScreen Screen = new FScreen();
	public static readonly FTouchManager TouchManager = new FTouchManager();
	public static readonly FAtlasManager AtlasManager = new FAtlasManager();
	public static bool IsInAGame { get; set; }

	public static Futile Instance
	{
		get
		{
			if (sInstance == null)
				sInstance = new GameObject("Futile").AddComponent<Futile>();
			return sInstance;
		}
	}

	/// <summary>The root of everything on screen; it covers the screen, centred on the origin.</summary>
	public static FNode Stage
	{
		get
		{
			if (sStage == null)
			{
				sStage = new FNode("Stage");
				sStage.SetLocalRect(new Rect(-Screen.HalfWidth, -Screen.HalfHeight, Screen.Width, Screen.Height));
				sStage.SetOnStage(true);
			}
			return sStage;
		}
	}

	readonly List<FNode> mActionNodes = new List<FNode>();
	readonly List<FNode> mFocusNodes = new List<FNode>();

	public event Action SignalUpdate;

	public void AddSignalUpdate(Action handler) { SignalUpdate += handler; }
	public void RemoveSignalUpdate(Action handler) { SignalUpdate -= handler; }

	public void AddFocusNode(FNode node) { mFocusNodes.Remove(node); mFocusNodes.Add(node); }
	public void RemoveFocusNode(FNode node) { mFocusNodes.Remove(node); }

	/// <summary>The node given focus last.</summary>
	public FNode FocusNode { get { return mFocusNodes.Count > 0 ? mFocusNodes[mFocusNodes.Count - 1] : null; } }

	internal void AddActionNode(FNode node)
	{
		if (!mActionNodes.Contains(node))
			mActionNodes.Add(node);
	}

	void Update()
	{
		// Actions run on the stage's nodes only; a node taken off the stage keeps its actions until it comes back.
		foreach (FNode node in mActionNodes.ToArray())
			if (node.OnStage && !node.UpdateActions(Time.deltaTime))
				mActionNodes.Remove(node);
		if (SignalUpdate != null)
			SignalUpdate();
		Visit(Stage, node => node.HandleInput());
	}

	/// <summary>
	/// Visits visible nodes from the top of the drawing order down, until the visit answers true or a
	/// blocking modal page has been passed. Answers whether it stopped.
	/// </summary>
	internal static bool Visit(FNode node, Func<FNode, bool> visit)
	{
		if (!node.Visible)
			return false;
		for (int i = node.Children.Count - 1; i >= 0; i--)
			if (i < node.Children.Count && Visit(node.Children[i], visit))
				return true;
		FUIPage page = node as FUIPage;
		return visit(node) || (page != null && page.Modal && page.Blocking);
	}

	/// <summary>Host: the visible node on the stage with this name, the topmost first.</summary>
	public static FNode FindNode(string name) { return Find(Stage, name); }

	static FNode Find(FNode node, string name)
	{
		if (!node.Visible)
			return null;
		for (int i = node.Children.Count - 1; i >= 0; i--)
		{
			FNode found = Find(node.Children[i], name);
			if (found != null)
				return found;
		}
		return node.Name == name ? node : null;
	}

	/// <summary>Host: text typed into the focused text entry (or the topmost one on screen).</summary>
	public static bool TypeText(string text)
	{
		FTextEntry entry = Instance.FocusNode as FTextEntry;
		if (entry == null)
			Visit(Stage, node => (entry = node as FTextEntry) != null);
		if (entry == null)
			return false;
		entry.HandleKeyInput(text);
		return true;
	}

	/// <summary>Host: the visible node tree, one node a line, with label texts.</summary>
	public static string DescribeStage()
	{
		StringBuilder text = new StringBuilder();
		Describe(Stage, 0, text);
		return text.ToString();
	}

	static void Describe(FNode node, int depth, StringBuilder text)
	{
		if (!node.Visible)
			return;
		FLabel label = node as FLabel;
		FUIButton button = node as FUIButton;
		text.Append(' ', depth * 2).Append(node.Name);
		if (label != null && !string.IsNullOrEmpty(label.Text))
			text.Append(" \"").Append(label.Text).Append('"');
		if (button != null && !button.Enabled)
			text.Append(" (disabled)");
		text.AppendLine();
		foreach (FNode child in node.Children)
			Describe(child, depth + 1, text);
	}
}

public class FScreen
{
	public float Width { get; set; } = 1920f;
	public float Height { get; set; } = 1080f;
	public float HalfWidth { get { return Width / 2f; } }
	public float HalfHeight { get { return Height / 2f; } }
	public Vector2 Size { get { return new Vector2(Width, Height); } }
	public float WidescreenRatio { get { return Width / Height; } }
	public bool IsWidescreen { get { return WidescreenRatio >= 16f / 9f - 0.01f; } }

	/// <summary>Whether a screen point lies on screen, allowing a margin of bufferPercent of the size.</summary>
	public bool WithinScreen(float x, float y, float bufferPercent)
	{
		float bx = Width * bufferPercent / 100f, by = Height * bufferPercent / 100f;
		return x >= -bx && x <= Width + bx && y >= -by && y <= Height + by;
	}
}

public class FTouch
{
	/// <summary>Where the touch is, in the stage's space (the origin at the screen's centre).</summary>
	public Vector2 Position { get; set; }
}

public class FTouchManager
{
	event Action<FTouch> mSingleTouchEnded;

	/// <summary>The collider that has claimed the current touch.</summary>
	public FUICollider TheSingleTouchable { get; set; }

	public void AddSingleTouchEndedAction(Action<FTouch> action) { mSingleTouchEnded -= action; mSingleTouchEnded += action; }
	public void RemoveSingleTouchEndedAction(Action<FTouch> action) { mSingleTouchEnded -= action; }

	/// <summary>
	/// Host: a touch pressed and released at a screen point. It is pressed on the enabled colliders under the
	/// point from the topmost down, until one that is not pass-through once pressed (a press handler may let
	/// the touch through); those pressed are released. Answers the collider that took it, or null (also for a
	/// point off the screen, which no finger can press).
	/// </summary>
	public FUICollider Tap(Vector2 screenPosition) { return Drag(screenPosition, Vector2.zero); }

	/// <summary>
	/// Host: a touch pressed at a screen point and moved by delta (x right, y up) before it is released. The
	/// scroll list the topmost collider lies in, while it allows dragging, takes the move and scrolls: the
	/// pressed colliders are cancelled. Else they are released where the touch ends, as a tap.
	/// </summary>
	public FUICollider Drag(Vector2 screenPosition, Vector2 delta)
	{
		Vector2 end = screenPosition + delta;
		if (!Futile.Screen.WithinScreen(screenPosition.x, screenPosition.y, 0f) || !Futile.Screen.WithinScreen(end.x, end.y, 0f))
			return null;
		FTouch touch = new FTouch { Position = screenPosition - Futile.Screen.Size / 2f };
		List<FUICollider> hits = new List<FUICollider>();
		Futile.Visit(Futile.Stage, node => Hit(node, touch.Position, hits));
		List<FUICollider> pressed = new List<FUICollider>();
		foreach (FUICollider collider in hits)
		{
			collider.Press(touch);
			pressed.Add(collider);
			if (!collider.PassThrough)
				break;
		}
		touch.Position += delta;
		FUIScrollListGrid list = null;
		for (FNode node = delta != Vector2.zero && hits.Count > 0 ? hits[0] : null; node != null && list == null; node = node.Parent)
			list = node as FUIScrollListGrid;
		bool scrolled = list != null && list.AllowDragging;
		if (scrolled)
			list.Drag(delta);
		foreach (FUICollider collider in pressed)
			if (scrolled)
				collider.Cancel(touch);
			else
				collider.Release(touch);
		TheSingleTouchable = null;
		if (mSingleTouchEnded != null)
			mSingleTouchEnded(touch);
		if (scrolled)
			return list.Collider;
		return pressed.Count > 0 && !pressed[pressed.Count - 1].PassThrough ? pressed[pressed.Count - 1] : null;
	}

	static bool Hit(FNode node, Vector2 global, List<FUICollider> hits)
	{
		FUICollider collider = node as FUICollider;
		if (collider == null || !collider.Enabled || !collider.HitRect.Contains(global))
			return false;
		for (FNode clip = node.Parent; clip != null; clip = clip.Parent)
			if (clip.ClipToExtents && !clip.RectIn(null).Contains(global))
				return false;
		hits.Add(collider);
		return false;
	}
}

public class FAtlasManager
{
	readonly HashSet<string> mAtlases = new HashSet<string>();

	public bool DoesContainAtlas(string name) { return mAtlases.Contains(name); }
	public void LoadAtlasFromTexture(string name, Texture texture) { mAtlases.Add(name); }
	public void ResetUseCount3d() { }
}
