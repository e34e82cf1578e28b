using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>An image node: it names its atlas element; the engine draws it (art is blank here).</summary>
public class FSprite : FNode
{
	public FSprite() { }
	public FSprite(string element) : base(element) { ElementName = element; }
	public FSprite(string name, string element) : base(name) { ElementName = element; }

	public string ElementName { get; private set; }

	public void SetSprite(string element) { ElementName = element; }
	public void DisableRenderLayerSharingRecursive() { }
}

/// <summary>A sprite drawn in nine slices so it stretches without distorting its borders.</summary>
public class FSlicedSprite : FSprite
{
	public FSlicedSprite(string element, float inset = 0f) : base(element) { }
	public FSlicedSprite(string name, string element, float inset = 0f) : base(name, element) { }

	public void SetShouldSortByZ(bool sortByZ) { }
}

/// <summary>A sprite shown through a mask image.</summary>
public class FMaskedSprite : FSprite
{
	public FMaskedSprite(string name, string element) : base(name, element) { }

	public string MaskName { get; private set; }

	public void SetMask(string element) { MaskName = element; }
}

/// <summary>A sprite shown only over a sector: percentage (0..1) of a full turn from its base angle, clockwise or not.</summary>
public class FRadialWipeSprite : FSprite
{
	public FRadialWipeSprite(string element, bool clockwise, float baseAngle, float percentage) : base(element)
	{
		Clockwise = clockwise;
		BaseAngle = baseAngle;
		this.percentage = percentage;
	}

	public bool Clockwise { get; private set; }
	public float BaseAngle { get; private set; }
	public float percentage { get; set; }
}

/// <summary>Layout settings of a label's text.</summary>
public class FTextParams
{
	public float ClipWidth;
	/// <summary>The curve the text's baseline follows, or null for a straight line.</summary>
	public FHermiteSpline<Vector2> Spline;
}

/// <summary>A text node in a named font style. TextHeight is estimated from the point size (no glyph metrics here).</summary>
public class FLabel : FNode
{
	public FLabel(string font, string text, float pointSize = 36f, bool centerX = true, bool centerY = true, bool markup = false) : base("Label")
	{
		FontName = font;
		Text = text;
		PointSize = pointSize;
		JustificationX = centerX ? Sides.Center : Sides.Left;
		JustificationY = centerY ? Sides.Center : Sides.Bottom;
	}

	public FLabel(string name, string font, string text, float pointSize = 36f, bool centerX = true, bool centerY = true, bool markup = false)
		: this(font, text, pointSize, centerX, centerY, markup)
	{
		Name = name;
	}

	public string FontName { get; private set; }
	public FFont Font { get { return new FFont(FontName); } }
	public float PointSize { get; set; }
	public string Text { get; set; }
	public bool Wrap { get; set; }
	public Sides JustificationX { get; set; }
	public Sides JustificationY { get; set; }
	public FTextParams TextParams { get; } = new FTextParams();
	public float ClipWidth { get { return TextParams.ClipWidth; } set { TextParams.ClipWidth = value; } }

	public void Justify(Sides x, Sides y)
	{
		JustificationX = x;
		JustificationY = y;
	}

	/// <summary>Wraps the text to the label's width.</summary>
	public void ClipAndWrap(bool wrap = true)
	{
		Wrap = wrap;
		ClipWidth = Size.x;
	}

	public void ShrinkToFitContainer(bool shrink) { }

	public void SetRotation(float degrees) { Rotation = degrees; }

	/// <summary>The height of the text: its lines (wrapped at ClipWidth, a character taken as half a point wide) times the point size.</summary>
	public float TextHeight
	{
		get
		{
			if (string.IsNullOrEmpty(Text))
				return 0f;
			int lines = 0;
			int perLine = Wrap && ClipWidth > 0f ? Math.Max(1, (int)(ClipWidth / (PointSize / 2f))) : int.MaxValue;
			foreach (string line in Text.Split('\n'))
				lines += Math.Max(1, (line.Length + perLine - 1) / perLine);
			return lines * PointSize;
		}
	}
}

/// <summary>A node showing a prefab (an effect) from the 3D scene; disposing destroys the object.</summary>
public class FGameObjectNode : FNode
{
	public FGameObjectNode(string prefabPath) : base(prefabPath) { GameObj = new GameObject(prefabPath); }

	public FGameObjectNode(GameObject gameObject, bool anchor, object parent) : base(gameObject.name)
	{
		GameObj = gameObject;
		Anchor = anchor;
	}

	public GameObject GameObj { get; private set; }
	public bool Anchor { get; set; }
	public bool UseConcatenatedColor { get; set; } = true;

	public void Dispose()
	{
		if (GameObj != null)
			UnityEngine.Object.Destroy(GameObj);
	}
}

/// <summary>Keeps a 3D object (made by FNode.Make3D) at its node's place and drawing depth.</summary>
public class F3DTracker : MonoBehaviour
{
	public FNode Node;
	public int OffsetDepth;

	/// <summary>Puts the object at its node's place, in front by OffsetDepth.</summary>
	public void UpdateDepths()
	{
		Vector2 global = Node.LocalToGlobal(Vector2.zero);
		transform.localPosition = new Vector3(global.x, global.y, -OffsetDepth);
	}

	/// <summary>Whether the font atlas changed since the last call; fonts never change here.</summary>
	public bool CheckForFontAtlasChanges3() { return false; }
}

/// <summary>A line through points, each with a colour.</summary>
public class FLineNode : FNode
{
	public FLineNode(float width) { Width = width; }

	public float Width { get; private set; }
	public List<Vector2> Points { get; } = new List<Vector2>();
	public List<Color> Colors { get; } = new List<Color>();

	/// <summary>Marks the line for rebuilding after its points changed.</summary>
	public void Invalidate() { Dirty = true; }
}
