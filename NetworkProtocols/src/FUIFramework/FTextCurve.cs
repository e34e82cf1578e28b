using UnityEngine;

/// <summary>A bitmap font style: its glyphs are the printable Latin-1 characters.</summary>
public class FFont
{
	public FFont(string name) { Name = name; }

	public string Name { get; private set; }

	/// <summary>True when the text has a character the font has no glyph for.</summary>
	public bool HasMissingChars(string text)
	{
		foreach (char c in text ?? string.Empty)
			if (c > '\u00ff' || (c < ' ' && c != '\n'))
				return true;
		return false;
	}
}

/// <summary>The point arithmetic a spline of T needs.</summary>
public interface IFSplineHelper<T>
{
}

/// <summary>Spline arithmetic for Vector2 points.</summary>
public class FVector2SplineHelper : IFSplineHelper<Vector2>
{
	public static readonly FVector2SplineHelper Instance = new FVector2SplineHelper();
}

/// <summary>A curve through points at given times; a Catmull-Rom curve takes its tangents from the neighbouring points.</summary>
public class FHermiteSpline<T>
{
	public IFSplineHelper<T> Helper { get; private set; }
	public T[] Points { get; private set; }
	public float[] Times { get; private set; }
	public bool Closed { get; private set; }

	public static FHermiteSpline<T> CreateCatmullRom(IFSplineHelper<T> helper, T[] points, float[] times, bool closed)
	{
		return new FHermiteSpline<T> { Helper = helper, Points = points, Times = times, Closed = closed };
	}
}
