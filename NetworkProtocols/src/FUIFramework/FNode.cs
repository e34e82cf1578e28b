global using InnerDock = FNode.InnerDock;
global using OuterDock = FNode.OuterDock;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A node of the game's 2D UI tree. It holds its state (position, scale, alpha, extents, children); the
/// engine draws. Extents is the node's rectangle in its parent's space; it moves with Position.
/// Docking sets a node's size and places it relative to another node's rectangle.
/// </summary>
public class FNode
{
	/// <summary>One side of an axis: low (left/bottom), middle, high (right/top).</summary>
	public enum Sides { Lo = 0, Left = 0, LEFT = 0, West = 0, Bottom = 0, Mid = 1, Center = 1, CENTER = 1, Middle = 1, Hi = 2, Right = 2, RIGHT = 2, Top = 2 }
	public enum HorizSide { Left = 0, kLeft = 0, Center = 1, Right = 2 }
	public enum VertSide { Bottom = 0, Middle = 1, Center = 1, kMiddle = 1, Top = 2 }

	/// <summary>A place inside a rectangle: value = column (0 left .. 2 right) + 3 * row (0 bottom .. 2 top).</summary>
	public enum InnerDock
	{
		BottomLeft = 0, SouthWest = 0, DownLeft = 0, kBottomLeft = 0,
		Bottom = 1, BottomCenter = 1, South = 1, SouthCenter = 1, DownCenter = 1, B = 1, EdgeCenterBottom = 1,
		BottomRight = 2, SouthEast = 2, DownRight = 2,
		Left = 3, West = 3, WestCenter = 3, CenterLeft = 3, MiddleLeft = 3, kLeft = 3,
		Center = 4, Middle = 4, Mid = 4, C = 4, kMiddle = 4,
		Right = 5, East = 5, EastCenter = 5, CenterRight = 5, MiddleRight = 5, kRight = 5,
		TopLeft = 6, NorthWest = 6, UpLeft = 6, kTopLeft = 6,
		Top = 7, TopCenter = 7, North = 7, NorthCenter = 7, CenterTop = 7, UpCenter = 7, T = 7,
		TopRight = 8, NorthEast = 8, UpRight = 8, Top_Right = 8,
	}

	/// <summary>A place outside a rectangle: value = 3 * side (left, right, bottom, top) + alignment along that side (0 low .. 2 high).</summary>
	public enum OuterDock
	{
		LeftBottom = 0, Left = 1, West = 1, kLeft = 1,
		RightBottom = 3, Right = 4, East = 4, kRight = 4, CenterRight = 4, MiddleRight = 4, RightMiddle = 4,
		BottomLeft = 6, SouthWest = 6, Bottom = 7, BottomCenter = 7, BottomMiddle = 7, South = 7, BottomRight = 8, SouthEast = 8,
		TopLeft = 9, NorthWest = 9, Top = 10, TopCenter = 10, TopMiddle = 10, North = 10, TopRight = 11, UpRight = 11, Top_Right = 11,
	}

	public const Sides Left = Sides.Left;
	public const InnerDock Middle = InnerDock.Middle;
	public const InnerDock MiddleLeft = InnerDock.MiddleLeft;
	public const InnerDock MiddleRight = InnerDock.MiddleRight;
	public const InnerDock BottomLeft = InnerDock.BottomLeft;

	readonly List<FNode> mChildren = new List<FNode>();
	readonly List<FEntityAction> mActions = new List<FEntityAction>();
	FNode mParent;
	Rect mLocalRect;
	Vector2 mPosition;
	/// <summary>The node this one fills (ExpandToFill) again whenever that node is sized, until docked otherwise.</summary>
	FNode mFillSource;
	Vector2 mFillMargin;
	readonly List<FNode> mFillers = new List<FNode>();

	public FNode() { Name = GetType().Name; }
	public FNode(string name) { Name = name; }

	public string Name { get; set; }
	public FNode Parent { get { return mParent; } }
	public bool HasParent { get { return mParent != null; } }
	public bool OnStage { get; private set; }
	public FNode Stage { get { return OnStage ? Futile.Stage : null; } }
	public List<FNode> Children { get { return mChildren; } }
	public object Data { get; set; }
	public bool Dirty { get; set; }
	public bool Visible { get; set; } = true;
	public bool ClipToExtents { get; set; }
	public bool UseRootMotion { get; set; } = true;
	/// <summary>Whether what lies under this node is drawn tinted.</summary>
	public bool SepiaUnder { get; set; } = true;
	public float sortZ { get; set; }
	public virtual float Alpha { get; set; } = 1f;
	public virtual Color Color { get; set; } = Color.white;
	public float Rotation { get; set; }
	public float ScaleX { get; set; } = 1f;
	public float ScaleY { get; set; } = 1f;
	public float Scale { get { return ScaleX; } set { ScaleX = value; ScaleY = value; } }
	public Vector2 Position { get { return mPosition; } set { mPosition = value; } }
	public float x { get { return mPosition.x; } set { mPosition.x = value; } }
	public float y { get { return mPosition.y; } set { mPosition.y = value; } }

	/// <summary>The node's rectangle in its own space, around its position.</summary>
	public Rect LocalRect { get { return mLocalRect; } }

	/// <summary>The node's rectangle in its parent's space.</summary>
	public Rect Extents
	{
		get { return new Rect(mLocalRect.x + mPosition.x, mLocalRect.y + mPosition.y, mLocalRect.width, mLocalRect.height); }
		set { mLocalRect = new Rect(value.x - mPosition.x, value.y - mPosition.y, value.width, value.height); SelfResizeExtents(); RefillFillers(); }
	}

	public Vector2 Size { get { return mLocalRect.size; } }

	/// <summary>Where the node's centre is on screen (the host taps there).</summary>
	public Vector2 ScreenCenter { get { return LocalToScreen(mLocalRect.center); } }

	public void SetExtents(float left, float bottom, float width, float height) { Extents = new Rect(left, bottom, width, height); }

	/// <summary>Sets the rectangle around the position without a resize call (for constructors).</summary>
	internal void SetLocalRect(Rect rect) { mLocalRect = rect; }

	public void SetParent(FNode parent)
	{
		if (mParent == parent)
			return;
		Unparent();
		mParent = parent;
		parent.mChildren.Add(this);
		if (parent.OnStage)
			SetOnStage(true);
	}

	public void Unparent()
	{
		if (mParent == null)
			return;
		mParent.mChildren.Remove(this);
		mParent = null;
		if (OnStage)
			SetOnStage(false);
	}

	internal void SetOnStage(bool onStage)
	{
		OnStage = onStage;
		if (onStage)
			HandleAddedToStage();
		foreach (FNode child in mChildren.ToArray())
			if (child.mParent == this && child.OnStage != onStage)
				child.SetOnStage(onStage);
		if (!onStage)
			HandleRemovedFromStage();
	}

	public void MoveToTop()
	{
		if (mParent != null && mParent.mChildren.Remove(this))
			mParent.mChildren.Add(this);
	}

	public void MoveToBottom()
	{
		if (mParent != null && mParent.mChildren.Remove(this))
			mParent.mChildren.Insert(0, this);
	}

	/// <summary>Takes a node out of the tree and stops its actions.</summary>
	public static void Cleanup(FNode node)
	{
		if (node == null)
			return;
		node.Unparent();
		node.RemoveAllActions();
		if (node is FGameObjectNode)
			((FGameObjectNode)node).Dispose();
	}

	public virtual void HandleAddedToStage() { }
	public virtual void HandleRemovedFromStage() { }
	protected virtual void HandleUpdate() { }
	/// <summary>Keyboard input for this frame; true when the node used it.</summary>
	public virtual bool HandleInput() { return false; }
	/// <summary>Called whenever the node's extents are set.</summary>
	public virtual void SelfResizeExtents() { }
	public virtual bool CanGainFocus() { return false; }

	/// <summary>Layout constraints: this framework sizes nodes by docking only, so a node has none.</summary>
	protected bool HasConstraints() { return false; }
	protected bool CalculateExtents() { return Size != Vector2.zero; }
	protected Rect GetExtentsForSelfResizeOverload() { return Extents; }

	public void SetDebugMeRecursive(bool debug) { }
	public void SetNestedClippingRecursive(bool nestedClipping = true) { }
	public void MarkDirtyRecursive() { Dirty = true; foreach (FNode child in mChildren) child.MarkDirtyRecursive(); }
	public void ResizeConstraintsInGraph() { Dirty = false; foreach (FNode child in mChildren) child.ResizeConstraintsInGraph(); }
	public void ClearPosition() { mPosition = Vector2.zero; }

	public Vector2 LocalToGlobal(Vector2 local)
	{
		Vector2 inParent = mPosition + new Vector2(local.x * ScaleX, local.y * ScaleY);
		return mParent == null ? inParent : mParent.LocalToGlobal(inParent);
	}

	public Vector2 GlobalToLocal(Vector2 global)
	{
		Vector2 inParent = mParent == null ? global : mParent.GlobalToLocal(global);
		return new Vector2(Div(inParent.x - mPosition.x, ScaleX), Div(inParent.y - mPosition.y, ScaleY));
	}

	static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

	public Vector2 LocalToScreen(Vector2 local) { return LocalToGlobal(local) + Futile.Screen.Size / 2f; }
	public Vector2 ScreenToLocal(Vector2 screen) { return GlobalToLocal(screen - Futile.Screen.Size / 2f); }

	public void CalculateExtentsInScreenSpace(ref Vector2 min, ref Vector2 max)
	{
		min = LocalToScreen(mLocalRect.min);
		max = LocalToScreen(mLocalRect.max);
	}

	/// <summary>The node's rectangle seen from another node's space (null: the global space).</summary>
	public Rect RectIn(FNode space)
	{
		if (space == this)
			return mLocalRect;
		if (space == mParent)
			return Extents;
		Vector2 min = LocalToGlobal(mLocalRect.min), max = LocalToGlobal(mLocalRect.max);
		if (space != null)
		{
			min = space.GlobalToLocal(min);
			max = space.GlobalToLocal(max);
		}
		return Rect.MinMaxRect(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y), Mathf.Max(min.x, max.x), Mathf.Max(min.y, max.y));
	}

	/// <summary>Sizes the node and centres it at a point of its parent's space.</summary>
	void Place(Vector2 center, Vector2 size)
	{
		mPosition = center;
		mLocalRect = new Rect(-size.x / 2f, -size.y / 2f, size.x, size.y);
		SelfResizeExtents();
		RefillFillers();
	}

	void RefillFillers()
	{
		foreach (FNode filler in mFillers.ToArray())
			filler.Fill();
	}

	void Fill()
	{
		Rect r = mFillSource.RectIn(mParent ?? mFillSource);
		Place(r.center, new Vector2(r.width - mFillMargin.x * 2f, r.height - mFillMargin.y * 2f));
	}

	/// <summary>Docks the node again as it was last docked inside a node, at a new size (a stack that grows keeps its dock); null once docked otherwise.</summary>
	internal Action<Vector2> Redock { get; private set; }

	void StopFilling()
	{
		Redock = null;
		if (mFillSource != null)
			mFillSource.mFillers.Remove(this);
		mFillSource = null;
	}

	/// <summary>Places the node inside another node's rectangle: a side dock touches that side; the offset then moves it (x right, y up).</summary>
	public void DockInside(FNode node, InnerDock dock, Vector2 size, float x = 0f, float y = 0f)
	{
		StopFilling();
		Redock = newSize => DockInside(node, dock, newSize, x, y);
		Rect r = node.RectIn(mParent ?? node);
		int col = (int)dock % 3 - 1, row = (int)dock / 3 - 1;
		Vector2 center = r.center + new Vector2(col * (r.width - size.x) / 2f + x, row * (r.height - size.y) / 2f + y);
		Place(center, size);
	}

	public void DockInside(FNode node, InnerDock dock) { DockInside(node, dock, Size); }
	public void DockInside(FNode node, InnerDock dock, Vector2 size, Vector2 offset) { DockInside(node, dock, size, offset.x, offset.y); }
	public void DockInside(FNode node, InnerDock dock, float width, float height, float x = 0f, float y = 0f) { DockInside(node, dock, new Vector2(width, height), x, y); }

	/// <summary>Places the node outside another node's rectangle on one side; the offset then moves it (x right, y up), as in DockInside.</summary>
	public void DockOutside(FNode node, OuterDock dock, Vector2 size, float x = 0f, float y = 0f)
	{
		StopFilling();
		Rect r = node.RectIn(mParent ?? node.mParent);
		int side = (int)dock / 3, along = (int)dock % 3 - 1;
		int sign = side % 2 == 0 ? -1 : 1;
		Vector2 center;
		if (side < 2)
			center = new Vector2(r.center.x + sign * (r.width + size.x) / 2f + x, r.center.y + along * (r.height - size.y) / 2f + y);
		else
			center = new Vector2(r.center.x + along * (r.width - size.x) / 2f + x, r.center.y + sign * (r.height + size.y) / 2f + y);
		Place(center, size);
	}

	public void DockOutside(FNode node, OuterDock dock, float width, float height, float x = 0f, float y = 0f) { DockOutside(node, dock, new Vector2(width, height), x, y); }
	public void DockOutside(FNode node, OuterDock dock, Vector2 size, Vector2 offset) { DockOutside(node, dock, size, offset.x, offset.y); }

	/// <summary>Sets each edge from a side of another node plus an offset (x right, y up).</summary>
	public void DockCustom(FNode leftNode, HorizSide leftSide, float leftOffset, FNode rightNode, HorizSide rightSide, float rightOffset,
		FNode topNode, VertSide topSide, float topOffset, FNode bottomNode, VertSide bottomSide, float bottomOffset)
	{
		StopFilling();
		float left = Edge(leftNode.RectIn(mParent ?? leftNode), (int)leftSide, true) + leftOffset;
		float right = Edge(rightNode.RectIn(mParent ?? rightNode), (int)rightSide, true) + rightOffset;
		float top = Edge(topNode.RectIn(mParent ?? topNode), (int)topSide, false) + topOffset;
		float bottom = Edge(bottomNode.RectIn(mParent ?? bottomNode), (int)bottomSide, false) + bottomOffset;
		Place(new Vector2((left + right) / 2f, (top + bottom) / 2f), new Vector2(right - left, top - bottom));
	}

	public void DockCustom(FNode leftNode, HorizSide leftSide, FNode rightNode, HorizSide rightSide, FNode topNode, VertSide topSide, FNode bottomNode, VertSide bottomSide)
	{
		DockCustom(leftNode, leftSide, 0f, rightNode, rightSide, 0f, topNode, topSide, 0f, bottomNode, bottomSide, 0f);
	}

	static float Edge(Rect r, int side, bool horizontal)
	{
		float lo = horizontal ? r.xMin : r.yMin, hi = horizontal ? r.xMax : r.yMax;
		return lo + (hi - lo) * side / 2f;
	}

	/// <summary>Sizes the node to the other node's rectangle less the margins, and keeps it so whenever that node is sized again.</summary>
	public void ExpandToFill(FNode node, float marginX = 0f, float marginY = 0f)
	{
		StopFilling();
		mFillSource = node;
		mFillMargin = new Vector2(marginX, marginY);
		node.mFillers.Add(this);
		Fill();
	}

	public void AddAction(FEntityAction action)
	{
		mActions.Add(action);
		Futile.Instance.AddActionNode(this);
	}

	public void RemoveAllActions() { mActions.Clear(); }

	/// <summary>Stops the running actions where they are; with finish, tweens jump to their end values first.</summary>
	public void StopAllActions(bool finish = false)
	{
		foreach (FEntityAction action in mActions)
			action.Stop(this, finish);
	}

	public void StopTweenActionsOfProperty(string property)
	{
		foreach (FEntityAction action in mActions)
			if (action is FEntityActionTweenProperty && ((FEntityActionTweenProperty)action).Property == property)
				action.Stop(this, false);
	}

	/// <summary>Runs the actions one frame; answers whether any remain.</summary>
	internal bool UpdateActions(float deltaTime)
	{
		foreach (FEntityAction action in mActions.ToArray())
			if (mActions.Contains(action) && action.Update(this, deltaTime))
				mActions.Remove(action);
		return mActions.Count > 0;
	}

	/// <summary>A GameObject standing for this node in the 3D scene, tracked by an F3DTracker.</summary>
	public GameObject Make3D()
	{
		GameObject go = new GameObject(Name);
		go.AddComponent<F3DTracker>().Node = this;
		return go;
	}
}
